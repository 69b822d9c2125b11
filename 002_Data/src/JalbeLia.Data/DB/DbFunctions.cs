/*
 * Keeps four SQLite connections, one database file per entity kind (survey infos, publications,
 * surveys, respondents), and exposes insert-or-update, get, get-all and delete operations chosen
 * by a DbTypes value. CreateTables must run first, because every operation goes through the static
 * connections it opens. Rows are looked up by ToBeKey, or for respondents by Id plus UserPublicId,
 * and several queries also filter by the current user and the globally selected survey. Writes and
 * deletes report their outcome as strings, usually a DbResultTypes name or an exception message,
 * and reads return null on failure.
 */
using JalbeLia.Data.DB.DBModel;
using JalbeLia.Data.Model;
using SQLite;

namespace JalbeLia.Data.DB;

public static class DbFunctions
{
    /// <summary>
    /// These stay null until CreateTables runs, and each one belongs to a single database file.
    /// </summary>
    private static SQLiteConnection? _mSqLiteConnectionSurveysInfo;
    private static SQLiteConnection? _mSqLiteConnectionPublications;
    private static SQLiteConnection? _mSqLiteConnectionSurveys;
    private static SQLiteConnection? _mSqLiteConnectionRespondents;
    private const string SurveysInfoDbFileName = "SurveysInfo.db";
    private const string PublicationsDbFileName = "Publications.db";
    private const string SurveysDbFileName = "Surveys.db";
    private const string RespondentsDbFileName = "Respondents.db";

