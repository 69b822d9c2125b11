/*
 * Four legend kinds, then LegendTypeNotFound; Letter is the zero default.
 */
namespace JalbeLia.Data.Model
{
    public enum LegendTypes
    {
        Letter,
        Digit,
        Color,
        Image,
        LegendTypeNotFound
    }
}
