/*
 * Shows the signed-in user's survey list in a pull-to-refresh RecyclerView and lets the user open
 * a survey, search, reverse the order, log out or exit. Each resume and each swipe drops the
 * cached publications, checks whether the API is reachable, and then either downloads the survey
 * list or rebuilds it from what SurveysInfo already holds. Whenever the list is rebuilt, a fresh
 * adapter is attached, and its click handler stores the chosen position in
 * IndexResources.SurveyIndex before opening PublicationsActivity. The search view created with the
 * options menu filters SurveysInfo's list and asks the adapter to redraw.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using JalbeLia.Android.Activities;
using JalbeLia.Data.API;
using JalbeLia.Data.Classes;
using JalbeLia.Data.DB.DBModel;
using JalbeLia.Data.Model;
using JalbeLia.Droid.Adapters;
using JalbeLia.Droid.JalbeLiaLogFile;
using Google.Android.Material.Snackbar;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using SearchView = Android.Widget.SearchView;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace JalbeLia.Droid.Activities
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class SurveysActivity : BaseActivity
    {
        private SwipeRefreshLayout _mSwipeRefreshLayoutSurveysActivity;
        private RecyclerView _mRecyclerViewSurveysActivity;
        private RecyclerView.LayoutManager _mRecyclerViewLayoutManagerSurveysActivity;
        private RecycleViewAdapter _mSurveysActivityRecycleViewAdapter;
        /// <summary>
        /// Stays null until OnCreateOptionsMenu runs, so the refresh code checks it before use.
        /// </summary>
        private SearchView _mSearchView;

        /// <summary>
        /// Only sets up views and handlers; the first data load happens in OnResume, which follows
        /// OnCreate.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.surveys_activity);
            var toolbar = FindViewById<Toolbar>(Resource.Id.surveys_activity_toolbar);
            _mSwipeRefreshLayoutSurveysActivity = FindViewById<SwipeRefreshLayout>(Resource.Id.surveys_activity_swipe_to_refresh_layout);
            _mRecyclerViewSurveysActivity = FindViewById<RecyclerView>(Resource.Id.surveys_activity_recycleview);
            _mSwipeRefreshLayoutSurveysActivity.SetColorSchemeColors(ContextCompat.GetColor(this, Resource.Color.jalbeLiaActivityIndicatorStyle));
            // The localized welcome text is directly followed by the first name, with no separator
            // added here.
            toolbar.Title = JalbeLiaResources.GetStringResource("welcomeLabelToolbar") + User.GetUserInstance().FirstName;
            // When the configuration hides the action-bar title, the smaller inverse subtitle
            // appearance is used instead.
            if (!Resources.GetBoolean(Resource.Boolean.config_showTitleInActionBar))
                toolbar.SetTitleTextAppearance(this, Resource.Style.JalbeLia_ToolbarSubtitleTextAppearance_Inverse);
            SetSupportActionBar(toolbar);
            _mRecyclerViewSurveysActivity.HasFixedSize = true;
            _mRecyclerViewLayoutManagerSurveysActivity = new LinearLayoutManager(this);
            _mRecyclerViewSurveysActivity.SetLayoutManager(_mRecyclerViewLayoutManagerSurveysActivity);
            _mSwipeRefreshLayoutSurveysActivity.SetSize(SwipeRefreshLayout.Default);
            _mSwipeRefreshLayoutSurveysActivity.Refresh += SwipeRefreshLayoutSurveysActivityRefresh;
        }

        private async void SwipeRefreshLayoutSurveysActivityRefresh(object sender, EventArgs e)
        {
            // ConnectAndGetSurveysInfoList always returns false, so assigning its result hides the
            // spinner once loading ends, whatever the outcome.
            _mSwipeRefreshLayoutSurveysActivity.Refreshing = await ConnectAndGetSurveysInfoList();
        }

        private async Task<bool> ConnectAndGetSurveysInfoList()
        {
            // Cached publications are cleared on every refresh, before reachability is known.
            Publications.PublicationsList = null;
            var isApiReachableResultSurveysActivity = await ApiFunctions.IsApiReachable();
            switch (isApiReachableResultSurveysActivity)
            {
                case ApiFunctions.ApiResultsType.Ok:
                    // Both checks pass only after a first load and menu creation. Setting an empty
                    // query resets any active filter through the QueryTextChange handler, then the
                    // search box collapses.
                    if (_mSearchView != null && _mSurveysActivityRecycleViewAdapter != null)
                    {
                        _mSearchView.SetQuery("", true);
                        _mSearchView.OnActionViewCollapsed();
                    }
                    var getSurveysInfoListResult = await ApiFunctions.GetSurveysInfoList();

                    // Any value other than "Ok" is treated as a message and shown to the user as
                    // is.
                    if (getSurveysInfoListResult == "Ok")
                    {
                        SurveysInfo.CompareWithDbAndUpdateSurveysInfoList();
                        // A new adapter is built on each successful load, and the click handler is
                        // wired to that instance.
                        _mSurveysActivityRecycleViewAdapter = new RecycleViewAdapter(RecycleViewAdapter.RecycleViewAdapterType.SurveysList);
                        _mSurveysActivityRecycleViewAdapter.RecycleViewAdapterClick += RecycleViewSurveysActivityClick;
                        _mRecyclerViewSurveysActivity.SetAdapter(_mSurveysActivityRecycleViewAdapter);
                    }
                    else
                    {
                        // The previous adapter, if any, stays attached, so the user still sees the
                        // last loaded list.
                        ShowSnackbar(getSurveysInfoListResult);
                        JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("Error get surveys list surveys activity - ConnectAndGetSurveysInfoList - default = " + getSurveysInfoListResult);
                    }
                    break;
                case ApiFunctions.ApiResultsType.CanNotReachApi:
                    ShowSnackbar(JalbeLiaResources.GetStringResource("canNotReachApi"));
                    JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("Can not reach API surveys activity - ConnectAndGetSurveysInfoList");
                    break;
                case ApiFunctions.ApiResultsType.NoInternetConnection:
                    ShowSnackbar(JalbeLiaResources.GetStringResource("noInternetConnection"));
                    JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("There is no Internet connection surveys activity - ConnectAndGetSurveysInfoList");
                    break;
            }
            // Offline path. On a first run the list starts empty and is filled by the comparison
            // call; otherwise the held list is reset and sorted again.
            if (isApiReachableResultSurveysActivity != ApiFunctions.ApiResultsType.Ok)
            {
                if (SurveysInfo.SurveysInfoList == null)
                {
                    SurveysInfo.SurveysInfoList = new List<DbSurveyInfo>();
                    SurveysInfo.CompareWithDbAndUpdateSurveysInfoList();
                }
                else
                {
                    SurveysInfo.ResetSurveysInfoList();
                    SurveysInfo.SortSurveysList();
                }
                _mSurveysActivityRecycleViewAdapter = new RecycleViewAdapter(RecycleViewAdapter.RecycleViewAdapterType.SurveysList);
                _mSurveysActivityRecycleViewAdapter.RecycleViewAdapterClick += RecycleViewSurveysActivityClick;
                _mRecyclerViewSurveysActivity.SetAdapter(_mSurveysActivityRecycleViewAdapter);
            }
            // Always false, so callers use the result only to stop the refresh spinner.
            return false;
        }

        private void RecycleViewSurveysActivityClick(object sender, int position)
        {
            // Clicks are ignored while a refresh is running, because the adapter may be about to
            // be replaced.
            if (_mSwipeRefreshLayoutSurveysActivity?.Refreshing == true)
                return;
            IndexResources.SurveyIndex = position;
            StartActivity(typeof(PublicationsActivity));
            // Finishing removes this screen from the back stack, so leaving the publications
            // screen does not return here.
            Finish();
        }

        protected override async void OnResume()
        {
            base.OnResume();
            // The spinner is shown first and cleared by the false that the load returns.
            _mSwipeRefreshLayoutSurveysActivity.Refreshing = true;
            _mSwipeRefreshLayoutSurveysActivity.Refreshing = await ConnectAndGetSurveysInfoList();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            if (menu != null)
            {
                MenuInflater.Inflate(Resource.Menu.appmenu, menu);
                // Items are retitled by position, so the appmenu layout must keep about first and
                // logout second.
                var aboutItemAppMenu = menu.GetItem(0);
                aboutItemAppMenu?.SetTitle(JalbeLiaResources.GetStringResource("aboutItemAppMenuTitle"));
                var logoutItemAppMenu = menu.GetItem(1);
                logoutItemAppMenu?.SetTitle(JalbeLiaResources.GetStringResource("logoutItemAppMenuTitle"));
                var searchItemAppMenu = menu.FindItem(Resource.Id.search_view);
                // If the search item is missing, _mSearchView stays null and searching is simply
                // unavailable.
                _mSearchView = searchItemAppMenu?.ActionView.JavaCast<SearchView>();
                if (_mSearchView != null) _mSearchView.QueryTextChange += SearchViewOnQueryTextChange;
            }

            return base.OnCreateOptionsMenu(menu);
        }

        private async void SearchViewOnQueryTextChange(object sender, SearchView.QueryTextChangeEventArgs queryTextChangeEventArgs)
        {
            if (!(sender is SearchView searchView)) return;
            // The filter is awaited first so the redraw sees the filtered list. The redraw is then
            // posted to the UI thread, and the adapter may still be null before the first load.
            await SurveysInfo.FilterSurveysInfoList(searchView.Query);

            await Task.Factory.StartNew(() =>
            {
                RunOnUiThread(() =>
                {
                    _mSurveysActivityRecycleViewAdapter?.NotifyDataSetChanged();
                });
            });
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Every branch falls through to the base handler's result.
            switch (item.ItemId)
            {
                case Resource.Id.aboutItemAppMenu:
                    StartActivity(typeof(AboutActivity));
                    break;
                case Resource.Id.logoutItemAppMenu:
                    // Logout opens LoginActivity, shows a confirmation toast and closes this
                    // screen.
                    StartActivity(typeof(LoginActivity));
                    ShowToast(JalbeLiaResources.GetStringResource("successfulLogout"), ToastLength.Long);
                    Finish();
                    break;
                case Resource.Id.sortItemAppMenu:
                    // Each tap reverses the current order, so two taps restore it.
                    SurveysInfo.ReverseSurveysList();
                    _mSurveysActivityRecycleViewAdapter?.NotifyDataSetChanged();
                    break;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// The base back behaviour is not called; only the dialog's positive button leaves the app.
        /// </summary>
        public override void OnBackPressed()
        {
            var alert = new AlertDialog.Builder(this);
            alert.SetTitle(JalbeLiaResources.GetStringResource("exitAlertDialogTitle"));
            alert.SetMessage(JalbeLiaResources.GetStringResource("exitAlertDialogMessage"));
            alert.SetPositiveButton(JalbeLiaResources.GetStringResource("exitAlertDialogYES"), (senderAlert, args) =>
            {
                Finish();
                // Exit(0) ends the whole process after finishing this activity, not just this
                // screen.
                System.Environment.Exit(0);
            });

            alert.SetNegativeButton(JalbeLiaResources.GetStringResource("exitAlertDialogNO"), (senderAlert, args) =>
            {
                // The negative button just dismisses the dialog and leaves the screen unchanged.
                return;
            });
            alert.Show();
        }

        private void ShowSnackbar(string message)
        {
            // The snackbar is anchored to the main layout, and the method does nothing if that
            // layout is absent.
            var snackbarLayout = FindViewById<LinearLayout>(Resource.Id.surveys_activity_linearLayout_main);
            if (snackbarLayout == null) return;
            var snackbar = Snackbar.Make(snackbarLayout, message, Snackbar.LengthLong);
            snackbar.View.SetBackgroundColor(new Color(ContextCompat.GetColor(this, Resource.Color.jalbeLiaActivityIndicatorStyle)));
            snackbar.SetActionTextColor(ContextCompat.GetColor(this, Resource.Color.jalbeLiaAppForceAccentColor));
            if (Resources != null)
            {
                var snackbarHeightInDp = 50;
                // ApplyDimension multiplies dp by the display density; for example, 50 dp on a
                // density-3.0 screen gives 150 px.
                var snackbarHeightInPx = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, snackbarHeightInDp, Resources.DisplayMetrics);
                // The cast assumes the Material snackbar view is a SnackbarLayout, so both it and
                // its text view get the same minimum height.
                var snackbarOutFrame = ((Snackbar.SnackbarLayout)snackbar.View);
                snackbarOutFrame.SetMinimumHeight(snackbarHeightInPx);
                var snackbarTextView = snackbarOutFrame.FindViewById<TextView>(Resource.Id.snackbar_text);
                snackbarTextView?.SetMinimumHeight(snackbarHeightInPx);
                // Centers the text vertically within the enforced minimum height.
                if (snackbarTextView != null) snackbarTextView.Gravity = GravityFlags.CenterVertical;
            }
            snackbar.Show();
        }
    }
}
