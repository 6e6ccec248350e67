/*
 * SleepAnalysis requests data by user and selected time. SleepAnalysisData's value is dynamic, so
 * its shape is set by whoever fills it.
 */
namespace melsafen.Model
{
    public class SleepAnalysis
    {
        //表格id
        public string tb_id { get; set; }

        //使用者
        public string daltalor_userID { get; set; }

        //使用者選定時間
        public string selectTime { get; set; }

    }

    public class SleepAnalysisData
    {
        public string date { get; set; }

        public string week { get; set; }

        //[week]
        public dynamic value { get; set; }
    }
}
