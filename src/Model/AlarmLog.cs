/*
 * Records one alarm: where and for whom, the heart and breath readings with their max and min
 * limits, the roll and sputum settings, leave time and date. Every field is a string, so numeric
 * checks need parsing first.
 */
namespace melsafen.Model
{
    public class AlarmLog
    {
        public string no { get; set; }
        public string tb_no { get; set; }
        public string area { get; set; }
        public string main_type { get; set; }
        public string roomID { get; set; }
        public string name { get; set; }
        public string careUser { get; set; }
        public string heart { get; set; }
        public string breath { get; set; }
        public string heartMax { get; set; }
        public string heartMin { get; set; }
        public string breathMax { get; set; }
        public string breathMin { get; set; }
        public string setting_roll { get; set; }
        public string setting_sputum { get; set; }
        public string leave_time { get; set; }
        public string date { get; set; }
    }
}
