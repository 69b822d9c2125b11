/*
 * One respondent's answered questions with a datestamp and id; the parameterless constructor
 * starts with an empty question list.
 */
using System.Collections.Generic;

namespace JalbeLia.Data.Model;

public class Respondent
{
	public List<DB.DBModel.Question> Questions { get; set; } = [];
	public string? DateStamp { get; set; }
	public string? Id { get; set; }

	public Respondent()
	{
	}

	public Respondent(List<DB.DBModel.Question> questions, string dateStamp, string id)
	{
		Questions = questions;
		DateStamp = dateStamp;
		Id = id;
	}
}
