/*
 * Builds the Android views for the questions of the survey's current page inside
 * _mQuestionsLinearLayout. InitQuestions either moves back the stored views of a page already
 * built or calls AddQuestion for each question of the page. AddQuestion picks a builder by
 * question type and wraps its result with the question name, design objects and an optional
 * comment field. The builders store answer keys in view Ids and Tags, such as alternative Ids,
 * exclusivity, slider start and step, and the dropdown free text position, for the click handlers
 * and the code that reads answers back. _mQuestionNumber advances as numbered questions are built,
 * and _mCurrentPageVerticalSeekBar is rebuilt for every page shown.
 */
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;
using AndroidX.Core.Text;
using JalbeLia.Data.Classes;
using JalbeLia.Data.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using Orientation = Android.Widget.Orientation;
using SurveyQuestion = JalbeLia.Data.Model.Question;

namespace JalbeLia.Droid.Activities
{
    // The half of SurveyActivity that builds the question views of a page; the other half reads them back
    public partial class SurveyActivity
    {
        // Tag of a question layout: the type of the question it holds.
        // 8 is the tag of the views put before a question layout (QuestionTag.Igonre), so no member may have it.
        private enum QuestionTags
        {
            /// <summary>
            /// Each member takes its value from the matching QuestionTag constant, so a value from
            /// QuestionTag.GetQuestionTagAsShort casts straight to this enum.
            /// </summary>
            SingleChoice = QuestionTag.SingleChoice,
            MultiChoice = QuestionTag.MultiChoice,
            Dropdown = QuestionTag.DropDown,
            FreeText = QuestionTag.FreeText,
            Vas = QuestionTag.Vas,
            Slider = QuestionTag.Slider,
            SingleChoiceMatrix = QuestionTag.SingleChoiceMatrix,
            MultiChoiceMatrix = QuestionTag.MultiChoiceMatrix,
            Comment = QuestionTag.Comment
        }

        private const int IgnoreTag = QuestionTag.Igonre;

        /// <summary>
        /// Runs for each page shown and refills _mQuestionsLinearLayout, whose old children are
        /// removed first.
        /// </summary>
        private void InitQuestions()
        {
            #region InitQuestions

            /*
             * A page already built (the user comes back to it) gets its own views back, with their answers;
             * otherwise every question of the page is built as
             * HorizontalScrollView -> LinearLayout (views tagged 8, question layout with Id = question Id and Tag = QuestionTags)
             */

            _mQuestionsLinearLayout.RemoveAllViews();

            // A non-null entry holds the views of a page built before; they are moved back with
            // the answers they still hold, so nothing is rebuilt.
            var storedPage = _mPagesLinearLayouts[_mCurrentPageIndex];
            if (storedPage != null)
            {
                // Children are copied out first because removing them while walking ChildCount
                // would shift the indices, and Android refuses to add a view that still has a
                // parent.
                var questions = new List<View>();
                for (var i = 0; i < storedPage.ChildCount; i++)
                {
                    questions.Add(storedPage.GetChildAt(i));
                }

                storedPage.RemoveAllViews();

                for (var i = 0; i < questions.Count; i++)
                {
                    _mQuestionsLinearLayout.AddView(questions[i]);
                }
            }
            else if (_mDbSurvey.Pages[_mCurrentPageIndex].Questions is { } pageQuestions)
            {
                // Numbers follow the survey's order, whatever pages were skipped
                _mQuestionNumber = 1 + _mDbSurvey.Pages.Take(_mCurrentPageIndex)
                    .Sum(page => page.Questions?.Count(IsNumberedQuestion) ?? 0);

                // The start number counts the numbered questions of all earlier pages: if pages 0
                // and 1 hold 3 and 2 numbered questions (Comment and Image ones not counted), page
                // 2 starts at 1 + 3 + 2 = 6.
                for (var i = 0; i < pageQuestions.Count; i++)
                {
                    try
                    {
                        // AddQuestion attaches its views to the page only in its last step, so an
                        // exception leaves nothing of that question on the page; the error is
                        // logged and the next question is still built.
                        AddQuestion(pageQuestions[i]);
                    }
                    catch (Exception e)
                    {
                        JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("Error while building the question " + pageQuestions[i].Id +
                                                                              " survey activity - InitQuestions error = " + e.Message);
                    }
                }
            }

            // Rebuilt for every page, restored or new, by walking the whole view tree, so it lists
            // the vertical seek bars now on the page, in layout order.
            _mCurrentPageVerticalSeekBar = new List<VerticalSeekBar>();
            AddVerticalSeekBars(_mQuestionsLinearLayout);

            if (_mProgressBar != null)
            {
                // The progress is the 1-based page number: the first page sets it to 1.
                _mProgressBar.Progress = _mCurrentPageIndex + 1;
            }

            InitPreviousNextSendButton();

            #endregion
        }

