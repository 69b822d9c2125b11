/*
 * Keeps the current survey's publications in a shared static list, sorted by name ignoring case.
 * An unfiltered copy is kept alongside it for search to read from. Entries come from API data or
 * from merging with publications stored locally, each with an answer count from stored
 * respondents. Filtering and reversing run as background tasks that replace or reorder the shared
 * list.
 */
using System.Collections.Generic;
using System.Linq;
using JalbeLia.Data.Classes;
using JalbeLia.Data.DB;
using JalbeLia.Data.DB.DBModel;
using System;
using System.Threading.Tasks;

namespace JalbeLia.Data.Model;

public static class Publications
{
	public static List<DbPublication>? PublicationsList;
	public static DbSurvey? DbSurveyInstance;

	/// <summary>
	/// Starts empty even for null input and skips entries without an id. It does not set the
	/// unfiltered copy, so search ignores these entries until a merge sets it.
	/// </summary>
	public static void CreateDbPublicationsList(List<Publication>? publicationsList)
	{
		PublicationsList = [];
		if (publicationsList == null)
			return;
		for (var i = 0; i < publicationsList.Count; i++)
		{
			var publicationId = publicationsList[i].Id;
			if (publicationId == null)
				continue;
			PublicationsList.Add(new DbPublication(publicationsList[i],
				Convert.ToInt64(DbFunctions.GetAll(DbFunctions.DbTypes.Respondent, publicationId))));
		}

		SortPublicationsList();
	}

	public static void SortPublicationsList()
	{
        PublicationsList?.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
	}

	public static bool IsPublicationsListItemsValid()
	{
		if (PublicationsList == null)
			return false;
		foreach (var publication in PublicationsList)
		{
			if (string.IsNullOrEmpty(publication.Id) || string.IsNullOrEmpty(publication.Name) ||
			    string.IsNullOrEmpty(publication.SurveyId) ||
			    string.IsNullOrEmpty(publication.CreateDate) || publication.NrOfAnswers <= -1)
				return false;
		}

		return true;
	}

	/// <summary>
	/// Merges stored publications in, skipping ids already listed, then refreshes counts and sorts.
	/// The unfiltered copy becomes the same list object.
	/// </summary>
	public static void CompareWithDbAndUpdatePublicationsList()
	{
		if (PublicationsList == null)
			PublicationsList = [];
		var dbPublications = DbFunctions.GetAll(DbFunctions.DbTypes.Publication) as List<DbPublication>;
		if (dbPublications == null)
		{
			UpdateNrOfAnswers();
			SortPublicationsList();
			_mOrginalPublicationsInfoList = PublicationsList;
			return;
		}

		if (dbPublications.Count == 0)
		{
			UpdateNrOfAnswers();
			SortPublicationsList();
			_mOrginalPublicationsInfoList = PublicationsList;
			return;
		}

		var dbPublicationsSize = dbPublications.Count;
		// Stepping i back after a removal avoids skipping the next item. With stored ids A, B, C
		// and B already listed, B is removed, C moves to index 1 and is checked next, so A and C
		// are added.
		for (var i = 0; i < dbPublicationsSize; i++)
		{
			for (var j = 0; j < PublicationsList.Count; j++)
			{
				if (dbPublications[i].Id != PublicationsList[j].Id)
					continue;
				dbPublications.RemoveAt(i);
				dbPublicationsSize--;
				i--;
				break;
			}
		}

		PublicationsList.AddRange(dbPublications);
		UpdateNrOfAnswers();
		SortPublicationsList();
		_mOrginalPublicationsInfoList = PublicationsList;
	}

	private static void UpdateNrOfAnswers()
	{
		if (PublicationsList == null)
			return;
		foreach (var publication in PublicationsList)
		{
			publication.NrOfAnswers = Convert.ToInt64(DbFunctions.GetAll(DbFunctions.DbTypes.Respondent, publication.Id));
		}
	}

	public static long GetNrOfAnswers()
	{
		return PublicationsList == null ? 0L
			: Convert.ToInt64(DbFunctions.GetAll(DbFunctions.DbTypes.Respondent, PublicationsList[IndexResources.PublicationIndex].Id));
	}

