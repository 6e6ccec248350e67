/*
 * One bed log row with date and time kept separately, the device, and heart, breath and motion
 * readings.
 */
namespace melsafen.Model
{
    public class BedLog_Data
    {
        public string log_Date { get; set; }
        public string log_Time { get; set; }
        public string deviceID { get; set; }
        public string heart { get; set; }
        public string breath { get; set; }
        public string motion { get; set; }
    }
}
