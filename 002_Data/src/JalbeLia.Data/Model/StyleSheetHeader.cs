/*
 * Holds a header URL in shared static state, stripped of double quotes; it is valid when
 * non-empty.
 */
namespace JalbeLia.Data.Model;

public static class StyleSheetHeader
{
	public static string HeaderUrl = "";

	public static void Copy(string headerUrl)
	{
		HeaderUrl = headerUrl.Replace("\"", "");
	}

	public static bool IsStyleSheetHeaderObjectValid()
	{
		return !string.IsNullOrEmpty(HeaderUrl);
	}
}
