/*
 * Holds the last upload result in a static instance that the copying constructor replaces.
 * GetUploadSurveyAnswersResultInstance returns it, or a new empty result that is not stored.
 */
using System.Collections.Generic;

namespace JalbeLia.Data.Model;

public class UploadSurveyAnswersResult
{
	private static UploadSurveyAnswersResult? _mUploadSurveyAnswersResultInstance;

	public bool ObjectRecieved { get; set; }
	public bool SurveySaved { get; set; }
	public bool PublicationSaved { get; set; }
	public List<string> Saved { get; set; } = [];
	public List<string> Failed { get; set; } = [];

	public UploadSurveyAnswersResult()
	{
	}

	/// <summary>
	/// A null argument leaves an empty result stored. Otherwise the Saved and Failed list
	/// references are assigned, so the stored result shares those lists with the argument.
	/// </summary>
	public UploadSurveyAnswersResult(UploadSurveyAnswersResult uploadSurveyAnswersResult)
	{
		_mUploadSurveyAnswersResultInstance = new UploadSurveyAnswersResult();
		if (uploadSurveyAnswersResult == null)
			return;
		_mUploadSurveyAnswersResultInstance.Saved = uploadSurveyAnswersResult.Saved;
		_mUploadSurveyAnswersResultInstance.Failed = uploadSurveyAnswersResult.Failed;
		_mUploadSurveyAnswersResultInstance.ObjectRecieved = uploadSurveyAnswersResult.ObjectRecieved;
		_mUploadSurveyAnswersResultInstance.SurveySaved = uploadSurveyAnswersResult.SurveySaved;
		_mUploadSurveyAnswersResultInstance.PublicationSaved = uploadSurveyAnswersResult.PublicationSaved;
	}

	public static UploadSurveyAnswersResult? GetUploadSurveyAnswersResultInstance()
	{
		return _mUploadSurveyAnswersResultInstance ?? new UploadSurveyAnswersResult();
	}
}
