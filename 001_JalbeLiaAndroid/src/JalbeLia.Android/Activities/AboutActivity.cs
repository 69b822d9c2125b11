/*
 * Shows the app's about screen. It is portrait only and is dropped from the back stack once the
 * user leaves it. It lists text lines in a vertical RecyclerView, using the shared
 * RecycleViewAdapter in its About mode. Both the toolbar's up arrow and the close menu item finish
 * it.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using JalbeLia.Data.Classes;
using JalbeLia.Droid.Adapters;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace JalbeLia.Droid.Activities;

[Activity(NoHistory = true, ScreenOrientation = ScreenOrientation.Portrait)]
public class AboutActivity : AppCompatActivity
{
    private RecyclerView? _mRecyclerViewAboutActivity;
    private RecyclerView.LayoutManager? _mRecyclerViewLayoutManagerAboutActivity;
    private RecycleViewAdapter? _mAboutActivityRecycleViewAdapter;

    protected override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        SetContentView(Resource.Layout.activity_about);

        var toolbar = FindViewById<Toolbar>(Resource.Id.toolbarAboutActivity)!;
        _mRecyclerViewAboutActivity = FindViewById<RecyclerView>(Resource.Id.recyclerViewAboutActivity);

        SetSupportActionBar(toolbar);
        SupportActionBar?.SetDisplayHomeAsUpEnabled(true);

        _mRecyclerViewLayoutManagerAboutActivity = new LinearLayoutManager(this);
        _mRecyclerViewAboutActivity?.SetLayoutManager(_mRecyclerViewLayoutManagerAboutActivity);

        // In About mode the adapter reads its rows from the About instance's text list, so the
        // activity passes it no data.
        _mAboutActivityRecycleViewAdapter = new RecycleViewAdapter(RecycleViewAdapter.RecycleViewAdapterType.About);
        _mRecyclerViewAboutActivity?.SetAdapter(_mAboutActivityRecycleViewAdapter);
    }

    public override bool OnOptionsItemSelected(IMenuItem item)
    {
        // The close item finishes the activity and still passes the event on to the base class, so
        // the base result is what gets returned.
        if (item.ItemId == Resource.Id.closeActivity)
            Finish();

        return base.OnOptionsItemSelected(item);
    }

    /// <summary>
    /// Returning true marks up navigation as handled after finishing, so no parent activity is
    /// started.
    /// </summary>
    public override bool OnSupportNavigateUp()
    {
        Finish();

        return true;
    }
}
