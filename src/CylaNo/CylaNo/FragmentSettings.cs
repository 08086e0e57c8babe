/*
 * The settings screen, whose one option is a check box for location use. OnCreate sets up the
 * toolbar: it hides three icons and makes MenuIconMag2 act as back. It then loads the box from the
 * "LocationEnabled" preference. Toggling the box copies the value to
 * MainActivity.Instance.Location, commits the preference, and starts or stops LocManager's
 * location service. Back opens a new page and finishes this one, so MainActivity.Instance and
 * HomePageActivity.Instance must already be set.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Views;

namespace CylaNo
{
    [Activity(Label = "FragmentSettings", Theme="@style/AppTheme")]
    public class FragmentSettings : BaseActivity
    {
        public CheckBox locCheck;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            this.setActionBarIcon(Resource.Drawable.ic_settin, Resource.Drawable.ic_logo, Resource.Drawable.ic_not_off, Resource.Drawable.ic_aggiorna);
            foreach (int icona in new int[] { Resource.Id.MenuIconMag, Resource.Id.NotIcon, Resource.Id.relIconMsg })
                this.getToolbar().FindViewById<ImageView>(icona).Visibility = ViewStates.Invisible;
            this.getToolbar().FindViewById<ImageView>(Resource.Id.MenuIconMag2).Click += (c, e) => OnBackPressed();

            // the option promised by the consent dialog
            ISharedPreferences prefs = MainActivity.Instance.prefs;
            locCheck = FindViewById<CheckBox>(Resource.Id.checkBoxLocation);
            // This is set before the handler is attached, so restoring the saved value neither
            // starts nor stops the service.
            locCheck.Checked = prefs.GetBoolean("LocationEnabled", false);
            locCheck.CheckedChange += (c, e) =>
            {
                MainActivity.Instance.Location = e.IsChecked;
                ISharedPreferencesEditor editor = prefs.Edit();
                editor.PutBoolean("LocationEnabled", e.IsChecked);
                editor.Commit();
                if (e.IsChecked)
                    LocManager.StartLocationService();
                else
                    LocManager.StopLocationService();
            };
        }

        public override void OnBackPressed()
        {
            // Back goes to the notification list only when LastPg is 2; any other value returns to
            // the home page.
            Intent i = new Intent(this, HomePageActivity.Instance.LastPg == 2 ? typeof(FragmentLIstNotification) : typeof(HomePageActivity));
            StartActivity(i);
            this.Finish();
        }

        protected override int getLayoutResource()
        {
            return Resource.Layout.SettingsLayout;
        }
    }
}
