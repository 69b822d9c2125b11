/*
 * SQLite row form of a Survey, keyed per user and survey, with its pages kept as JSON text in
 * PagesAsJson. One constructor builds a fresh row from a just-downloaded survey; the other copies
 * a row and converts Pages to or from that JSON.
 */
using JalbeLia.Data.Model;
using Newtonsoft.Json;
using SQLite;

namespace JalbeLia.Data.DB.DBModel;

public class DbSurvey : Survey
{
    [PrimaryKey]
    public string? ToBeKey { get; set; }
    public string? PagesAsJson { get; set; }
    public string? DateLastModified { get; set; }
    public string? LastDownloadDate { get; set; }
    public string? UserPublicId { get; set; }

    public DbSurvey() { }

    //A survey just downloaded for the current SurveysInfoList item
    public DbSurvey(Survey survey)
    {
        Id = survey.Id;
        Name = survey.Name;
        Description = survey.Description;
        ShowQuestionNumber = survey.ShowQuestionNumber;
        Pages = survey.Pages;
        var surveyInfo = SurveysInfo.SurveysInfoList[Classes.IndexResources.SurveyIndex];
        UserPublicId = User.GetUserInstance().PublicId;
        // Example: user PublicId "u1" and survey PublicId "s9" give key "u1s9", so each user has a
        // separate row for the same survey.
        ToBeKey = UserPublicId + surveyInfo.PublicId;
        DateLastModified = surveyInfo.DateLastModified;
        LastDownloadDate = Classes.DateTime.GetFullDateTime();
    }

    //deserializePages: true fills Pages from PagesAsJson (read from the DB), false writes PagesAsJson from Pages (to be stored)
    public DbSurvey(DbSurvey dbSurvey, bool deserializePages = true)
    {
        Id = dbSurvey.Id;
        Name = dbSurvey.Name;
        Description = dbSurvey.Description;
        ShowQuestionNumber = dbSurvey.ShowQuestionNumber;
        ToBeKey = dbSurvey.ToBeKey;
        PagesAsJson = dbSurvey.PagesAsJson;
        DateLastModified = dbSurvey.DateLastModified;
        LastDownloadDate = dbSurvey.LastDownloadDate;
        UserPublicId = dbSurvey.UserPublicId;
        // Pages is copied first and replaced only when deserializing with JSON present; otherwise
        // the copied list stays.
        Pages = dbSurvey.Pages;
        if (deserializePages && PagesAsJson != null)
            Pages = JsonConvert.DeserializeObject<List<Page>>(PagesAsJson);
        else if (!deserializePages && Pages != null)
            PagesAsJson = JsonConvert.SerializeObject(Pages);
    }

    public string GetLastDownloadDate()
    {
        return DbSurveyInfo.FormatDate(LastDownloadDate);
    }
}