        private void AddVerticalSeekBars(View view)
        {
            // The VerticalSeekBar test comes first, so a seek bar is collected itself; views that
            // are neither end the walk on their branch.
            if (view is VerticalSeekBar verticalSeekBar)
            {
                _mCurrentPageVerticalSeekBar.Add(verticalSeekBar);
            }
            else if (view is ViewGroup viewGroup)
            {
                for (var i = 0; i < viewGroup.ChildCount; i++)
                {
                    AddVerticalSeekBars(viewGroup.GetChildAt(i));
                }
            }
        }

        private void AddQuestion(SurveyQuestion question)
        {
            #region question block

            // A value that matches no member falls to the default branch of the switch below,
            // which builds an image question.
            var questionTag = (QuestionTags) QuestionTag.GetQuestionTagAsShort(question.QuestionType);
            var isVerticalSlider = questionTag == QuestionTags.Slider && question.Slider?.Vertical == true;

            // The Tag is a bool telling later code whether this scroll view holds a vertical
            // slider; the scroll view lets content wider than the screen scroll sideways.
            var horizontalScrollView = new HorizontalScrollView(this) {Tag = isVerticalSlider};
            horizontalScrollView.SetPadding(0, 0, 0, QuestionsSpacePadding);

            // Question optional number + question name, design object, question parent
            var questionOptionalNumberQuestionParentLinearLayout = NewLinearLayout(Orientation.Vertical);

            // Comment questions show their Name as HTML in a WebView below, so they get no name
            // line.
            if (questionTag != QuestionTags.Comment)
            {
                var questionName = NewTextView(null, QuestionNameTextSize, IgnoreTag);
                // The postfix ++ gives this question the current number and then advances it: with
                // the counter at 4, a mandatory numbered question named Age reads "4. Age *" and
                // the next one gets 5. HtmlCompat renders any markup in the name.
                questionName.TextFormatted = HtmlCompat.FromHtml(
                    (_mDbSurvey.ShowQuestionNumber && IsNumberedQuestion(question) ? _mQuestionNumber++ + ". " : "") + question.Name +
                    (question.IsMandatory ? " *" : ""), HtmlCompat.FromHtmlModeLegacy);
                questionOptionalNumberQuestionParentLinearLayout.AddView(questionName);
            }

            // Design objects placed before the question go in now; the ones placed after are added
            // once the question layout is in.
            AddDesignObject(questionOptionalNumberQuestionParentLinearLayout, question, true);

            var questionParentLinearLayout = NewLinearLayout(Orientation.Vertical);
            // The question Id and the type as int are the keys by which this layout's answers are
            // found again.
            questionParentLinearLayout.Id = question.Id;
            questionParentLinearLayout.Tag = (int) questionTag;

            // Called before any builder runs, so the legend marks that GetLetterDigit makes in
            // NewLegendTextView start from the reset state for each question.
            GenerateLetterDigit.ResetStaticVariables();

            switch (questionTag)
            {
                case QuestionTags.SingleChoice:
                case QuestionTags.MultiChoice:
                    AddSingleMultiChoiceAlternatives(questionParentLinearLayout, question,
                        questionTag == QuestionTags.SingleChoice);
                    break;
                case QuestionTags.Dropdown:
                    AddDropdown(questionParentLinearLayout, question);
                    break;
                case QuestionTags.Vas:
                    AddVas(questionParentLinearLayout, question);
                    break;
                case QuestionTags.FreeText:
                    AddFreetext(questionParentLinearLayout, question);
                    break;
                case QuestionTags.Slider:
                    AddSlider(questionParentLinearLayout, question);
                    break;
                case QuestionTags.SingleChoiceMatrix:
                case QuestionTags.MultiChoiceMatrix:
                    AddMatrix(questionParentLinearLayout, question,
                        questionTag == QuestionTags.SingleChoiceMatrix);
                    break;
                case QuestionTags.Comment:
                    // The WebView is twice the text field width minus 80 pixels wide and as tall
                    // as its content.
                    var commentWebView = new WebView(this)
                    {
                        LayoutParameters = new LinearLayout.LayoutParams(2 * GetEditTextWidth() - 80,
                            ViewGroup.LayoutParams.WrapContent)
                    };
                    commentWebView.Settings.AllowFileAccess = true;
                    // With the survey images folder as base URL, relative image paths in the HTML
                    // point at the downloaded files, which AllowFileAccess lets the WebView read.
                    commentWebView.LoadDataWithBaseURL("file://" + PathsResources.CurrentSurveyImagesPath, question.Name,
                        "text/html", "utf-8", null);
                    questionParentLinearLayout.AddView(commentWebView);
                    break;
                default:
                    // Image question
                    if (NewImageView(question.Id.ToString()) is { } questionImageView)
                    {
                        // A missing image file leaves the question layout empty rather than
                        // failing.
                        questionParentLinearLayout.AddView(questionImageView);
                    }

                    break;
            }

            // The comment block must be the last child of the question layout (read back by SaveCurrentPageAnswers)
            if (questionTag != QuestionTags.Dropdown && questionTag != QuestionTags.FreeText &&
                question.Alternatives?.FirstOrDefault(alternative => alternative.IsFreetextAsComment) is { } comment)
            {
                // Dropdown questions place their comment field in AddDropdown, and FreeText
                // questions give every alternative a row, so both are left out above; only the
                // first comment alternative gets a field, with its own Id.
                var commentLinearLayout = NewLinearLayout(Orientation.Vertical);
                commentLinearLayout.AddView(NewTextView(comment.Name, AlternativeNameTextSize));
                commentLinearLayout.AddView(NewEditText(comment, comment.Id));
                questionParentLinearLayout.AddView(commentLinearLayout);
            }

            // The question layout goes into the vertical block with the name and design objects,
            // that block into the scroll view, and the scroll view onto the page.
            questionOptionalNumberQuestionParentLinearLayout.AddView(questionParentLinearLayout);
            AddDesignObject(questionOptionalNumberQuestionParentLinearLayout, question, false);

            horizontalScrollView.AddView(questionOptionalNumberQuestionParentLinearLayout);
            _mQuestionsLinearLayout.AddView(horizontalScrollView);

            #endregion
        }

