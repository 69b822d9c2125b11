/*
 * Holds one answer's numeric alternative id and optional text; the string constructor's int.Parse
 * throws on a null or non-numeric id.
 */
namespace JalbeLia.Data.DB.DBModel;

public class Answer
{
    public int AlternativId { get; set; }
    public string? Text { get; set; }

    public Answer() { }

    public Answer(int alternativId, string? text)
    {
        AlternativId = alternativId;
        Text = text;
    }

    public Answer(string? alternativId, string text)
    {
        AlternativId = int.Parse(alternativId!);
        Text = text;
    }
}
