/*
 * One abnormal-event row holding the device, person and event time, the heart, breath and motion
 * readings, and the heart and breath conditions applied. It also records who handled the event and
 * how. Every field is a string.
 */
namespace melsafen.Model
{
    public class Abnormal_list
    {
        //設備ID
        public string device { get; set; }
        //使用者姓名
        public string name { get; set; }
        //生理性別
        public string gender { get; set; }
        //設備記錄時間
        public string event_time { get; set; }
        //心跳
        public string heart { get; set; }
        //呼吸
        public string breath { get; set; }
        //體動
        public string motion { get; set; }
        //心跳異常條件
        public string heart_setting { get; set; }
        //呼吸異常條件
        public string breath_setting { get; set; }
        //事件題目
        public string event_name { get; set; }

        //處理狀況
        public string p_status { get; set; }

        //處理人
        public string p_person { get; set; }

    }
}
