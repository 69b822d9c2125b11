/*
 * Free-text field kinds; None is the zero default value.
 */
namespace JalbeLia.Data.Model
{
    public enum FreetextFieldType
    {
        None,
        SingleLine,
        MultiLine
    }
}
