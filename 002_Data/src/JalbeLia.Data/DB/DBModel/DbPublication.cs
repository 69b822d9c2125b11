/*
 * A publication row stored in SQLite, extending Model.Publication with a per-user primary key, a
 * status flag and the owning user's id. Its constructors fill the fields in one of three ways:
 * from the current global selection and user, from a Model.Publication plus an answer count, or by
 * copying another row. DbFunctions makes such a copy before it inserts, updates or deletes.
 * GetDateCreated turns the stored year-month-day string into text for display in the app's
 * culture.
 */
using Datetime = JalbeLia.Data.Classes.DateTime;
using SQLite;

namespace JalbeLia.Data.DB.DBModel;

public class DbPublication: Model.Publication
{
    /// <summary>
    /// Primary key made of UserPublicId followed by Id, so one publication id can exist once per
    /// user; user "u1" with id "p9" gives "u1p9".
    /// </summary>
    [PrimaryKey]
    public string? ToBeKey { get; set; }

    /// <summary>
    /// Not mapped to a column, so this count exists only on objects in memory.
    /// </summary>
    [Ignore]
    public long NrOfAnswers { get; set; }
    public bool Status { get; set; }
    public string? UserPublicId { get; set; }

    public DbPublication() { }

    public DbPublication(string? name)
    {
        Id = Guid.NewGuid().ToString();
        Name = name;
        // Reads the survey picked by SurveyIndex; an index outside SurveysInfoList throws here.
        var surveyId = Model.SurveysInfo.SurveysInfoList[Classes.IndexResources.SurveyIndex].PublicId;
        // A selected survey without a public id leaves the inherited SurveyId unchanged.
        if (surveyId != null) SurveyId = surveyId;

        CreateDate = Datetime.GetDate();
        Status = false;
        UserPublicId = Model.User.GetUserInstance().PublicId;
        // Must come after UserPublicId and Id are set, since it concatenates them.
        ToBeKey = UserPublicId + Id;
    }

    public DbPublication(Model.Publication publication, long nrOfAnswers)
    {
        Id = publication.Id;
        Name = publication.Name;
        SurveyId = publication.SurveyId;
        CreateDate = publication.CreateDate;
        NrOfAnswers = nrOfAnswers;
        Status = true;
        UserPublicId = Model.User.GetUserInstance().PublicId;
        ToBeKey = UserPublicId + Id;
    }

    public DbPublication(DbPublication publication)
    {
        Id = publication.Id;
        Name = publication.Name;
        SurveyId = publication.SurveyId;
        CreateDate = publication.CreateDate;
        NrOfAnswers = publication.NrOfAnswers;
        Status = publication.Status;
        UserPublicId = publication.UserPublicId;
        ToBeKey = publication.ToBeKey;
    }
    public string GetDateCreated()
    {
        // CreateDate must be exactly four-digit year, two-digit month and two-digit day joined by
        // dashes; anything else, including null, fails the parse and is returned unchanged below.
        if (DateTime.TryParseExact(CreateDate,
                                   "yyyy-MM-dd",
                                   System.Globalization.CultureInfo.InvariantCulture,
                                   System.Globalization.DateTimeStyles.None,
                                   out var parsedDate))
        {
            // This is a substring test, so any original culture name containing "ar" takes this
            // branch and gets a fixed day-month-year layout under the Syrian Arabic culture.
            if (Classes.JalbeLiaResources.OrginalAppCultureInfoName != null && 
                Classes.JalbeLiaResources.OrginalAppCultureInfoName.Contains("ar"))
            {
                var sy = new System.Globalization.CultureInfo("ar-SY");
                return parsedDate.ToString("dd-MM-yyyy", sy);
            }

            // Other cultures get their own short date pattern.
            return parsedDate.ToString("d", Classes.JalbeLiaResources.AppCultureInfo);
        }

        return CreateDate;

    }
}
