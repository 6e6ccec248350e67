/*
 * Query for bed status by customer and device over a date range.
 */
namespace melsafen.Model
{
    public class BedStatus
    {
        public string customer { get; set; }
        public string deviceID { get; set; }
        public string Start_Date { get; set; }
        public string End_Date { get; set; }
    }
}
