/*
 * Pairs a device's heart and breath readings with their min and max limits. All are strings, so
 * any range check must parse them first.
 */
namespace melsafen.Model
{
    public class Alarmshow
    {
        public string psd_id { get; set; }
        public string roomID { get; set; }
        public string tb_deviceid { get; set; }
        public string careUser { get; set; }
        public string name { get; set; }
        public string tb_devicetime { get; set; }
        public string heart { get; set; }
        public string breath { get; set; }
        public string heartMin { get; set; }
        public string heartMax { get; set; }
        public string breathMin { get; set; }
        public string breathMax { get; set; }
        public string no { get; set; }
    }
}
