/*
 * Gives derived activities two shared helpers: a toast centred on screen that is long by default,
 * and a way to hide the status and navigation bars. The bar helper uses the older system UI flags
 * or the newer insets controller, depending on the running API level.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using JalbeLia.Data.DB;
using JalbeLia.Data.Model;
using JalbeLia.Droid.Activities;
using AndroidX.AppCompat.App;

namespace JalbeLia.Android.Activities;

public class BaseActivity : AppCompatActivity
{
	#region show
	protected void ShowToast(string message, ToastLength length=ToastLength.Long)
	{
		Toast? toast = Toast.MakeText(this, message,length);
		toast?.SetGravity(GravityFlags.CenterHorizontal | GravityFlags.CenterVertical,0,0);
		toast?.Show();
	}
	#endregion
	#region hide/show
	protected void HideNavigationBar()
	{
		if (Window != null)
		{
			Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
			// Below API 30 (R), the immersive-sticky flags hide both bars. The two checks are
			// exclusive, so exactly one branch runs.
			if (Build.VERSION.SdkInt < BuildVersionCodes.R)
			{
				Window.DecorView.SystemUiFlags = SystemUiFlags.ImmersiveSticky | SystemUiFlags.Immersive | SystemUiFlags.Fullscreen | SystemUiFlags.HideNavigation | SystemUiFlags.LowProfile;
			}
			if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
			{
				var controller = Window.InsetsController;
				if (controller != null)
				{
					controller.Hide(WindowInsets.Type.SystemBars());
					controller.SetSystemBarsAppearance((int)WindowInsetsControllerAppearance.LightNavigationBars, (int)WindowInsetsControllerAppearance.LightNavigationBars);
					// Hidden bars come back for a while when the user swipes in from an edge.
					controller.SystemBarsBehavior = (int)WindowInsetsControllerBehavior.ShowTransientBarsBySwipe;
				}
			}
		}
	}
	#endregion
}
