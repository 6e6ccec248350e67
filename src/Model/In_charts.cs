/*
 * Chart request for a device with in, out and start date strings.
 */
namespace melsafen.Model
{
    public class In_charts
    {
        public string in_deviceID { get; set; }
        public string in_in_date { get; set; }
        public string in_out_date { get; set; }
        public string in_s_date { get; set; }
    }
}
