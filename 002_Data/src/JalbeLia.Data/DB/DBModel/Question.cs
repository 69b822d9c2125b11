/*
 * Represents one question inside a respondent's stored JSON, with a numeric id, a type string and
 * its list of Answer objects. The string-id constructor uses int.Parse, so a null or non-numeric
 * id throws. The single-answer constructor wraps its answer in a new one-item list.
 */
namespace JalbeLia.Data.DB.DBModel;

public class Question
{
    public List<Answer>? Answers { get; set; }
    public int QuestionId {  get; set; }
    public string? QuestionType { get; set; }
    public Question() => Answers = new List<Answer>();
    public Question(int questionId, string questionType, List<Answer> answers)
    {
        QuestionId = questionId;
        QuestionType = questionType;
        Answers = answers;
    }

    public Question(string? questionId, string? questionType, List<Answer> answers)
    {
        QuestionId = int.Parse(questionId!);
        QuestionType = questionType;
        Answers = answers;
    }

    public Question(int questionId, string questionType, Answer answer)
    {
        QuestionId = questionId;
        QuestionType = questionType;
        Answers = new List<Answer> { answer };
    }
}
