/*
 * Plain data models for a question, its display design, slider settings, alternatives and
 * page-switch rules. It also holds two static helpers. GenerateLetterDigit hands out running
 * legend labels from shared static counters. QuestionTag maps a question-type string to a short
 * code.
 */
using System.Collections.Generic;

namespace JalbeLia.Data.Model
{
    public class Question
    {
        public int Id { get; set; }
        public int Sortorder { get; set; }
        public string Name { get; set; }
        public string QuestionType { get; set; }
        public bool IsMandatory { get; set; }
        public bool CommentDoNotCountAsAnswer { get; set; }
        public int MinimumRequiredAnswers { get; set; }
        public int MaximumRequiredAnswers { get; set; }
        public string LeftFlag { get; set; }
        public string RightFlag { get; set; }
        
        public string LeftFlagImageUrl { get; set; }
        public string RightFlagImageUrl { get; set; }
        public string ImageUrl { get; set; }
        public bool RandomizeAlternatives { get; set; }
        public string QuestionMode { get; set; }
        public string DefaultDropDownText { get; set; }
        public Design DesignObject { get; set; }
        /// <summary>
        /// The list starts empty rather than null, so callers can add alternatives or iterate
        /// without a null check.
        /// </summary>
        public List<Alternative> Alternatives { get; set; } = new List<Alternative>();
        public bool Ranked { get; set; }
        public string Legend { get; set; }
        public SliderValues Slider { get; set; }
    }
    
    public class Design
    {
        public string Text { get; set; }
        public string ImageUrl { get; set; }
        public string TextPosition { get; set; }
        public string ImagePosition { get; set; }
    }

    public class SliderValues
    {
        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        public int StepValue { get; set; }
        public int DefaultValue { get; set; }
        public bool ShowScale { get; set; }
        public bool ShowValue { get; set; }
        public bool ReverseScale { get; set; }
        /// <summary>
        /// Starts as an empty list, so a slider without images can be iterated safely.
        /// </summary>
        public List<string> Images { get; set; } = new List<string>();
        public string LeftFlag { get; set; }
        public string RightFlag { get; set; }
        public bool Vertical { get; set; }
    }
    
    public class Alternative
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string ImageUrl { get; set; }
        public int PageSwitchGoTo { get; set; }

        public int PageSwitchThenGoTo { get; set; }
        //Functional property
        public bool IsVasExtraAlternative { get; set; }
        public bool IsMatrixExtraAlternative { get; set; }
        public bool IsFreetextAsComment { get; set; }
        public bool IsFreetextAsAlternative { get; set; }
        public string FreetextFieldType { get; set; }
        public bool IsExclusiveAlternative { get; set; }
        public bool IsRequiredFreetextAlternative { get; set; }
        public int FreetextAlternativeMaxLength { get; set; }
        public bool FreetextAlternativeAllowsOnlyNumbers { get; set; } //ExtraInformation
        public bool IsHorizontalAlternative { get; set; }
        public string RegExp { get; set; }
    }

    public class MultipleSwitchPageRule
    {
        public int PageSortorder { get; set; }
        public int QuestionId { get; set; }
        /// <summary>
        /// Every collection on the rule starts empty, so a rule built field by field never holds
        /// null lists.
        /// </summary>
        public List<int> Alternatives { get; set; } = new List<int>();
        public List<KeyValuePair<int, int>> MatrixAlternatives { get; set; } = new List<KeyValuePair<int, int>>();
        public List<KeyValuePair<int, string>> FreetextAlternatives { get; set; } = new List<KeyValuePair<int, string>>();
        public List<KeyValuePair<int, int>> SliderInterval { get; set; } = new List<KeyValuePair<int, int>>();
        public string Condition { get; set; }
    }
    
    public class GenerateLetterDigit
    {
        /// <summary>
        /// The letter counter is kept one step before the next label. Starting at '@' makes the
        /// first increment yield 'A'.
        /// </summary>
        private static char _mPreviousLetter = '@'; /* A in Ascii comes after @*/
        private static int _mPreviousDigit;
        /// <summary>
        /// The counters are static, so numbering continues across every question and caller until
        /// ResetStaticVariables is called. The letter and digit sequences advance independently of
        /// each other.
        /// </summary>
        public static string GetLetterDigit(LegendTypes legendTypes)
        {
            switch (legendTypes)
            {
                case LegendTypes.Letter:
                    // The character itself keeps incrementing past 'Z'. Only its distance from 'A'
                    // is used to build two-letter labels.
                    var letterIndex = ++_mPreviousLetter - 'A'; /* past Z the labels go on AA, AB, ... */
                    // With letterIndex 25 this returns "Z". With 26, the first character is
                    // 'A'+26/26-1 = 'A' and the second is 'A'+26%26 = 'A', giving "AA". With 27 it
                    // gives "AB".
                    return letterIndex < 26 ? _mPreviousLetter.ToString() : $"{(char)('A' + letterIndex / 26 - 1)}{(char)('A' + letterIndex % 26)}";

                case LegendTypes.Digit:
                    // The digit counter starts at 0, so the first label is "1".
                    _mPreviousDigit++;
                    return _mPreviousDigit.ToString();
                default:
                    // Any other legend type returns the enum member's name as text, and neither
                    // counter advances.
                    return LegendTypes.LegendTypeNotFound.ToString();
            }
        }

        /// <summary>
        /// Call this before labelling a new set so letters restart at "A" and digits restart at
        /// "1".
        /// </summary>
        public static void ResetStaticVariables()
        {
            _mPreviousLetter = '@'; /* A in Ascii comes after @*/
            _mPreviousDigit = 0;
        }
    }

    public class QuestionAnswer
    {
        /// <summary>
        /// Defaults to an empty string, so the text is never null unless a caller sets it.
        /// </summary>
        public string Text { get; set; } = "";
        public long AlternativId { get; set; }
    }

    public class QuestionTag
    {
        public const short SingleChoice = 0;
        public const short MultiChoice = 1;
        public const short DropDown = 2;
        public const short FreeText = 3;
        public const short Vas = 4;
        public const short Slider = 5;
        public const short SingleChoiceMatrix = 6;
        public const short MultiChoiceMatrix = 7;
        public const short Igonre = 8;
        public const short Comment = 9;
        
        /// <summary>
        /// Matching is exact and case-sensitive, and the spellings differ from the constant names,
        /// such as "Dropdown" and "VAS". Igonre (8) is never returned from here.
        /// </summary>
        public static short GetQuestionTagAsShort(string questionType)
        {
            switch (questionType)
            {
                case "SingleChoice": return SingleChoice;
                case "MultiChoice": return MultiChoice;
                case "Dropdown": return DropDown;
                case "VAS": return Vas;
                case "Freetext": return FreeText;
                case "SingleChoiceMatrix" : return SingleChoiceMatrix;
                case "MultiChoiceMatrix" : return MultiChoiceMatrix;
                case "Slider" : return Slider;
                case "Comment" : return Comment;
                // Unknown or null type strings give -1, which matches none of the constants.
                default: return -1;
            }
        }
    }
}
