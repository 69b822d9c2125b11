/*
 * Lists the two condition tags, AND and OR; AND is zero.
 */
namespace JalbeLia.Data.Model
{
    public enum ConditionTag
    {
        AND,
        OR
    }
}