        #region question types

        /// <summary>
        /// Builds one horizontal row per alternative: a RadioButton or CheckBox with the
        /// alternative Id, then an optional image, the name and an optional free text field.
        /// </summary>
        private void AddSingleMultiChoiceAlternatives(LinearLayout questionParentLinearLayout, SurveyQuestion question,
            bool isSingleChoice)
        {
            // Without a box the selection is shown by the alternative's background (alternative layout Tag = true)
            var isBoxHidden = question.QuestionMode == nameof(QuestionMode.ShowImage) ||
                              question.QuestionMode == nameof(QuestionMode.ShowImageAndText);
            // Comment alternatives are skipped here; AddQuestion adds their field after all
            // alternatives.
            foreach (var alternative in question.Alternatives.Where(alternative => !alternative.IsFreetextAsComment))
            {
                var alternativeLinearLayout = NewLinearLayout(Orientation.Horizontal);
                alternativeLinearLayout.Tag = isBoxHidden;

                // For multi choice the button Tag marks an exclusive alternative; radio buttons
                // always get false.
                var questionAlternative = NewCompoundButton(isSingleChoice, alternative.Id,
                    !isSingleChoice && alternative.IsExclusiveAlternative);
                // A hidden box uses Gone and takes no space, but the button stays in the row with
                // its Id.
                questionAlternative.Visibility = isBoxHidden ? ViewStates.Gone : ViewStates.Visible;
                questionAlternative.Click += SingleMultiChoiceQuestionAlternativeClick;
                alternativeLinearLayout.AddView(questionAlternative);

                var alternativeName = NewTextView(alternative.Name, AlternativeNameTextSize);
                alternativeName.Visibility = IsTextShown(question) ? ViewStates.Visible : ViewStates.Gone;
                alternativeName.Click += SingleMultiChoiceAlternativeNameClick;

                if (IsImageShown(question) && NewImageView(alternative.Id.ToString()) is { } alternativeImageView)
                {
                    // The image passes its click on as if the name were clicked, with the name
                    // view as sender, so both behave alike.
                    alternativeImageView.Click += (sender, e) => SingleMultiChoiceAlternativeNameClick(alternativeName, e);
                    alternativeLinearLayout.AddView(alternativeImageView);
                }

                // The name is added after the image, so an image sits to the left of its name.
                alternativeLinearLayout.AddView(alternativeName);

                if (alternative.IsFreetextAsAlternative)
                {
                    // Id -1: not a comment; enabled when its alternative is chosen
                    var freeText = NewEditText(alternative, -1);
                    freeText.Enabled = false;
                    alternativeLinearLayout.AddView(freeText);
                }

                questionParentLinearLayout.AddView(alternativeLinearLayout);
            }
        }