    /// <summary>
    /// Opens or creates all four database files and creates each table when it is absent.
    /// </summary>
    public static void CreateTables(string path)
    {
        // The path is concatenated directly with the file name, so it must already end with a
        // directory separator.
        _mSqLiteConnectionSurveysInfo = new SQLiteConnection(path + SurveysInfoDbFileName);
        _mSqLiteConnectionSurveysInfo.CreateTable<DbSurveyInfo>();

        _mSqLiteConnectionPublications = new SQLiteConnection(path + PublicationsDbFileName);
        _mSqLiteConnectionPublications.CreateTable<DbPublication>();

        _mSqLiteConnectionSurveys = new SQLiteConnection(path + SurveysDbFileName);
        _mSqLiteConnectionSurveys.CreateTable<DbSurvey>();

        _mSqLiteConnectionRespondents = new SQLiteConnection(path + RespondentsDbFileName);
        _mSqLiteConnectionRespondents.CreateTable<DbRespondent>();
    }
    /// <summary>
    /// Returns "Ok" on success, a DbResultTypes name (optionally followed by " : " and the table
    /// type) on a rejected write, or a raw exception message; callers have to compare strings.
    /// </summary>
    public static string InsertOrUpdate(DbTypes dbType, object? data)
    {
        if (data == null)
            return $"{DbResultTypes.UpdateFailed} : {dbType.ToString()}";

        try
        {
            switch (dbType)
            {
                case DbTypes.SurveyInfo:
                {
                    // Works on a copy of the caller's object, so the caller's instance is not
                    // changed.
                    var dbSurveyInfo = new DbSurveyInfo((DbSurveyInfo)data);

                    // Matches an existing row by its per-user key to choose between inserting and
                    // updating.
                    var dbSurveyInfoResult = _mSqLiteConnectionSurveysInfo?.Table<DbSurveyInfo>().
                        FirstOrDefault(e => e.ToBeKey == dbSurveyInfo.ToBeKey);

                    if (dbSurveyInfoResult == null)
                    {
                        // sqlite-net's Insert returns the number of rows added, so anything other
                        // than one counts as a failure.
                        if (_mSqLiteConnectionSurveysInfo != null && _mSqLiteConnectionSurveysInfo.Insert(dbSurveyInfo, dbSurveyInfo.GetType()) != 1)
                            return $"{DbResultTypes.InsertFailed} : {DbTypes.SurveyInfo.ToString()}";
                    }
                    else
                    {
                        // Only the name, last-modified date and status are copied onto the stored
                        // row; every other column keeps its stored value.
                        dbSurveyInfoResult.Name = dbSurveyInfo.Name;
                        dbSurveyInfoResult.DateLastModified = dbSurveyInfo.DateLastModified;
                        dbSurveyInfoResult.Status = dbSurveyInfo.Status;

                        if (_mSqLiteConnectionSurveysInfo?.Update(dbSurveyInfoResult, dbSurveyInfoResult.GetType()) != 1)
                            return $"{DbResultTypes.UpdateFailed} : {DbTypes.SurveyInfo.ToString()}";
                    }

                    break;
                }

                case DbTypes.Publication:
                {
                    var dbPublication = new DbPublication((DbPublication)data);

                    var dbPublicationResult = _mSqLiteConnectionPublications?.Table<DbPublication>()
                        .FirstOrDefault(e => e.ToBeKey == dbPublication.ToBeKey);

                    if (dbPublicationResult == null)
                    {
                        if (_mSqLiteConnectionPublications != null && _mSqLiteConnectionPublications.Insert(dbPublication, dbPublication.GetType()) != 1)
                            return $"{DbResultTypes.InsertFailed} : {DbTypes.Publication.ToString()}";
                    }
                    else
                    {
                        // NrOfAnswers is not a column, so only Name and Status change in storage.
                        dbPublicationResult.Name = dbPublication.Name;
                        dbPublicationResult.NrOfAnswers = dbPublication.NrOfAnswers;
                        dbPublicationResult.Status = dbPublication.Status;

                        if (_mSqLiteConnectionPublications?.Update(dbPublicationResult, dbPublicationResult.GetType()) != 1)
                            return $"{DbResultTypes.UpdateFailed} : {DbTypes.Publication.ToString()}";
                    }

                    break;
                }

                case DbTypes.Survey:
                {
                    var dbSurvey = new DbSurvey((DbSurvey)data, false);
                    var dbSurveyResult = _mSqLiteConnectionSurveys?.Table<DbSurvey>()
                        .FirstOrDefault(e => e.ToBeKey == dbSurvey.ToBeKey);

                    if (dbSurveyResult == null)
                    {
                        if (_mSqLiteConnectionSurveys != null && _mSqLiteConnectionSurveys.Insert(dbSurvey, dbSurvey.GetType()) != 1)
                            return $"{DbResultTypes.InsertFailed} : {DbTypes.Survey.ToString()}";
                    }
                    else
                    {
                        // The survey update copies the page JSON, question-number flag, name,
                        // description and both dates, leaving the other columns as stored.
                        dbSurveyResult.PagesAsJson = dbSurvey.PagesAsJson;
                        dbSurveyResult.ShowQuestionNumber = dbSurvey.ShowQuestionNumber;
                        dbSurveyResult.Name = dbSurvey.Name;
                        dbSurveyResult.Description= dbSurvey.Description;
                        dbSurveyResult.DateLastModified = dbSurvey.DateLastModified;
                        dbSurveyResult.LastDownloadDate = dbSurvey.LastDownloadDate;
                        if (_mSqLiteConnectionSurveys?.Update(dbSurveyResult, dbSurveyResult.GetType()) != 1)
                            return $"{DbResultTypes.UpdateFailed} : {DbTypes.Survey.ToString()}";
                    }

                    break;
                }

                case DbTypes.Respondent:
                {
                    // The copy constructor serializes the caller's Questions into QuestionsAsJson,
                    // which is what gets stored.
                    var dbRespondent = new DbRespondent((DbRespondent)data);
                    // A respondent is identified by its id together with its owning user rather
                    // than by a composed key.
                    var dbRespondentResult = _mSqLiteConnectionRespondents?.Table<DbRespondent>()
                        .FirstOrDefault(e => e.Id == dbRespondent.Id && e.UserPublicId == dbRespondent.UserPublicId);

                    if (dbRespondentResult == null)
                    {
                        if (_mSqLiteConnectionRespondents != null && _mSqLiteConnectionRespondents.Insert(dbRespondent, dbRespondent.GetType()) != 1)
                            return $"{DbResultTypes.InsertFailed} : {DbTypes.Respondent.ToString()}";
                    }
                    else
                    {
                        // A respondent that already exists is never overwritten; this string is
                        // returned instead.
                        return DbResultTypes.NotAllowedToUpdateAnswerObject.ToString();
                    }

                    break;
                }

                default:
                    // An unrecognized table type reports "Ok" without touching any database.
                    return DbResultTypes.Ok.ToString();
            }

            return DbResultTypes.Ok.ToString();
        }
        catch (SQLiteException ex)
        {
            // Both catch blocks return the exception text in place of a result name.
            return ex.Message;
        }
        catch (Exception e)
        {
            return e.Message;
        }
    }
    /// <summary>
    /// Fetches one row by key, or null when it is missing, the type is unknown or any exception
    /// occurs.
    /// </summary>
    public static object? Get(DbTypes dbType, string id)
    {
        try
        {
            switch (dbType)
            {
                case DbTypes.SurveyInfo:
                    // For the three keyed tables, id must be the composed user-plus-id ToBeKey,
                    // not the bare id.
                    return _mSqLiteConnectionSurveysInfo?.Table<DbSurveyInfo>()
                        .FirstOrDefault(e => e.ToBeKey == id);

                case DbTypes.Publication:
                    return _mSqLiteConnectionPublications?.Table<DbPublication>()
                        .FirstOrDefault(e => e.ToBeKey == id);

                case DbTypes.Survey:
                    return _mSqLiteConnectionSurveys?.Table<DbSurvey>()
                        .FirstOrDefault(e => e.ToBeKey == id);

                case DbTypes.Respondent:
                    {
                        // Only respondents owned by the current user can be found.
                        var userId = User.GetUserInstance().PublicId;
                        return _mSqLiteConnectionRespondents?.Table<DbRespondent>()
                            .FirstOrDefault(e => e.Id == id && e.UserPublicId == userId);
                    }

                default: 
                    return null;
            }
        }
        catch 
        {
            return null;
        }
    }
    /// <summary>
    /// The return type depends on the arguments: a list of rows, a boxed int count, or null when
    /// the type is unknown or a query throws.
    /// </summary>
    public static object? GetAll(DbTypes dbType, string? publicationId = null, bool returnList = false)
    {
        try
        {
            // Every branch filters by this user id, so rows of other users are never returned.
            var userId = User.GetUserInstance().PublicId;
            switch (dbType)
            {
                case DbTypes.SurveyInfo:
                    return _mSqLiteConnectionSurveysInfo?
                        .Table<DbSurveyInfo>()
                        .Where(e => e.UserPublicId == userId)?.ToList();

                case DbTypes.Publication:
                {
                    // Publications are also limited to the survey currently selected by
                    // SurveyIndex.
                    var surveyId = SurveysInfo.SurveysInfoList[Classes.IndexResources.SurveyIndex].PublicId;
                    return _mSqLiteConnectionPublications?
                        .Table<DbPublication>()
                        .Where(e => e.SurveyId == surveyId && 
                                    e.UserPublicId == userId)?.ToList();
                }

                case DbTypes.Survey:
                    return _mSqLiteConnectionSurveys?
                        .Table<DbSurvey>()
                        .Where(e => e.UserPublicId == userId)?.ToList();

                case DbTypes.Respondent:
                {
                    var surveyId = SurveysInfo.SurveysInfoList[Classes.IndexResources.SurveyIndex].PublicId;
                    // Without a publication id, all the current survey's respondents come back as
                    // a list, whatever returnList says.
                    if (publicationId == null)
                    {
                        return _mSqLiteConnectionRespondents?
                            .Table<DbRespondent>()
                            .Where(e => e.SurveyId == surveyId &&
                                        e.UserPublicId == userId)?.ToList();
                    }

                    var respondents = _mSqLiteConnectionRespondents?
                        .Table<DbRespondent>()
                        .Where(e => e.SurveyId == surveyId && 
                                    e.PublicationId == publicationId &&
                                    e.UserPublicId == userId);
                    // With a publication id and returnList false, the matching rows are loaded and
                    // only their count is returned.
                    return returnList ? respondents?.ToList() : respondents?.ToList().Count;
                }
                default:
                    return null;
            }
        }
        catch 
        {
            return null;
        }
    }
    /// <summary>
    /// Deletes one row, found the same way InsertOrUpdate finds it, and reports the outcome as a
    /// DbResultTypes name or an exception message.
    /// </summary>
    public static string Delete(DbTypes dbType, object? data)
    {
        try
        {
            switch (dbType)
            {
                case DbTypes.SurveyInfo:
                    // The cast is not checked, so an object of the wrong type throws and the
                    // exception message is returned.
                    var dbSurveyInfo = new DbSurveyInfo((DbSurveyInfo)data!);
                    var resultSurveyInfo = _mSqLiteConnectionSurveysInfo?.Table<DbSurveyInfo>()
                        .FirstOrDefault(e => e.ToBeKey == dbSurveyInfo.ToBeKey);

                    if (resultSurveyInfo == null)
                        return DbResultTypes.ItemNotFoundToDelete.ToString();

                    // sqlite-net's Delete returns the number of rows removed: zero means nothing
                    // was deleted, one is the expected case, and any other count is reported
                    // separately.
                    switch (_mSqLiteConnectionSurveysInfo?.Delete(resultSurveyInfo))
                    {
                        case 0:
                            return DbResultTypes.DeleteUnsuccessful.ToString();
                        case 1:
                            return DbResultTypes.DeleteSuccessful.ToString();
                        default:
                            return DbResultTypes.ItemDeletedFromManyRecords.ToString();
                    }

                case DbTypes.Publication:
                    var dbPublication = new DbPublication((DbPublication)data!);
                    var resultPublication = _mSqLiteConnectionPublications?.Table<DbPublication>()
                        .FirstOrDefault(e => e.ToBeKey == dbPublication.ToBeKey);
                    if (resultPublication == null)
                        return DbResultTypes.ItemNotFoundToDelete.ToString();

                    switch (_mSqLiteConnectionPublications?.Delete(resultPublication))
                    {
                        case 0:
                            return DbResultTypes.DeleteUnsuccessful.ToString();
                        case 1:
                            return DbResultTypes.DeleteSuccessful.ToString();
                        default:
                            return DbResultTypes.ItemDeletedFromManyRecords.ToString();
                    }

                case DbTypes.Survey:
                    var dbSurvey = new DbSurvey((DbSurvey)data!, false);
                    // Survey rows use the same ToBeKey lookup as survey infos and publications.
                    var resultSurvey = _mSqLiteConnectionSurveys?.Table<DbSurvey>().FirstOrDefault(e => e.ToBeKey == dbSurvey.ToBeKey);
                    if (resultSurvey == null)
                        return DbResultTypes.ItemNotFoundToDelete.ToString();
                    
                    switch (_mSqLiteConnectionSurveys?.Delete(resultSurvey))
                    {
                        case 0:
                            return DbResultTypes.DeleteUnsuccessful.ToString();
                        case 1:
                            return DbResultTypes.DeleteSuccessful.ToString();
                        default:
                            return DbResultTypes.ItemDeletedFromManyRecords.ToString();
                    }

                case DbTypes.Respondent:

                    var dbRespondent = new DbRespondent((DbRespondent)data!);

                    // Respondent rows need both id and owner to match, mirroring InsertOrUpdate.
                    var result = _mSqLiteConnectionRespondents?.Table<DbRespondent>()
                        .FirstOrDefault(e => e.Id == dbRespondent.Id && e.UserPublicId == dbRespondent.UserPublicId);

                    if (result == null)
                        return DbResultTypes.ItemNotFoundToDelete.ToString();

                    switch (_mSqLiteConnectionRespondents?.Delete(result))
                    {
                        case 0:
                            return DbResultTypes.DeleteUnsuccessful.ToString();
                        case 1:
                            return DbResultTypes.DeleteSuccessful.ToString();
                        default:
                            return DbResultTypes.ItemDeletedFromManyRecords.ToString();
                    }

                default:
                    // Unlike InsertOrUpdate, an unknown type is reported here rather than treated
                    // as success.
                    return DbResultTypes.CanNotFindTheTableType.ToString();
            }
        }
        catch (SQLiteException ex)
        {
            return ex.Message;
        }
        catch (Exception e)
        {
            return e.Message;
        }
    }

    /// <summary>
    /// Selects which of the four tables and connections an operation uses.
    /// </summary>
    public enum DbTypes
    {
        SurveyInfo,
        Publication,
        Survey,
        Respondent,
    }

    /// <summary>
    /// The names of these values are the strings that InsertOrUpdate and Delete return.
    /// </summary>
    public enum DbResultTypes
    {
        Ok,
        ItemNotFoundToDelete,
        CanNotFindTheTableType,
        NotAllowedToUpdateAnswerObject,
        InsertFailed,
        UpdateFailed,
        DeleteSuccessful,
        DeleteUnsuccessful,
        ItemDeletedFromManyRecords,
        GetObjectFailed,
    }
}