	/// <summary>
	/// By default checks the whole respondent table, and returns false when the stored result is
	/// not a respondent list.
	/// </summary>
	public static bool AreThereNoAnswers(bool surveyAllAnswers = true)
	{
		if (surveyAllAnswers)
		{
			var answersList = DbFunctions.GetAll(DbFunctions.DbTypes.Respondent) as List<DbRespondent>;
			if (answersList == null)
				return false;
			return answersList.Count == 0;
		}

		return GetNrOfAnswers() == 0;
	}

	/// <summary>
	/// A not-downloaded survey gets the label alone. Otherwise the result is the label plus the
	/// stored date, or the GetObjectFailed name when loading fails.
	/// </summary>
	public static string? GetLastDownloadDate()
	{
		if (SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].Status != (int)JalbeLiaResources.SurveyInfoStatus.NotDownloaded)
		{
			var dbSurvey = GetCurrentDbSurveyInstance();
			if (dbSurvey == null)
				return DbFunctions.DbResultTypes.GetObjectFailed.ToString();
			return JalbeLiaResources.GetStringResource("textViewSurveyLastDownloadDateText") + dbSurvey.GetLastDownloadDate();
		}

		return JalbeLiaResources.GetStringResource("textViewSurveyLastDownloadDateText");
	}

	/// <summary>
	/// True for not-downloaded surveys. For other non-local ones it is true only when the listed
	/// modification date differs ordinally from the stored one and no answers are stored at all.
	/// </summary>
	public static bool EnableDownloadButton()
	{
		if (SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].Status != (int)JalbeLiaResources.SurveyInfoStatus.OnlyLocal)
		{
			if (SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].Status == (int)JalbeLiaResources.SurveyInfoStatus.NotDownloaded)
				return true;
			var dbSurvey = GetCurrentDbSurveyInstance();
			if (dbSurvey == null)
				return false;
			var dateLastModified = SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].DateLastModified;
			if (dateLastModified != null && !dateLastModified.Equals(dbSurvey.DateLastModified, StringComparison.Ordinal))
			{
				return AreThereNoAnswers();
			}

			return false;
		}

		return false;
	}

	/// <summary>
	/// Loads once and caches, even if SurveyIndex later changes. Any exception returns null and
	/// leaves the cache empty, so the next call retries.
	/// </summary>
	public static DbSurvey? GetCurrentDbSurveyInstance()
	{
		if (DbSurveyInstance == null)
		{
			try
			{
				DbSurveyInstance = new DbSurvey(DbFunctions.Get(DbFunctions.DbTypes.Survey,
					SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].ToBeKey) as DbSurvey);
				return DbSurveyInstance;
			}
			catch
			{
				return null;
			}
		}

		return DbSurveyInstance;
	}

	public static Task ReversePublicationsList()
	{
		return Task.Factory.StartNew(() => PublicationsList?.Reverse());
	}

	private static List<DbPublication> _mOrginalPublicationsInfoList = [];

	/// <summary>
	/// A non-empty search filters the unfiltered copy by case-insensitive name substring, and
	/// leaves the list unchanged when the copy is empty. An empty search restores the copy itself,
	/// so later sorts and reversals reorder it too.
	/// </summary>
	public static Task FilterPublicationsInfoList(string searchText)
	{
		return Task.Factory.StartNew(() =>
		{
			if (!string.IsNullOrEmpty(searchText))
			{
				if (_mOrginalPublicationsInfoList?.Count > 0)
				{
					PublicationsList = _mOrginalPublicationsInfoList.Where(publication =>
						publication.Name != null && publication.Name.Contains(searchText, StringComparison.OrdinalIgnoreCase)).ToList();
					SortPublicationsList();
				}
			}
			else
			{
				ResetPublicationsList();
				SortPublicationsList();
			}
		});
	}

	public static void AddToList(DbPublication dbPublication)
	{
		if (PublicationsList == null)
			PublicationsList = [];
		// When both names refer to one list, a single add updates both; otherwise the item is
		// added to each.
		if (ReferenceEquals(PublicationsList, _mOrginalPublicationsInfoList))
			PublicationsList.Add(dbPublication);
		else
		{
			PublicationsList.Add(dbPublication);
			_mOrginalPublicationsInfoList.Add(dbPublication);
		}
	}
	public static void ResetPublicationsList()
	{
		PublicationsList = _mOrginalPublicationsInfoList;
	}
}
