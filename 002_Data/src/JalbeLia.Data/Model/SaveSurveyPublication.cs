/*
 * Publication record used when saving, filled either from five explicit values or by copying a
 * stored DbPublication, whose UserPublicId fills UserId. No value is checked or changed along the
 * way.
 */
using JalbeLia.Data.DB.DBModel;

namespace JalbeLia.Data.Model;

public class SaveSurveyPublication
{
	public string Id { get; set; }
	public string Name { get; set; }
	public string SurveyId { get; set; }
	public string CreateDate { get; set; }
	public string UserId { get; set; }

	public SaveSurveyPublication(string id, string name, string surveyId, string createDate, string userId)
	{
		Id = id;
		Name = name;
		SurveyId = surveyId;
		CreateDate = createDate;
		UserId = userId;
	}

	public SaveSurveyPublication(DbPublication dbPublication)
	{
		Id = dbPublication.Id;
		Name = dbPublication.Name;
		SurveyId = dbPublication.SurveyId;
		CreateDate = dbPublication.CreateDate;
		UserId = dbPublication.UserPublicId;
	}
}
