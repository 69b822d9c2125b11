/*
 * One RecyclerView adapter serves three screens, with the mode fixed in the constructor.
 * ItemCount, OnCreateViewHolder and OnBindViewHolder each switch on that mode. Rows are read by
 * position straight from static data: SurveysInfo.SurveysInfoList, Publications.PublicationsList
 * or the About instance's AboutTextList. Counts and rows therefore reflect whatever those lists
 * hold when the RecyclerView asks, and the adapter keeps no copy. Survey and publication rows
 * report taps through RecycleViewAdapterClick with their adapter position. About rows have no
 * click handling.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using JalbeLia.Data.Classes;
using JalbeLia.Data.Model;
using JalbeLia.Droid.JalbeLiaLogFile;
using static Android.Views.View;

namespace JalbeLia.Droid.Adapters;

public class RecycleViewAdapter : RecyclerView.Adapter
{
    /// <summary>
    /// Set once in the constructor. It decides the row layout, the data source and the item count.
    /// </summary>
    private readonly RecycleViewAdapterType _mRecycleViewAdapterType;

    /// <summary>
    /// Surveys activity OR Publications activity OR About activity
    /// </summary>
    public enum RecycleViewAdapterType
    {
        /// <summary>
        /// Rows come from SurveysInfo.SurveysInfoList.
        /// </summary>
        SurveysList,

        /// <summary>
        /// Rows come from Publications.PublicationsList.
        /// </summary>
        PublicationsList,

        /// <summary>
        /// Rows are lines from the About instance's AboutTextList.
        /// </summary>
        About
    }

    /// <summary>
    /// Carries the tapped row's adapter position, which subscribers can use as an index into the
    /// same static list the adapter reads.
    /// </summary>
    public event EventHandler<int>? RecycleViewAdapterClick;

    public RecycleViewAdapter(RecycleViewAdapterType recycleViewAdapterType)
    {
        this._mRecycleViewAdapterType = recycleViewAdapterType;
    }

    public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
    {
        switch (_mRecycleViewAdapterType)
        {
            case RecycleViewAdapterType.SurveysList:
                if (holder is SurveysActivityRecycleViewHolder surveysActivityHolder)
                {
                    // Position indexes SurveysInfoList directly. It stays in range because
                    // ItemCount reports that same list's Count.
                    surveysActivityHolder.TextViewSurveyInfoName.Text = SurveysInfo.SurveysInfoList[position].Name;
                    surveysActivityHolder.TextViewSurveyInfoDateCreated.Text = JalbeLiaResources.GetStringResource("textViewSurveyInfoDateCreatedText") + SurveysInfo.SurveysInfoList[position].GetDateCreated();

                    // Status is an int compared with the enum values. Downloaded shows orange,
                    // OnlyLocal green and NotDownloaded red.
                    switch (SurveysInfo.SurveysInfoList[position].Status)
                    {
                        // N/A
                        case (int)JalbeLiaResources.SurveyInfoStatus.Downloaded:
                            surveysActivityHolder.ImageViewSurveyInfoStatus.SetImageResource(Resource.Drawable.circle_orange_24);
                            break;
                        // Opened
                        case (int)JalbeLiaResources.SurveyInfoStatus.OnlyLocal:
                            surveysActivityHolder.ImageViewSurveyInfoStatus.SetImageResource(Resource.Drawable.circle_green_24);
                            break;
                        // Closed
                        case (int)JalbeLiaResources.SurveyInfoStatus.NotDownloaded:
                            surveysActivityHolder.ImageViewSurveyInfoStatus.SetImageResource(Resource.Drawable.circle_red_24);
                            break;
                    }
                }
                break;
            case RecycleViewAdapterType.PublicationsList:
                if (holder is PublicationsActivityRecycleViewHolder publicationsActivityHolder)
                {
                    publicationsActivityHolder.TextViewPublicationName.Text = Publications.PublicationsList[position].Name;
                    publicationsActivityHolder.TextViewPublicationCreateDate.Text = JalbeLiaResources.GetStringResource("textViewPublicationCreateDatePublicationsLayoutText") + Publications.PublicationsList[position].GetDateCreated();
                    // This sets only the label. The count itself goes into AnswersNumbers below.
                    publicationsActivityHolder.TextViewPublicationNrOfAnswers.Text = JalbeLiaResources.GetStringResource("textViewPublicationNrOfAnswersText");

                    // A true Status shows the red editor icon, and false shows the green circle.
                    if (Publications.PublicationsList[position].Status)
                    {
                        publicationsActivityHolder.ImageViewPublicationStatus.SetImageResource(Resource.Drawable.editor_red_24);
                    }
                    else
                    {
                        publicationsActivityHolder.ImageViewPublicationStatus.SetImageResource(Resource.Drawable.circle_green_24);
                    }

                    publicationsActivityHolder.AnswersNumbers.Text = Publications.PublicationsList[position].NrOfAnswers.ToString();
                }
                break;
            case RecycleViewAdapterType.About:
                if (holder is AboutActivityRecycleViewHolder aboutActivityHolder)
                {
                    // The first line acts as a title: bold at size 30, with every other line
                    // normal at size 20. Both values are set on every bind because a holder that
                    // showed position 0 can be reused for another line.
                    aboutActivityHolder.TextViewAboutText.Text = About.GetAboutInstance().AboutTextList[position];
                    aboutActivityHolder.TextViewAboutText.SetTypeface(null, position == 0 ? TypefaceStyle.Bold : TypefaceStyle.Normal);
                    aboutActivityHolder.TextViewAboutText.TextSize = position == 0 ? 30 : 20;
                }
                break;
        }
    }

    public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
    {
        switch (_mRecycleViewAdapterType)
        {
            case RecycleViewAdapterType.SurveysList:
                // Inflated with attachToRoot false because the RecyclerView attaches the row
                // itself. The null-forgiving operator assumes inflation succeeded.
                var surveysActivityView = LayoutInflater.From(parent.Context)?.Inflate(Resource.Layout.recyclerview_item_surveys, parent, false);
                return new SurveysActivityRecycleViewHolder(surveysActivityView!, RecycleViewAdapterOnClick);
            case RecycleViewAdapterType.PublicationsList:
                var publicationsActivityView = LayoutInflater.From(parent.Context)?.Inflate(Resource.Layout.recyclerview_item_publications, parent, false);
                return new PublicationsActivityRecycleViewHolder(publicationsActivityView!, RecycleViewAdapterOnClick);
            case RecycleViewAdapterType.About:
                var aboutActivityView = LayoutInflater.From(parent.Context)?.Inflate(Resource.Layout.recyclerview_item_about, parent, false);
                // No click listener is passed, so about rows ignore taps.
                return new AboutActivityRecycleViewHolder(aboutActivityView!);
            default:
                // Only reachable with a value outside the three enum members. It logs, then
                // returns null.
                JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("There is no activity type => return null RecycleViewAdapter - OnCreateViewHolder - default");
                return null!;
        }
    }

    public override int ItemCount
    {
        get
        {
            switch (_mRecycleViewAdapterType)
            {
                case RecycleViewAdapterType.SurveysList:
                    // A null list counts as zero rows.
                    return SurveysInfo.SurveysInfoList?.Count ?? 0;
                case RecycleViewAdapterType.PublicationsList:
                    return Publications.PublicationsList?.Count ?? 0;
                case RecycleViewAdapterType.About:
                    return About.GetAboutInstance()?.AboutTextList?.Count ?? 0;
                default:
                    // Logs, then reports -1 for an unknown mode.
                    JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("ItemCount = -1  RecycleViewAdapter - ItemCount - default");
                    return -1;
            }
        }
    }

    /// <summary>
    /// Forwards holder taps to the public event, with this adapter as the sender.
    /// </summary>
    private void RecycleViewAdapterOnClick(int position)
    {
        RecycleViewAdapterClick?.Invoke(this, position);
    }

    // Surveys activity recycleview holder----------------------------------------
    private class SurveysActivityRecycleViewHolder : RecyclerView.ViewHolder
    {
        /// <summary>
        /// These view references are looked up once per holder and reused on every bind.
        /// </summary>
        public TextView TextViewSurveyInfoName { get; }
        public TextView TextViewSurveyInfoDateCreated { get; }
        public ImageView ImageViewSurveyInfoStatus { get; }

        public SurveysActivityRecycleViewHolder(View itemView, Action<int> listener) : base(itemView)
        {
            TextViewSurveyInfoName = itemView.FindViewById<TextView>(Resource.Id.textViewSurveyInfoName);
            TextViewSurveyInfoDateCreated = itemView.FindViewById<TextView>(Resource.Id.textViewSurveyInfoDateCreated);
            ImageViewSurveyInfoStatus = itemView.FindViewById<ImageView>(Resource.Id.imageViewSurveyInfoStatus);

            // If Resources is null, the device counts as a non-phone. Non-phone layouts get 20
            // pixels of left padding on the status icon.
            var isPhone = itemView.Resources?.GetBoolean(Resource.Boolean.isPhone) ?? false;

            if (!isPhone)
                ImageViewSurveyInfoStatus?.SetPadding(20, 0, 0, 0);

            // The position is read when the tap happens, so it stays correct after the holder is
            // rebound. If the row is no longer in the adapter, it can be RecyclerView's
            // NO_POSITION (-1).
            itemView.Click += (sender, e) => listener(this.AbsoluteAdapterPosition);
        }
    }

    // Publications activity recycleview holder-------------------------------------
    private class PublicationsActivityRecycleViewHolder : RecyclerView.ViewHolder
    {
        public TextView TextViewPublicationName { get; }
        public TextView TextViewPublicationCreateDate { get; }
        public TextView TextViewPublicationNrOfAnswers { get; }
        public ImageView ImageViewPublicationStatus { get; }
        public TextView AnswersNumbers { get; }

        public PublicationsActivityRecycleViewHolder(View itemView, Action<int> listener) : base(itemView)
        {
            TextViewPublicationName = itemView.FindViewById<TextView>(Resource.Id.textViewPublicationName);
            TextViewPublicationCreateDate = itemView.FindViewById<TextView>(Resource.Id.textViewPublicationCreateDate);
            TextViewPublicationNrOfAnswers = itemView.FindViewById<TextView>(Resource.Id.textViewPublicationNrOfAnswers);
            ImageViewPublicationStatus = itemView.FindViewById<ImageView>(Resource.Id.imageViewPublicationStatus);
            AnswersNumbers = itemView.FindViewById<TextView>(Resource.Id.answersNumbers);

            // Same rule as the survey holder: padding on the status icon unless the isPhone
            // resource is true.
            var isPhone = itemView.Resources?.GetBoolean(Resource.Boolean.isPhone) ?? false;

            if (!isPhone)
                ImageViewPublicationStatus?.SetPadding(20, 0, 0, 0);

            // The position is read at tap time, as in the survey holder.
            itemView.Click += (sender, e) => listener(this.AbsoluteAdapterPosition);
        }
    }

    //About activity recycleview holder--------------------------------------
    private class AboutActivityRecycleViewHolder : RecyclerView.ViewHolder
    {
        /// <summary>
        /// The only view an about row has. The adapter sets its text, style and size per position.
        /// </summary>
        public TextView TextViewAboutText { get; }

        public AboutActivityRecycleViewHolder(View itemView) : base(itemView)
        {
            TextViewAboutText = itemView.FindViewById<TextView>(Resource.Id.textViewAboutText);
        }
    }
}
