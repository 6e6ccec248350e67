/*
 * Heart, breath and motion chart data plus the integer Y-axis maxima inherited from charts_Y.
 */
namespace melsafen.Model
{
    public class Charts : charts_Y        
    {
        public string chart_Heart { get; set; }
        public string chart_Breath { get; set; }
        public string chart_Motion { get; set; }
    }
}