        private void AddDropdown(LinearLayout questionParentLinearLayout, SurveyQuestion question)
        {
            // Item n is Alternatives[n - 1]: model order, a trailing comment left out
            var dropDownItems = new List<string> {question.DefaultDropDownText ?? ""};
            // Item 0 is the default text, or "" when it is null. Alternatives A, B (free text), C,
            // Comment give "", A, B, C; only comment alternatives after the last other alternative
            // are dropped.
            dropDownItems.AddRange(question.Alternatives
                .Take(question.Alternatives.FindLastIndex(alternative => !alternative.IsFreetextAsComment) + 1)
                .Select(alternative => alternative.Name));

            var freeTextIndex = question.Alternatives.FindIndex(alternative => alternative.IsFreetextAsAlternative);

            // The Tag is the spinner position of the free text alternative: in the example above,
            // B at index 1 is item 2; with none, -1 + 1 = 0, the default item.
            var dropDown = new Spinner(this)
            {
                Id = question.Id,
                Adapter = new ArrayAdapter<string>(this, global::Android.Resource.Layout.SimpleSpinnerDropDownItem,
                    dropDownItems),
                Tag = freeTextIndex + 1
            };
            dropDown.ItemSelected += QuestionDropDownItemSelected;
            questionParentLinearLayout.AddView(dropDown);

            // One free text field only: the free text alternative (shown when chosen) or else the comment (Tag true)
            var freeTextAlternative = freeTextIndex != -1
                ? question.Alternatives[freeTextIndex]
                : question.Alternatives.FirstOrDefault(alternative => alternative.IsFreetextAsComment);
            // With neither a free text nor a comment alternative, the spinner is the whole
            // question.
            if (freeTextAlternative == null)
            {
                return;
            }

            var dropDownFreeText = NewEditText(freeTextAlternative, freeTextAlternative.Id);
            // Tag true marks the field as a comment shown with its label; false marks it as the
            // answer text of the free text alternative.
            dropDownFreeText.Tag = freeTextIndex == -1;
            if (freeTextIndex == -1)
            {
                questionParentLinearLayout.AddView(NewTextView(freeTextAlternative.Name, AlternativeNameTextSize));
            }
            else
            {
                // Invisible, not Gone, so the field keeps its space and showing it later does not
                // shift the layout.
                dropDownFreeText.Visibility = ViewStates.Invisible;
            }

            questionParentLinearLayout.AddView(dropDownFreeText);
        }

        private void AddVas(LinearLayout questionParentLinearLayout, SurveyQuestion question)
        {
            var legend = GetLegendType(question);
            var questionOptionLinearLayout = NewLinearLayout(Orientation.Horizontal);
            // The left flag goes in first and the right flag last, so the alternatives sit between
            // them.
            AddVasFlag(questionOptionLinearLayout, question, question.LeftFlag, PathsResources.VasLeftFlag);

            foreach (var alternative in question.Alternatives.Where(alternative => !alternative.IsFreetextAsComment))
            {
                // Image, name / legend mark and radio button; a click on any of them chooses the radio button (the last child)
                var alternativeLinearLayout = NewLinearLayout(Orientation.Vertical);
                if (IsImageShown(question) && NewImageView(alternative.Id.ToString()) is { } alternativeImageView)
                {
                    alternativeImageView.Click += VasQuestionAlternativeClick;
                    alternativeLinearLayout.AddView(alternativeImageView);
                }

                var alternativeName = NewLegendTextView(question, alternative, legend);
                alternativeName.Click += VasQuestionAlternativeClick;
                alternativeLinearLayout.AddView(alternativeName);

                // Each radio button sits in its own layout, not in a RadioGroup, so Android does
                // not uncheck the others by itself; every click goes to
                // VasQuestionAlternativeClick.
                var questionAlternative = NewCompoundButton(true, alternative.Id, false);
                questionAlternative.Click += VasQuestionAlternativeClick;
                alternativeLinearLayout.AddView(questionAlternative);

                questionOptionLinearLayout.AddView(alternativeLinearLayout);
            }

            AddVasFlag(questionOptionLinearLayout, question, question.RightFlag, PathsResources.VasRightFlag);
            questionParentLinearLayout.AddView(questionOptionLinearLayout);
        }

