/*
 * Holds two fixed text prefixes used with matrix answer options.
 */
namespace JalbeLia.Data.Model;

public class MatrixAnswerTextOptions
{
	public const string HorizontalPrefix = "0#";
	public const string FreeTextAsCommentPrefix = "1#";
}
