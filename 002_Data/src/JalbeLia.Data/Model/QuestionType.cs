/*
 * Ten question kinds, then QuestionTypeNotFound; SingleChoice is zero, the value an unassigned
 * field holds.
 */
namespace JalbeLia.Data.Model
{
    public enum QuestionType
    {
        SingleChoice,
        MultiChoice,
        Dropdown,
        Freetext,
        VAS,
        Image,
        Comment,
        Slider,
        SingleChoiceMatrix,
        MultiChoiceMatrix,
        QuestionTypeNotFound
    }
}
