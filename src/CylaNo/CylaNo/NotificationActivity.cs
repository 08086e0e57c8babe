/*
 * Shows one notification's page in a WebView, loading the "url" extra that the list screen passes
 * in. The static Instance lets the two WebView client classes reach the activity's progress bar
 * and Lasturl. The chrome client drives the progress bar and answers geolocation prompts through
 * MainActivity. The web client keeps navigation inside the WebView, records each URL for the
 * reload icon and hands one custom scheme to an external activity. It also tracks redirects so
 * that the layout is reset only after a final page finishes.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Support.V7.App;
using Android.Text;
using Android.Graphics;
using Android.Util;
using RestSharp;
using System.Json;
using Android.Views;
using Android.Webkit;
using Android.Graphics.Drawables;

        
namespace CylaNo
{
    [Activity(Label = "NotificationActivity", Theme="@style/AppTheme",ConfigurationChanges=Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class NotificationActivity : BaseActivity
    {

        public WebView webview;
        public ProgressBar bar;
        /// <summary>
        /// Replaced in OnCreate by the intent's URL and then by each in-view navigation; the reload
        /// icon loads whatever it holds.
        /// </summary>
        public string Lasturl = "http://www.eventguide.example/";
        private string url;

        public ImageView menuIcon;
        public ImageView backIcon;
        public ImageView notIcon;
        public ImageView relIcon;

        public int BackStep = 0;

        /// <summary>
        /// Assigned in OnCreate; the WebView client classes read it in their callbacks, so it
        /// refers to the most recently created instance.
        /// </summary>
        public static NotificationActivity Instance
        {
            get;
            private set;
        }

        
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);


            // Null if the starting intent has no "url" extra.
            url = this.Intent.GetStringExtra("url");
            Lasturl = url;
            Console.WriteLine("NOTIFICATION");
            this.setActionBarIcon(Resource.Drawable.ic_settin, Resource.Drawable.ic_logo, Resource.Drawable.ic_not_off, Resource.Drawable.ic_aggiorna);

            menuIcon = this.getToolbar().FindViewById<Android.Widget.ImageView>(Resource.Id.MenuIconMag);
            backIcon = this.getToolbar().FindViewById<Android.Widget.ImageView>(Resource.Id.MenuIconMag2);
            notIcon = this.getToolbar().FindViewById<Android.Widget.ImageView>(Resource.Id.NotIcon);
            relIcon = this.getToolbar().FindViewById<Android.Widget.ImageView>(Resource.Id.relIconMsg);
            menuIcon.Visibility = ViewStates.Visible;

            relIcon.Click += (c, e) =>
            {
                webview.LoadUrl(Lasturl);
            };

            // Both this icon and the menu icon open the home page with a boolean extra ("Not" or
            // "Option"); HomePageActivity decides what each one does.
            notIcon.Click += (c, e) =>
            {

                Intent i = new Intent(this, typeof(HomePageActivity));
                i.PutExtra("Not", true);
                StartActivity(i);
                this.Finish();
            };

            menuIcon.Click += (c, e) =>
            {
                Intent i = new Intent(this, typeof(HomePageActivity));
                i.PutExtra("Option", true);
                StartActivity(i);
                this.Finish();
            };

            backIcon.Click += (c, e) =>
            {
                Intent i = new Intent(this, typeof(HomePageActivity));
                StartActivity(i);
                this.Finish();
            };

            // Set before the WebView clients are attached and loading starts, because their
            // callbacks read Instance.bar and Instance.Lasturl.
            Instance = this;

            bar = FindViewById<ProgressBar>(Resource.Id.progressBar1);
            webview = FindViewById<WebView>(Resource.Id.webView1);
            webview.Settings.JavaScriptEnabled = true;
            webview.Settings.SetGeolocationEnabled(true);
            // Geolocation permission data is stored under the app's private files directory.
            webview.Settings.SetGeolocationDatabasePath(this.ApplicationContext.FilesDir.Path);
            webview.SetWebViewClient(new MyWebViewClientNotifica());
            webview.SetWebChromeClient(new MyWebViewChromeNotifica());
            webview.LoadUrl(url);
            webview.Settings.CacheMode = CacheModes.NoCache;



            RelativeLayout.LayoutParams parameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
            parameters.SetMargins(0, 0, 0, 0);



            
            webview.LayoutParameters = parameters;


        }

        /// <summary>
        /// Treats the argument as a dp value and returns pixels. With a density of 2.0, 10 becomes
        /// 20, and the cast drops any fraction.
        /// </summary>
        public int PixelsToDp(int pixels)
        {
            return (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, pixels, Resources.DisplayMetrics);
        }

        protected override int getLayoutResource()
        {
            return Resource.Layout.NotificationLayout;
        }

        public override void OnBackPressed()
        {
            // Logs the fragment back stack count, but always goes to the home page and closes this
            // screen.
            Console.WriteLine("INFO" + this.SupportFragmentManager.BackStackEntryCount);
            Intent i = new Intent(this, typeof(HomePageActivity));
            StartActivity(i);
            this.Finish();
        }


        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
        }

    }

    class MyWebViewChromeNotifica : WebChromeClient
    {
        /// <summary>
        /// Progress runs from 0 to 100. Below 100 the bar shows the value; at 100 it is reset and
        /// hidden.
        /// </summary>
        public override void OnProgressChanged(WebView view, int progress)
        {
            if (progress == 100)
            {
                NotificationActivity.Instance.bar.Progress = 0;
                NotificationActivity.Instance.bar.Visibility = ViewStates.Gone;
            }
            else
            {
                NotificationActivity.Instance.bar.Progress = progress;
                NotificationActivity.Instance.bar.Visibility = ViewStates.Visible;
            }
        }

        public override void OnGeolocationPermissionsShowPrompt(string origin, GeolocationPermissions.ICallback callback)
        {
            Console.WriteLine("SHOW");
            // MainActivity decides whether the origin may use location. Passing false for retain
            // means the choice is not remembered, so each later request asks again.
            callback.Invoke(origin, MainActivity.Instance.PosizioneConsentita(origin), false);
        }
    }

    class MyWebViewClientNotifica : WebViewClient
    {
        /// <summary>
        /// loadingFinished is false while a page is loading. redirect marks that a new URL was
        /// requested before the current load finished.
        /// </summary>
        bool loadingFinished = true;
        bool redirect = false;
        /// <summary>
        /// Returns true in every case, so the WebView never navigates on its own. Other URLs are
        /// loaded explicitly here, which keeps Lasturl in step with what is shown.
        /// </summary>
        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            if (!loadingFinished)
            {
                redirect = true;
            }
            if (url.StartsWith("whatsapp://"))
            {
                try
                {
                    var uri = new Uri(url);
                    var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
                    // NewTask is needed because the intent is started from the application context
                    // rather than an activity. Any failure, such as no app handling the scheme, is
                    // silently ignored.
                    intent.AddFlags(ActivityFlags.NewTask);
                    Console.WriteLine("AA");
                    Android.App.Application.Context.StartActivity(intent);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                loadingFinished = false;
                view.LoadUrl(url);
                NotificationActivity.Instance.Lasturl = url;
                Console.WriteLine("Loading web view...");
            }
            return true;
        }

        public override void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);
            loadingFinished = false;
            Console.WriteLine("Start Loading!!!");
        }

        /// <summary>
        /// For a page A that redirects to B, redirect is true when A finishes, so this call clears
        /// redirect and skips the layout. B's finish then sets loadingFinished and resets the
        /// WebView to full size with zero margins.
        /// </summary>
        public override void OnPageFinished(WebView view, string url)
        {
            if (!redirect)
            {
                Console.WriteLine("1");
                loadingFinished = true;
            }

            if (loadingFinished && !redirect)
            {
                Console.WriteLine("Finished Loading!!!");
                RelativeLayout.LayoutParams parameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
                parameters.SetMargins(0, 0, 0, 0);

                view.LayoutParameters = parameters;

            }
            else
            {
                Console.WriteLine("2");
                redirect = false;
            }

        }
    }
}
