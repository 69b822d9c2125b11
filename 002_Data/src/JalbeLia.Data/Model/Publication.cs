/*
 * Plain publication record with nullable id, name, survey id and creation date.
 */
namespace JalbeLia.Data.Model;

public class Publication
{
	public string? Id { get; set; }
	public string? Name { get; set; }
	public string? SurveyId { get; set; }
	public string? CreateDate { get; set; }
}
