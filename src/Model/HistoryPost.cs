/*
 * Settings posted for a history entry: in-date, room, heart and breath limits, leave hour, sleep
 * window and three free fields. The four limits are int, so an unset value is 0 rather than null,
 * unlike the string limits of BasePatientLog.
 */
namespace melsafen.Model
{
    public class HistoryPost
    {
        //入住日期
        public string InDate { get; set; }
        //設備ID
        public string roomID { get; set; }
        //心跳最小值
        public int HeartMin { get; set; }
        //心跳最大
        public int HeartMax { get; set; }
        //呼吸最小值
        public int BreathMin { get; set; }
        //呼吸最大值
        public int BreathMax { get; set; }
        // 08=08:00-08:59
        public string Leave { get; set; }
        //睡眠起始時間
        public string SleepStart { get; set; }
        //睡眠結束時間
        public string SleepEnd { get; set; }
        // 其他1
        public string Other1 { get; set; }
        //其他2
        public string Other2 { get; set; }
        //其他3
        public string Other3 { get; set; }
    }
}
