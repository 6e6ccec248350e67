/*
 * Integer Y-axis maxima for the heart/breath and motion charts, inherited by Charts.
 */
namespace melsafen.Model
{
    public class charts_Y
    {
        public int chart_heart_breathMax_Y { get; set; }
        public int chart_motionMax_Y { get; set; }
    }
}
