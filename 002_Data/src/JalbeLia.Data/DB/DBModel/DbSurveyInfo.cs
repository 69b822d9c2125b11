/*
 * SQLite row for one entry of the survey list, keyed by user PublicId plus survey PublicId like
 * DbSurvey, with a download Status and helpers that show its dates in the app's culture.
 */
using System.Globalization;
using SQLite;

namespace JalbeLia.Data.DB.DBModel;

public class DbSurveyInfo : Model.SurveyInfo
{
    [PrimaryKey]
    public string? ToBeKey { get; set; }

    //JalbeLiaResources.SurveyInfoStatus: -1 only on the device, 0 downloaded, 1 not downloaded
    public int Status { get; set; }
    public string? UserPublicId { get; set; }

    public DbSurveyInfo() { }

    public DbSurveyInfo(Model.SurveyInfo surveyInfo)
    {
        DateCreated = surveyInfo.DateCreated;
        Id = surveyInfo.Id;
        Name = surveyInfo.Name;
        Description = surveyInfo.Description;
        PublicId = surveyInfo.PublicId;
        DateLastModified = surveyInfo.DateLastModified;
        Status = (int)Classes.JalbeLiaResources.SurveyInfoStatus.NotDownloaded;
        UserPublicId = Model.User.GetUserInstance().PublicId;
        ToBeKey = UserPublicId + PublicId;
    }

    /// <summary>
    /// The chained constructor first stamps the current user, key and NotDownloaded; the lines
    /// below restore the stored values, so a copy keeps its original owner and status.
    /// </summary>
    public DbSurveyInfo(DbSurveyInfo surveyInfo) : this((Model.SurveyInfo)surveyInfo)
    {
        Status = surveyInfo.Status;
        UserPublicId = surveyInfo.UserPublicId;
        ToBeKey = surveyInfo.ToBeKey;
    }

    public string GetDateCreated()
    {
        return FormatDate(DateCreated);
    }

    public string GetDateLastModified()
    {
        return FormatDate(DateLastModified);
    }

    //Shown in the device's culture as DbPublication.GetDateCreated does; the stored string is kept as it is
    internal static string FormatDate(string? date)
    {
        if (System.DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedDate))
        {
            // A culture name containing "ar" gets Syrian Arabic formatting as dd-MM-yyyy; any
            // other culture uses the short date pattern of AppCultureInfo.
            if (Classes.JalbeLiaResources.OrginalAppCultureInfoName != null &&
                Classes.JalbeLiaResources.OrginalAppCultureInfoName.Contains("ar"))
            {
                var sy = new CultureInfo("ar-SY");
                return parsedDate.ToString("dd-MM-yyyy", sy);
            }

            return parsedDate.ToString("d", Classes.JalbeLiaResources.AppCultureInfo);
        }

        // A date that doesn't parse in the invariant culture is shown as stored, and null gives an
        // empty string.
        return date ?? "";
    }
}
