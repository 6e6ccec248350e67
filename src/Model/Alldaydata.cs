/*
 * One timed reading for a device: heart, breath and motion values plus a display colour for heart
 * and breath, all as strings.
 */
namespace melsafen.Model
{
    public class Alldaydata
    {
        //紀錄時間
        public string log_time { get; set; }

        //設備ID
        public string deviceID { get; set; }

        //心跳
        public string heart { get; set; }

        //呼吸
        public string breath { get; set; }

        //心跳顏色
        public string heart_color { get; set; }

        //呼吸顏色
        public string breath_color { get; set; }

        //體動
        public string motion { get; set; }
    }
}
