/*
 * Three free-text answer states; Filled is the zero default value.
 */
namespace JalbeLia.Data.Model
{
    public enum FreeTextAnswerTag
    {
        Filled,
        InvalidExpression,
        NotFilled
    }
}
