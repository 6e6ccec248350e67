/*
 * Query for one customer's device log between a start and an end date.
 */
namespace melsafen.Model
{
    public class BedLog
    {
        public string customer { get; set; }
        public string deviceID { get; set; }
        public string Start_Date { get; set; }
        public string End_Date { get; set; }
    }
}
