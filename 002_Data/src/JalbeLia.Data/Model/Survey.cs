/*
 * Survey model built from API data or a stored DbSurvey, whose pages hold the questions.
 * GetImagesUrlIdsList walks every question and collects image URLs paired with local keys built
 * from question or alternative ids. It also rewrites image sources inside Comment question names
 * to local files. DecodeHtml turns HTML entities in question texts back into characters.
 */
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using JalbeLia.Data.API;
using JalbeLia.Data.DB.DBModel;
using SQLite;

namespace JalbeLia.Data.Model;

public class Survey
{
	public string? Id { get; set; }
	public string? Name { get; set; }
	public string? Description { get; set; }
	public bool ShowQuestionNumber { get; set; }

	/// <summary>
	/// Marked for sqlite-net to skip, so pages are not stored as a column of this table.
	/// </summary>
	[Ignore]
	public List<Page>? Pages { get; set; }

	public Survey()
	{
	}

	public Survey(DbSurvey dbSurvey)
	{
		Id = dbSurvey.Id;
		ShowQuestionNumber = dbSurvey.ShowQuestionNumber;
		Pages = dbSurvey.Pages;
		Name = dbSurvey.Name;
		Description = dbSurvey.Description;
	}

	/// <summary>
	/// Needs an id and a page list; an empty page list still counts as valid.
	/// </summary>
	public bool IsSurveyObjectValid()
	{
		if (string.IsNullOrEmpty(Id) || Pages == null)
			return false;
		return true;
	}

