/*
 * Enumerates five placements, from Left as zero to Middle as four.
 */
namespace JalbeLia.Data.Model
{
    public enum DesignObjectPosition
    {
        Left,
        Top,
        Right,
        Bottom,
        Middle
    }
}
