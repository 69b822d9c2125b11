/*
 * Holds the app's about text and keeps the last one built in a static instance. The two-argument
 * constructor fills that instance rather than itself, and GetAboutInstance returns it. The text is
 * split into lines, and a footer line plus a blank line are appended. IsAboutInstanceVaild then
 * checks the stored instance.
 */
using JalbeLia.Data.API;
using System.Collections.Generic;
using System;
using System.Linq;

namespace JalbeLia.Data.Model;

public class About
{
	private static About? _mAboutInstance;

	public string? Language { get; set; }
	public string? AboutText { get; set; }

	public List<string> AboutTextList { get; set; } = [];

	public string? LastModifiedDate { get; set; }

	public About()
	{
	}

	/// <summary>
	/// A null argument still replaces the stored instance with an empty one, which fails the
	/// validity check. When AboutText is null the line list becomes null and both appends are
	/// skipped.
	/// </summary>
	public About(About? about, ApiFunctions.Language language)
	{
		_mAboutInstance = new About();
		if (about == null)
			return;
		_mAboutInstance.Language = about.Language;
		_mAboutInstance.AboutTextList = [];
		_mAboutInstance.AboutTextList = about.AboutText?.Split('\n').ToList();
		if (language == ApiFunctions.Language.English)
		{
			try
			{
				// For English the date is parsed as US format and rewritten as a current-culture
				// short date, also on the argument itself. A date that fails to parse stays as
				// received.
				if (about.LastModifiedDate != null)
					about.LastModifiedDate = DateTime.Parse(about.LastModifiedDate, new System.Globalization.CultureInfo("en-US")).ToString("d");
			}
			catch
			{
				// ignored
			}
		}

		_mAboutInstance.AboutTextList?.Add("Evnero AB, " + about.LastModifiedDate);
		_mAboutInstance.AboutTextList?.Add(Environment.NewLine);
		_mAboutInstance.AboutText = about.AboutText;
		_mAboutInstance.LastModifiedDate = about.LastModifiedDate;
	}

	public static bool IsAboutInstanceVaild()
	{
		if (_mAboutInstance?.AboutTextList != null)
		{
			if (!string.IsNullOrEmpty(_mAboutInstance?.Language)
			    && !string.IsNullOrEmpty(_mAboutInstance.LastModifiedDate)
			    && _mAboutInstance.AboutTextList.Count != 0)
				return true;
		}

		return false;
	}

	public static About? GetAboutInstance()
	{
		return _mAboutInstance;
	}
}
