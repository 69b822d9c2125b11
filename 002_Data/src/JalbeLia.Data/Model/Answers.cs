/*
 * Builds the answers payload for upload. User, survey and publication ids are read from shared
 * static state at the current IndexResources indices. Each stored respondent becomes a Respondent
 * whose questions are deserialized from JSON, and answer texts are then HTML-encoded.
 */
using System.Collections.Generic;
using System.Net;
using JalbeLia.Data.Classes;
using JalbeLia.Data.DB.DBModel;
using Newtonsoft.Json;

namespace JalbeLia.Data.Model;

public class Answers
{
	public List<Respondent> Respondents { get; set; }
	public string UserId { get; set; }
	public string SurveyId { get; set; }
	public string PublicationId { get; set; }

	public Answers()
	{
		UserId = Model.User.GetUserInstance().PublicId;
		SurveyId = SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].PublicId;
		PublicationId = Model.Publications.PublicationsList?[IndexResources.PublicationIndex].Id;
		Respondents = [];
	}

	public Answers(List<DbRespondent> respondents)
	{
		UserId = Model.User.GetUserInstance().PublicId;
		SurveyId = SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].PublicId;
		PublicationId = Model.Publications.PublicationsList?[IndexResources.PublicationIndex].Id;
		Respondents = [];
		// Rows with no stored question JSON are skipped, and JSON that deserializes to null gives
		// an empty question list.
		for (var i = 0; i < respondents.Count; i++)
		{
			var questionsListAsJson = respondents[i].QuestionsAsJson;
			if (questionsListAsJson == null)
				continue;
			Respondents.Add(
				new Respondent(JsonConvert.DeserializeObject<List<DB.DBModel.Question>>(questionsListAsJson) ?? [],
					respondents[i].Datestamp, respondents[i].Id));
		}

		EncodeHtml();
	}

	public DbRespondent CreateDbRespondentObject(string respondentId)
	{
		return new DbRespondent(respondentId);
	}

	/// <summary>
	/// Encodes every non-empty answer text in place, so "a&lt;b" becomes "a&amp;lt;b"; empty or
	/// null texts are left as they are.
	/// </summary>
	private void EncodeHtml()
	{
		for (var i = 0; i < Respondents.Count; i++)
		{
			for (var j = 0; j < Respondents[i].Questions.Count; j++)
			{
				for (var k = 0; k < Respondents[i].Questions[j].Answers.Count; k++)
				{
					if (!string.IsNullOrEmpty(Respondents[i].Questions[j].Answers[k].Text))
						Respondents[i].Questions[j].Answers[k].Text = WebUtility.HtmlEncode(Respondents[i].Questions[j].Answers[k].Text);
				}
			}
		}
	}
}
