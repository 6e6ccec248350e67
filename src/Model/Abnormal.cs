/*
 * An abnormal-event row with table id, user name and event time, all strings.
 */
namespace melsafen.Model
{
    public class Abnormal
    {
        //表格id
        public string tb_id { get; set; }
        //用戶姓名
        public string user_name { get; set; }
        //設備記錄時間
        public string event_time { get; set; }
    }
}