        private void AddVasFlag(LinearLayout questionOptionLinearLayout, SurveyQuestion question, string? flag,
            string flagImageKey)
        {
            // A flag image, keyed by the question Id plus the flag key, takes the place of the
            // text flag. The text is used only when images are off or the file is missing, and
            // nothing is added when both are absent.
            if (IsImageShown(question) && NewImageView(question.Id + flagImageKey) is { } flagImageView)
            {
                questionOptionLinearLayout.AddView(flagImageView);
            }
            else if (!string.IsNullOrEmpty(flag))
            {
                questionOptionLinearLayout.AddView(NewTextView(flag, AlternativeNameTextSize));
            }
        }

        private void AddFreetext(LinearLayout questionParentLinearLayout, SurveyQuestion question)
        {
            // One row per alternative: name, text field with Id = alternative Id
            var freeTextTableLayout = new TableLayout(this);
            // Every alternative gets a row, comment alternatives included, so AddQuestion adds no
            // separate comment block for this type.
            foreach (var alternative in question.Alternatives)
            {
                var tableRow = new TableRow(this);
                tableRow.AddView(NewTextView(alternative.Name + (alternative.IsRequiredFreetextAlternative ? " *" : ""),
                    AlternativeNameTextSize));
                tableRow.AddView(NewEditText(alternative, alternative.Id));
                freeTextTableLayout.AddView(tableRow);
            }

            questionParentLinearLayout.AddView(freeTextTableLayout);
        }

        private void AddSlider(LinearLayout questionParentLinearLayout, SurveyQuestion question)
        {
            /*
             * Slider Id = min value (max value if reversed), Tag = "True" / "False" (reversed), parent Id = step.
             * Horizontal: [LinearLayout (Tag has images): CheckBox, flag, [SeekBar], flag, value], ImageView
             * Vertical: CheckBox (Tag show value), LinearLayout (Tag has images): [flag, VerticalSeekBar, flag], RelativeLayout: ImageView, value
             * The CheckBox is the "answered" flag: progress handlers are subscribed after the default progress is set.
             */
            var sliderValues = question.Slider;
            if (sliderValues == null)
            {
                return;
            }

            // A step of 0 or less is raised to 1, so the division below never divides by zero.
            var step = Math.Max(1, sliderValues.StepValue);
            var hasImages = sliderValues.Images is {Count: > 0};
            var isVertical = sliderValues.Vertical;

            var slider = isVertical ? new VerticalSeekBar(this) : new SeekBar(this);
            slider.Id = sliderValues.ReverseScale ? sliderValues.MaxValue : sliderValues.MinValue;
            slider.Tag = sliderValues.ReverseScale.ToString();
            // Max counts steps, not values: min 0, max 10, step 3 gives (10 - 0) / 3 = 3, so
            // progress runs from 0 to 3 and integer division drops the remainder.
            slider.Max = (sliderValues.MaxValue - sliderValues.MinValue) / step;
            slider.Progress = CalculateSeekBarFakeProgress(slider.Id, sliderValues.DefaultValue, step,
                sliderValues.ReverseScale);
            // A vertical bar is as tall as a text field is wide; a horizontal bar is that wide.
            slider.LayoutParameters = isVertical
                ? new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, GetEditTextWidth())
                : new LinearLayout.LayoutParams(GetEditTextWidth(), ViewGroup.LayoutParams.WrapContent);
            slider.SetOnTouchListener(new SeekBarOnTouchListener());

            var sliderStepLinearLayout = NewLinearLayout(isVertical ? Orientation.Vertical : Orientation.Horizontal);
            sliderStepLinearLayout.Id = step;

            // The flags, with the end values when the scale is shown
            var startFlag = NewTextView((sliderValues.LeftFlag + " " + (sliderValues.ShowScale ? slider.Id.ToString() : "")).Trim(),
                AlternativeNameTextSize);
            // Trim removes the space left when the flag or the scale value is empty: LeftFlag
            // "Low" with the scale shown and start 0 reads "Low 0", without the scale just "Low",
            // and a null flag with the scale just "0".
            var endFlag = NewTextView((sliderValues.RightFlag + " " + (sliderValues.ShowScale
                ? CalculateSeekBarProgress(slider.Id, slider.Max, step, sliderValues.ReverseScale).ToString()
                : "")).Trim(), AlternativeNameTextSize);

            // A CheckBox with Id -1 whose Tag records whether a value field is shown.
            var sliderCheckBox = NewCompoundButton(false, -1, sliderValues.ShowValue);
            // With images, this is the picture for the default value (key: question Id + value),
            // or an empty ImageView when that file is missing, so a view exists either way;
            // without images there is none.
            var sliderImageView = hasImages
                ? NewImageView(question.Id.ToString() + sliderValues.DefaultValue) ?? new ImageView(this)
                : null;

