/*
 * Groups a survey, its optional publication and its answers into one record, stored as given.
 */
namespace JalbeLia.Data.Model;

public class DeletedSurvey
{
	public Survey Survey { get; set; }
	public SaveSurveyPublication? Publication { get; set; }
	public Answers Result { get; set; }

	public DeletedSurvey(Survey survey, SaveSurveyPublication? saveSurveyPublication, Answers answers)
	{
		Survey = survey;
		Publication = saveSurveyPublication;
		Result = answers;
	}
}
