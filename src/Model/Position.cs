/*
 * A position described only by its unit string.
 */
namespace melsafen.Model
{
    public class Position
    {
        public string unit { get; set; }
    }
}
