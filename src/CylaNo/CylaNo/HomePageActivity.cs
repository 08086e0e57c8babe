/*
 * The home page shows a fixed site in a WebView and also routes to other screens. OnCreate first
 * stores itself in the static Instance. If the "Not" extra is true, it opens the notification list
 * and finishes without building the page; otherwise a true "Option" extra opens the settings.
 * "Not" is checked first. In the normal case the toolbar icons open settings, open notifications,
 * reload, or load the site again. The WebView runs JavaScript and asks MyWebViewChromeHome about
 * geolocation, which defers to MainActivity.Instance.PosizioneConsentita. Back sets
 * MainActivity.Instance.Fine and closes the page.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Webkit;

namespace CylaNo
{
    [Activity(Label = "HomePageActivity", Theme="@style/AppTheme")]
    public class HomePageActivity : BaseActivity
    {
        public WebView webview;
        public int LastPg = 1;

        public static HomePageActivity Instance
        {
            get;
            private set;
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Instance is set before the extras are checked, so even an instance that only
            // forwards becomes Instance, whose LastPg FragmentSettings reads.
            Instance = this;

            if (this.Intent.GetBooleanExtra("Not", false))
            {
                apri(typeof(FragmentLIstNotification));
                return;
            }
            if (this.Intent.GetBooleanExtra("Option", false))
            {
                apri(typeof(FragmentSettings));
                return;
            }

            this.setActionBarIcon(Resource.Drawable.ic_settin, Resource.Drawable.ic_logo, Resource.Drawable.ic_not_off, Resource.Drawable.ic_aggiorna);
            this.getToolbar().FindViewById<ImageView>(Resource.Id.MenuIconMag).Click += (c, e) => apri(typeof(FragmentSettings));
            this.getToolbar().FindViewById<ImageView>(Resource.Id.NotIcon).Click += (c, e) => apri(typeof(FragmentLIstNotification));
            // The reload handler uses webview, which is assigned below; that is fine because
            // handlers only run on a click, after OnCreate.
            this.getToolbar().FindViewById<ImageView>(Resource.Id.relIconMsg).Click += (c, e) => webview.Reload();
            this.getToolbar().FindViewById<ImageView>(Resource.Id.MenuIconMag2).Click += (c, e) => webview.LoadUrl("https://www.eventguide.example/");

            webview = FindViewById<WebView>(Resource.Id.webViewHome);
            webview.Settings.JavaScriptEnabled = true;
            webview.Settings.SetGeolocationEnabled(true);
            webview.Settings.SetGeolocationDatabasePath(this.ApplicationContext.FilesDir.Path);
            webview.SetWebViewClient(new WebViewClient());
            webview.SetWebChromeClient(new MyWebViewChromeHome());
            webview.LoadUrl("https://www.eventguide.example/");
        }

        /// <summary>
        /// The target page is started and this one is finished, so the home page does not stay
        /// below it, and returning needs a new launch.
        /// </summary>
        private void apri(Type pagina)
        {
            Intent i = new Intent(this, pagina);
            StartActivity(i);
            this.Finish();
        }

        public override void OnBackPressed()
        {
            MainActivity.Instance.Fine = true;
            this.Finish();
        }

        protected override int getLayoutResource()
        {
            return Resource.Layout.HomePageLayout;
        }
    }

    class MyWebViewChromeHome : WebChromeClient
    {
        public override void OnGeolocationPermissionsShowPrompt(string origin, GeolocationPermissions.ICallback callback)
        {
            // Retain is false, so the answer is not remembered and the same origin prompts again
            // on its next request.
            callback.Invoke(origin, MainActivity.Instance.PosizioneConsentita(origin), false);
        }
    }
}