	/// <summary>
	/// Each pair holds an image URL and the key to store it under. The key is the alternative or
	/// question id, with a suffix for flags, slider steps, comment images and design images.
	/// </summary>
	public List<KeyValuePair<string, string>> GetImagesUrlIdsList(string imagesPath, bool isAndroid)
	{
		var imagesUrlIds = new List<KeyValuePair<string, string>>();
		if (Pages != null)
		{
			for (var i = 0; i < Pages.Count; i++)
			{
				var questionsList = Pages[i].Questions;
				if (questionsList == null)
					continue;
				for (var j = 0; j < (questionsList?.Count ?? -1); j++)
				{
					var questionType = questionsList?[j].QuestionType;
					if (questionType != null)
					{
						switch (questionType)
						{
							case "SingleChoiceMatrix":
							case "MultiChoiceMatrix":
							case "SingleChoice":
							case "MultiChoice":
								// Choice questions in ShowBoxAndText mode add no alternative
								// images.
								if (questionsList?[j].QuestionMode == QuestionMode.ShowBoxAndText.ToString())
									break;
								for (var alternativeOption = 0;
								     alternativeOption < (questionsList?[j].Alternatives.Count ?? 0);
								     alternativeOption++)
								{
									if (string.IsNullOrEmpty(questionsList?[j].Alternatives[alternativeOption].ImageUrl))
										continue;
									var imageUrl = questionsList?[j].Alternatives[alternativeOption].ImageUrl;
									if (imageUrl != null)
										imagesUrlIds.Add(new KeyValuePair<string,
											string>(imageUrl,
											questionsList?[j].Alternatives[alternativeOption].Id.ToString()));
								}

								break;
							// Image questions add their own image under the question id.
							case "Image":
								if (string.IsNullOrEmpty(questionsList?[j].ImageUrl))
									break;
								var questionImageUrl = questionsList?[j].ImageUrl;
								if (questionImageUrl != null)
									imagesUrlIds.Add(new KeyValuePair<string, string>(questionImageUrl,
										questionsList?[j].Id.ToString()));
								break;
							// VAS questions in either box mode add nothing here. Otherwise the
							// left and right flag images are keyed by the question id plus
							// LeftFlag or RightFlag, and alternative images follow.
							case "VAS":
								if (questionsList?[j].QuestionMode == QuestionMode.ShowBoxAndText.ToString() ||
								    questionsList?[j].QuestionMode == QuestionMode.ShowBox.ToString())
									break;
								if (!string.IsNullOrEmpty(questionsList?[j].LeftFlagImageUrl))
								{
									var leftFlagImageUrl = questionsList?[j].LeftFlagImageUrl;
									if (leftFlagImageUrl != null)
										imagesUrlIds.Add(new KeyValuePair<string,
											string>(leftFlagImageUrl,
											questionsList?[j].Id.ToString() + "LeftFlag"));
								}

								if (!string.IsNullOrEmpty(questionsList?[j].RightFlagImageUrl))
								{
									var rightFlagImageUrl = questionsList?[j].RightFlagImageUrl;
									if (rightFlagImageUrl != null)
										imagesUrlIds.Add(new KeyValuePair<string,
											string>(rightFlagImageUrl,
											questionsList?[j].Id.ToString() + "RightFlag"));
								}

								if (questionsList == null)
									break;
								for (var alternativeOption = 0;
								     alternativeOption < questionsList[j].Alternatives.Count;
								     alternativeOption++)
								{
									if (string.IsNullOrEmpty(questionsList[j].Alternatives[alternativeOption].ImageUrl))
										continue;
									var alternativeImageUrl = questionsList[j].Alternatives[alternativeOption].ImageUrl;
									if (alternativeImageUrl != null)
										imagesUrlIds.Add(new KeyValuePair<string,
											string>(alternativeImageUrl,
											questionsList[j].Alternatives[alternativeOption].Id.ToString()));
								}

								break;
							case "Slider":
								var slider = questionsList?[j].Slider;
								if (slider == null || slider.Images == null)
									break;
								for (var imageIndex = 0; imageIndex < slider.Images.Count; imageIndex++)
								{
									// An empty slot adds an IgnoreImage placeholder pair, so the
									// list still holds one entry per slider image.
									if (string.IsNullOrEmpty(slider.Images[imageIndex]))
									{
										imagesUrlIds.Add(new KeyValuePair<string,
											string>(ApiFunctions.ApiResultsType.IgnoreImage.ToString(),
											ApiFunctions.ApiResultsType.IgnoreImage.ToString()));
										continue;
									}

									// The key is the question id followed by the step's value.
									// With id 7, MinValue 0, StepValue 10 and index 2, it is "7"
									// plus 20, giving "720".
									imagesUrlIds.Add(new KeyValuePair<string, string>(slider?.Images[imageIndex] ?? "",
										questionsList[j].Id.ToString() + (slider?.MinValue + (slider?.StepValue * imageIndex))));
								}

								break;
							case "Comment":
								if (!string.IsNullOrEmpty(questionsList?[j].Name))
								{
									// Captures the src value of each img tag, either quoted or
									// unquoted and followed by a space; src="a.png" gives a.png.
									var imagePattern = "<img[^>]*?src\\s*=\\s*[\"']?([^'\" >]+?)[ '\"][^>]*?>";
									if (Pages[i].Questions?[j].Name != null)
									{
										var imageMatches = Regex.Matches(Pages[i].Questions?[j].Name, imagePattern,
											RegexOptions.IgnoreCase | RegexOptions.Singleline);
										var imageKeyCounter = 1;
										foreach (Match match in imageMatches)
										{
											var imageUrl = match.Groups[1].Value;

											var imageId = questionsList?[j].Id.ToString() + imageKeyCounter;
											imagesUrlIds.Add(new KeyValuePair<string, string>(imageUrl, imageId));

											if (isAndroid)
												questionsList![j].Name =
													questionsList?[j].Name?.Replace(imageUrl,
														"file://" + imagesPath + imageId + ".png");
											else
												questionsList![j].Name =
													questionsList?[j].Name?.Replace(imageUrl, imageId + ".png");
											imageKeyCounter++;
										}
									}
								}

								break;
						}
					}

					// Design-object images are added for every question whatever its type, keyed
					// by the id plus DesignObjectImage.
					if (!string.IsNullOrEmpty(questionsList?[j].DesignObject?.ImageUrl))
					{
						var imageUrlDesignObject = questionsList?[j].DesignObject?.ImageUrl;
						if (imageUrlDesignObject != null)
							imagesUrlIds.Add(
								new KeyValuePair<string, string>(imageUrlDesignObject,
									questionsList?[j].Id.ToString() + "DesignObjectImage"));
					}
				}
			}
		}

		return imagesUrlIds;
	}

	/// <summary>
	/// Decodes entities in place in alternative names, flags, dropdown text and question names, so
	/// &amp;amp; becomes &amp;. Empty or null values are skipped.
	/// </summary>
	public void DecodeHtml()
	{
		if (Pages != null)
		{
			for (var i = 0; i < Pages.Count; i++)
			{
				var questionsList = Pages[i].Questions;
				if (questionsList != null)
				{
					foreach (var question in questionsList)
					{
						for (var j = 0; j < question.Alternatives.Count; j++)
						{
							if (!string.IsNullOrEmpty(question.Alternatives[j].Name))
								question.Alternatives[j].Name =
									WebUtility.HtmlDecode(question.Alternatives[j].Name);
						}

						if (!string.IsNullOrEmpty(question.LeftFlag))
							question.LeftFlag = WebUtility.HtmlDecode(question.LeftFlag);

						if (!string.IsNullOrEmpty(question.RightFlag))
							question.RightFlag = WebUtility.HtmlDecode(question.RightFlag);

						if (!string.IsNullOrEmpty(question.DefaultDropDownText))
							question.DefaultDropDownText =
								WebUtility.HtmlDecode(question.DefaultDropDownText);

						if (!string.IsNullOrEmpty(question.Name))
							question.Name = WebUtility.HtmlDecode(question.Name);
					}
				}
			}
		}
	}
}
