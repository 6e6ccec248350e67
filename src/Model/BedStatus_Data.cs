/*
 * One bed status row with separate date and time, the device and a leave value.
 */
namespace melsafen.Model
{
    public class BedStatus_Data
    {
        public string log_Date { get; set; }
        public string log_Time { get; set; }
        public string deviceID { get; set; }
        public string leave { get; set; }
    }
}
