/*
 * One respondent's answers stored in SQLite, keyed by a GUID and tagged with the current user, the
 * selected survey and the selected publication. Questions is not a column. The copy constructor
 * serializes Questions to JSON in QuestionsAsJson, and DbFunctions inserts that copy.
 */
using JalbeLia.Data.Model;
using DateTime = JalbeLia.Data.Classes.DateTime;
using Newtonsoft.Json;
using SQLite;

namespace JalbeLia.Data.DB.DBModel;

public class DbRespondent
{
    [PrimaryKey]
    public string? Id { get; set; }
    public string? QuestionsAsJson {  get; set; }
    public string? Datestamp { get; set; }
    public string? SurveyId { get; set; }
    public string? UserPublicId { get; set; }
    public string? PublicationId { get; set; }

    [Ignore]
    public List<Question> Questions { get; set; } = new List<Question>();

    public DbRespondent()
    {
        Datestamp = DateTime.GetFullDateTime();
        Id = Guid.NewGuid().ToString();

        UserPublicId = User.GetUserInstance().PublicId;

        // Both non-copy constructors index the global survey and publication lists, so those
        // selections must be valid before a respondent is created.
        SurveyId = SurveysInfo.SurveysInfoList[Classes.IndexResources.SurveyIndex].PublicId;

        // PublicationId becomes null when PublicationsList is null, but an index outside a
        // non-null list still throws.
        PublicationId = Publications.PublicationsList?[Classes.IndexResources.PublicationIndex].Id;
    }


    public DbRespondent(string? id)
    {
        // The caller supplies the id, and the timestamp is left empty rather than set to the
        // current time.
        Datestamp = "";
        Id = id;
        UserPublicId = User.GetUserInstance().PublicId;

        SurveyId = SurveysInfo.SurveysInfoList[Classes.IndexResources.SurveyIndex].PublicId;

        PublicationId = Publications.PublicationsList?[Classes.IndexResources.PublicationIndex].Id;
    }

    public DbRespondent(DbRespondent dbRespondent)
    {
        Datestamp = dbRespondent.Datestamp;
        Id = dbRespondent.Id;
        UserPublicId = dbRespondent.UserPublicId;
        SurveyId = dbRespondent.SurveyId;
        PublicationId = dbRespondent.PublicationId;
        // The copy's own Questions stays an empty list; only this JSON carries the answers into
        // storage.
        QuestionsAsJson = JsonConvert.SerializeObject(dbRespondent.Questions);
    }
}
