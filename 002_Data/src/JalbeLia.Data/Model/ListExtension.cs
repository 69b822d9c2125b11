/*
 * Adds a string Contains with a comparison type, true when toCheck occurs anywhere.
 */
using System;

namespace JalbeLia.Data.Model;

public static class ListExtension
{
	public static bool Contains(this string source, string toCheck, StringComparison comparisonType)
	{
		return source.IndexOf(toCheck, comparisonType) >= 0;
	}
}