            EditText? sliderValue = null;
            if (sliderValues.ShowValue)
            {
                // Horizontal: Id 1, or the first progress change only sets it
                sliderValue = new EditText(this)
                {
                    Id = isVertical ? -1 : 1, Tag = true, Text = sliderValues.DefaultValue.ToString(),
                    InputType = InputTypes.ClassNumber, ImeOptions = ImeAction.Done
                };
                // The input filter is built from MaxValue only; Done and focus changes go to a
                // handler chosen by orientation.
                sliderValue.SetFilters(new IInputFilter[] {new InputFilterMinMax(sliderValues.MaxValue)});
                sliderValue.EditorAction += ValueLabelEditorAction;
                if (isVertical)
                {
                    sliderValue.FocusChange += VerticalSliderValueLabelFocusChange;
                }
                else
                {
                    sliderValue.FocusChange += HorizontalSliderValueLabelFocusChange;
                }
            }

            var sliderLinearLayout = NewLinearLayout(Orientation.Horizontal);
            sliderLinearLayout.Tag = hasImages;

            if (isVertical)
            {
                // The VerticalSeekBar must be the child 1 of its parent
                sliderStepLinearLayout.AddView(startFlag);
                sliderStepLinearLayout.AddView(slider);
                sliderStepLinearLayout.AddView(endFlag);

                var sliderImageValueRelativeLayout = new RelativeLayout(this);
                if (sliderImageView != null)
                {
                    sliderImageValueRelativeLayout.AddView(sliderImageView);
                }

                if (sliderValue != null)
                {
                    // The value field is centred over the image in the RelativeLayout.
                    var sliderValueLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent,
                        ViewGroup.LayoutParams.WrapContent);
                    sliderValueLayoutParams.AddRule(LayoutRules.CenterInParent);
                    sliderValue.LayoutParameters = sliderValueLayoutParams;
                    sliderImageValueRelativeLayout.AddView(sliderValue);
                }

