/*
 * Request for a patient's all-day log by table id, user ID and selected time, all as strings.
 */
namespace melsafen.Model
{
    public class AllDayLog
    {
        //病患unique_id
        public string tb_id { get; set; }
        //使用者
        public string daltalor_userID { get; set; }
        //使用者選定時間
        public string selectTime { get; set; }
    }
}