                sliderLinearLayout.AddView(sliderStepLinearLayout);
                sliderLinearLayout.AddView(sliderImageValueRelativeLayout);
                // The CheckBox goes above the bar for a vertical slider, but inside the row for a
                // horizontal one.
                questionParentLinearLayout.AddView(sliderCheckBox);
                questionParentLinearLayout.AddView(sliderLinearLayout);
                slider.ProgressChanged += QuestionSliderProgressVerticalChanged;
            }
            else
            {
                // For a horizontal slider the bar is the only child of the step layout, whose Id
                // is the step, and sits between the flags in one row.
                sliderStepLinearLayout.AddView(slider);
                sliderLinearLayout.AddView(sliderCheckBox);
                sliderLinearLayout.AddView(startFlag);
                sliderLinearLayout.AddView(sliderStepLinearLayout);
                sliderLinearLayout.AddView(endFlag);
                if (sliderValue != null)
                {
                    sliderLinearLayout.AddView(sliderValue);
                }

                questionParentLinearLayout.AddView(sliderLinearLayout);
                if (sliderImageView != null)
                {
                    // The image goes under the slider row.
                    questionParentLinearLayout.AddView(sliderImageView);
                }

                slider.ProgressChanged += QuestionSliderProgressChanged;
            }
        }

        private void AddMatrix(LinearLayout questionParentLinearLayout, SurveyQuestion question, bool isSingleChoice)
        {
            /*
             * Row 0: the columns (horizontal alternatives); then one row per other alternative, Id = alternative Id,
             * its cells from index 1 a RadioButton / CheckBox per column, Id = column alternative Id
             */
            var legend = GetLegendType(question);
            // Columns keep model order; every other alternative that is not a comment becomes a
            // row.
            var columns = question.Alternatives.Where(alternative => alternative.IsHorizontalAlternative).ToList();

            var matrixTableLayout = new TableLayout(this) {Tag = question.Ranked};

            var headerTableRow = new TableRow(this);
            // An empty first cell lines the column labels up over the answer cells, since column 0
            // holds the row labels.
            headerTableRow.AddView(new TextView(this));
            foreach (var column in columns)
            {
                headerTableRow.AddView(NewMatrixLabel(question, column, legend));
            }

            matrixTableLayout.AddView(headerTableRow);

            foreach (var row in question.Alternatives.Where(alternative =>
                         !alternative.IsHorizontalAlternative && !alternative.IsFreetextAsComment))
            {
                var tableRow = new TableRow(this) {Id = row.Id};
                // Row labels get no legend mark; only the column labels do.
                tableRow.AddView(NewMatrixLabel(question, row, LegendTypes.LegendTypeNotFound));
                foreach (var column in columns)
                {
                    // Each cell carries its column's alternative Id inside a row whose Id is the
                    // row alternative. The cells sit in a TableRow, not a RadioGroup, so Android
                    // does not make single choice cells exclusive by itself.
                    var matrixAlternative = NewCompoundButton(isSingleChoice, column.Id,
                        !isSingleChoice && column.IsExclusiveAlternative);
                    if (isSingleChoice)
                    {
                        matrixAlternative.Click += SingleMatrixClickEvent;
                    }
                    else
                    {
                        matrixAlternative.Click += MultiMatrixClickEvent;
                    }

                    tableRow.AddView(matrixAlternative);
                }

                matrixTableLayout.AddView(tableRow);
            }

            questionParentLinearLayout.AddView(matrixTableLayout);
        }

        private View NewMatrixLabel(SurveyQuestion question, Alternative alternative, LegendTypes legend)
        {
            var alternativeName = NewLegendTextView(question, alternative, legend);
            // NewImageView runs only when images are shown. Without an image file the plain label
            // is returned; otherwise the image goes above the name in a vertical layout.
            if (!IsImageShown(question) || NewImageView(alternative.Id.ToString()) is not { } alternativeImageView)
            {
                return alternativeName;
            }

            var matrixLabelLinearLayout = NewLinearLayout(Orientation.Vertical);
            matrixLabelLinearLayout.AddView(alternativeImageView);
            matrixLabelLinearLayout.AddView(alternativeName);
            return matrixLabelLinearLayout;
        }

        #endregion

        #region views

        private void AddDesignObject(LinearLayout questionOptionalNumberQuestionParentLinearLayout,
            SurveyQuestion question, bool isBeforeQuestion)
        {
            // Top / Left / Middle before the question layout (tagged 8), Right / Bottom after it
            var designObject = question.DesignObject;
            if (designObject == null)
            {
                return;
            }

            // Text and image are each placed by their own position, so one can come before the
            // question and the other after it.
            if (!string.IsNullOrEmpty(designObject.Text) && IsBeforeQuestion(designObject.TextPosition) == isBeforeQuestion)
            {
                questionOptionalNumberQuestionParentLinearLayout.AddView(NewTextView(designObject.Text,
                    AlternativeNameTextSize, IgnoreTag));
            }

            if (!string.IsNullOrEmpty(designObject.ImageUrl) &&
                IsBeforeQuestion(designObject.ImagePosition) == isBeforeQuestion &&
                NewImageView(question.Id + PathsResources.DesignObjectImage) is { } designObjectImageView)
            {
                // The image gets IgnoreTag just like the text, on either side of the question.
                designObjectImageView.Tag = IgnoreTag;
                questionOptionalNumberQuestionParentLinearLayout.AddView(designObjectImageView);
            }
        }

        private static bool IsNumberedQuestion(SurveyQuestion question)
        {
            // Comment and Image questions have no number
            var questionTag = QuestionTag.GetQuestionTagAsShort(question.QuestionType);
            // A Comment question, or a type mapped to a negative value, gives false; every other
            // type counts toward _mQuestionNumber.
            return questionTag >= 0 && questionTag != QuestionTag.Comment;
        }

        private static bool IsBeforeQuestion(string? position)
        {
            // Any position other than Right or Bottom counts as before, including null and unknown
            // strings.
            return position != nameof(DesignObjectPosition.Right) && position != nameof(DesignObjectPosition.Bottom);
        }

        private static bool IsImageShown(SurveyQuestion question)
        {
            // Images show in every mode except the two box modes without images, including a null
            // or unknown mode.
            return question.QuestionMode != nameof(QuestionMode.ShowBoxAndText) &&
                   question.QuestionMode != nameof(QuestionMode.ShowBox);
        }

        private static bool IsTextShown(SurveyQuestion question)
        {
            // Text is hidden only in ShowImage, ShowBoxAndImage and ShowBox.
            return question.QuestionMode != nameof(QuestionMode.ShowImage) &&
                   question.QuestionMode != nameof(QuestionMode.ShowBoxAndImage) &&
                   question.QuestionMode != nameof(QuestionMode.ShowBox);
        }

        private static LegendTypes GetLegendType(SurveyQuestion question)
        {
            // Enum.TryParse also accepts numeric strings; null or unknown names give
            // LegendTypeNotFound.
            return Enum.TryParse(question.Legend, out LegendTypes legend) ? legend : LegendTypes.LegendTypeNotFound;
        }

        private TextView NewLegendTextView(SurveyQuestion question, Alternative alternative, LegendTypes legend)
        {
            // The legend mark (letter, digit or colour) before the name
            var alternativeName = IsTextShown(question) ? alternative.Name ?? "" : "";
            // Letter and Digit put the mark before the name; Trim leaves just the mark when the
            // text is hidden or empty.
            if (legend == LegendTypes.Letter || legend == LegendTypes.Digit)
            {
                alternativeName = (GenerateLetterDigit.GetLetterDigit(legend) + " " + alternativeName).Trim();
            }

            // With a colour legend and no text, four spaces give the coloured background some
            // width to show.
            var legendTextView = NewTextView(alternativeName.Length == 0 && legend == LegendTypes.Color ? "    " : alternativeName,
                AlternativeNameTextSize);
            if (legend == LegendTypes.Color)
            {
                // Each label gets its own random colour.
                legendTextView.SetBackgroundColor(CustomColor.CustomColor.GenerateRandomColor());
            }

            return legendTextView;
        }

        private LinearLayout NewLinearLayout(Orientation orientation)
        {
            var linearLayout = new LinearLayout(this) {Orientation = orientation};
            linearLayout.SetPadding(AlternativePadding, AlternativePadding, AlternativePadding, AlternativePadding);
            return linearLayout;
        }

        private TextView NewTextView(string? text, float textSize, int? tag = null)
        {
            // The Tag stays unset unless a tag is passed in, so only views given IgnoreTag carry
            // one.
            var textView = new TextView(this) {Text = text, TextSize = textSize};
            if (tag != null)
            {
                textView.Tag = tag.Value;
            }

            textView.SetPadding(AlternativePadding, AlternativePadding, AlternativePadding, AlternativePadding);
            return textView;
        }

        private CompoundButton NewCompoundButton(bool isRadioButton, int id, bool tag)
        {
            CompoundButton compoundButton = isRadioButton ? new RadioButton(this) : new CheckBox(this);
            compoundButton.Id = id;
            compoundButton.Tag = tag;
            // Every button is scaled by the activity's _mScaleX and _mScaleY.
            compoundButton.ScaleX = _mScaleX;
            compoundButton.ScaleY = _mScaleY;
            return compoundButton;
        }

        private EditText NewEditText(Alternative alternative, int id)
        {
            var isMultiLine = alternative.FreetextFieldType == nameof(FreetextFieldType.MultiLine);
            // Number-only input takes priority over multiline; a multiline field gets the fixed
            // height EditTextMultiLineHeight, and all others wrap their content.
            var editText = new EditText(this)
            {
                Id = id,
                InputType = alternative.FreetextAlternativeAllowsOnlyNumbers ? InputTypes.ClassNumber
                    : isMultiLine ? InputTypes.ClassText | InputTypes.TextFlagMultiLine : InputTypes.ClassText,
                LayoutParameters = new LinearLayout.LayoutParams(GetEditTextWidth(),
                    isMultiLine ? EditTextMultiLineHeight : ViewGroup.LayoutParams.WrapContent)
            };
            // A max length of 0 or less means no limit.
            if (alternative.FreetextAlternativeMaxLength > 0)
            {
                editText.SetFilters(new IInputFilter[] {new InputFilterLengthFilter(alternative.FreetextAlternativeMaxLength)});
            }

            return editText;
        }

        private ImageView? NewImageView(string imageKey)
        {
            // A downloaded image of the survey (PathsResources.CurrentSurveyImagesPath + key + .png), null if there is none
            try
            {
                // BitmapFactory.DecodeFile returns null for a missing or undecodable file, and
                // that null is passed on.
                if (BitmapFactory.DecodeFile(PathsResources.CurrentSurveyImagesPath + imageKey +
                                             PathsResources.ImageExtentionType) is not { } image)
                {
                    return null;
                }

                // twice its size, the longer side at most 3379 pixels, in proportion
                var largest = Math.Max(image.Width, image.Height);
                // Example: 1000 x 500 becomes 2000 x 1000; 2000 x 1000 gives min(4000, 3379) =
                // 3379, so 3379 x 1689 after integer division.
                var longer = Math.Min(2 * largest, 3379);
                var imageView = new ImageView(this);
                imageView.SetImageBitmap(Bitmap.CreateScaledBitmap(image, image.Width * longer / largest,
                    image.Height * longer / largest, true));
                image.Recycle();
                return imageView;
            }
            catch (Exception e)
            {
                // Any failure is logged and treated like a missing image, so callers only have to
                // check for null.
                JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("Error while loading the image " + imageKey +
                                                                      " survey activity - NewImageView error = " + e.Message);
                return null;
            }
        }

        #endregion
    }
}
