/*
 * Startup activity that either runs a first-launch onboarding screen or forwards at once to the
 * next activity, based on values kept in the "CylaNo" shared preferences. On first launch it turns
 * on the category preferences and lets the user fling through up to five pages of a ViewFlipper,
 * with a row of dot images tracking the page. A dialog then asks for location consent, and the
 * answer is saved before HomePageActivity opens. On later launches it starts the location service
 * if consent was stored, then opens NotificationActivity (passing on the url and Notification
 * extras) or HomePageActivity. The static Instance and the public prefs, Location and Fine fields
 * are shared with other code.
 */
using System;
using System.Runtime;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Gcm.Client;
using RestSharp;
using Android.Locations;



namespace CylaNo
{
	[Activity (Label = "MainActivity", MainLauncher = true)]			
	public class MainActivity : Activity, Android.Views.View.IOnTouchListener, Android.Views.GestureDetector.IOnGestureListener
	{
		int count = 1;
		/// <summary>
		/// 1-based index of the page shown by immagineSwipe; OnFling keeps it between 1 and 5 and
		/// passes it to cambiaPallino.
		/// </summary>
		int attivo = 1;
		public Android.Content.ISharedPreferences prefs; 
		public bool PrimoAccesso;
		public bool Location;
		public String PushToken = "";
		private ImageView pallino1, pallino2, pallino3, pallino4, pallino5;
		private ViewFlipper immagineSwipe;
		/// <summary>
		/// Set to the most recently created MainActivity in OnCreate; the dialog callbacks read
		/// prefs through it and OnResume checks its Fine flag.
		/// </summary>
		public static MainActivity Instance { get; private set; }
		protected Android.Views.GestureDetector gestureScanner;
		private bool notification;
		private string url;
		/// <summary>
		/// When true, OnResume finishes the activity; nothing in this class sets it.
		/// </summary>
		public bool Fine;





		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.Main);
			// These extras are passed unchanged to NotificationActivity in the returning-user
			// branch.
			notification = Intent.GetBooleanExtra ("Notification", false);
			url = Intent.GetStringExtra ("url");
			Instance = this;
					prefs = Application.Context.GetSharedPreferences ("CylaNo", FileCreationMode.Private);
			ActionBar.Hide ();
			// Defaults to false, so a fresh install or cleared data takes the onboarding branch.
			PrimoAccesso = prefs.GetBoolean ("PrimoAccesso", false);
			Location = prefs.GetBoolean ("LocationEnabled", false);
			GcmClient.CheckDevice(this);
			GcmClient.CheckManifest(this);
			GcmClient.Register(this, GcmBroadcastReceiver.SENDER_IDS);
			// Subscribed before either branch can call LocManager.StartLocationService, so the
			// handlers below are attached when the service reports its connection.
			LocManager.Current.LocationServiceConnected += (object sender, ServiceConnectedEventArgs e) => {
				System.Console.WriteLine("ServiceConnected Event Raised");
				// notifies us of location changes from the system
				LocManager.Current.LocationService.LocationChanged += HandleLocationChanged;
				//notifies us of user changes to location provider (Enabled/Disabled)
				LocManager.Current.LocationService.ProviderDisabled += HandleProviderDisabled;
				LocManager.Current.LocationService.ProviderEnabled += HandleProviderEnabled;
				// notifies us of the changing status of a provider (Out of Service/Available/Temporarily Unavailable)
				LocManager.Current.LocationService.StatusChanged += HandleStatusChanged;
			};
			System.Console.WriteLine (PrimoAccesso);
			if (!PrimoAccesso)
			{
				// Every category key is set to true and committed each time onboarding runs, until
				// a dialog button stores PrimoAccesso; existing values are not read first.
				ISharedPreferencesEditor editor = prefs.Edit ();
				editor.PutBoolean ("WWWSport", true);
				editor.PutBoolean ("WWWTornei", true);
				editor.PutBoolean ("WWWRaduni", true);
				editor.PutBoolean ("WWWMostre", true);
				editor.PutBoolean ("WWWSfilate", true);
				editor.PutBoolean ("WWWVita", true);
				editor.PutBoolean ("WWWAperitivi", true);
				editor.PutBoolean ("WWWGay", true);
				editor.PutBoolean ("WWWOtaku", true);
				editor.PutBoolean ("WWWConcerti", true);
				editor.PutBoolean ("WWWMercatini", true);
				editor.PutBoolean ("WWWFiere", true);
				editor.PutBoolean ("WWWSagre", true);
				editor.PutBoolean ("WWWInaugurazione", true);
				editor.PutBoolean ("WWWCinema", true);
				editor.PutBoolean ("WWWTeatro", true);
				editor.PutBoolean ("WWWOnlus", true);
				editor.PutBoolean ("WWWReligione", true);
				editor.PutBoolean ("WWWBambini", true);
				editor.PutBoolean ("WWWItinerari", true);
				editor.PutBoolean ("WWWCorsi", true);
				editor.PutBoolean ("WWWPromo", true);
				editor.PutBoolean ("WWWScioperi", true);
				editor.PutBoolean ("WWWPropaganda", true);
				editor.Commit ();
				// The dot bar stays hidden until button1 is pressed.
				FindViewById<RelativeLayout> (Resource.Id.barraPallini).Visibility = ViewStates.Gone;
				FindViewById<Button> (Resource.Id.button1).Click += delegate {
					FindViewById<RelativeLayout> (Resource.Id.barraPallini).Visibility = ViewStates.Visible;
					Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
					alert.SetTitle("Posizione");
					// Both buttons store PrimoAccesso and LocationEnabled in separate commits,
					// then open HomePageActivity; only the accepting button starts the location
					// service. Cancelling the dialog stores nothing, so the next launch shows
					// onboarding again.
					alert.SetMessage("Vuoi che l'app usi la tua posizione.\nQuesta opzione sara modificabile anche dal menù Impostazioni.").SetCancelable (true).SetPositiveButton ("Acconsenti", delegate {
						ISharedPreferences prefs = MainActivity.Instance.prefs;
						ISharedPreferencesEditor editor = prefs.Edit ();
						editor.PutBoolean ("PrimoAccesso", true);
						editor.Commit ();				
						LocManager.StartLocationService();
						Location = true;
						editor = prefs.Edit ();
						editor.PutBoolean ("LocationEnabled", Location);
						editor.Commit ();
						Intent intent = new Intent(this, typeof(HomePageActivity));
						StartActivity(intent);
					}).SetNegativeButton ("Non Acconsentire", delegate {
						ISharedPreferences prefs = MainActivity.Instance.prefs;
						ISharedPreferencesEditor editor = prefs.Edit ();
						editor.PutBoolean ("PrimoAccesso", true);
						editor.Commit ();
						Location = false;
						editor = prefs.Edit ();
						editor.PutBoolean ("LocationEnabled", Location);
						editor.Commit ();
						Intent intent = new Intent(this, typeof(HomePageActivity));
						StartActivity(intent);
					});
					Android.App.AlertDialog alert1 = alert.Create();
					alert1.Show ();				
				};
				immagineSwipe = FindViewById<ViewFlipper> (Resource.Id.imageSwipe);
				// Touches on the flipper reach OnTouch, which feeds gestureScanner. The listener
				// and the detector are both set only in this branch, so OnTouch never runs with a
				// null detector.
				immagineSwipe.SetOnTouchListener (this);
				// Dot views are not bound in resource-id order; pallino1 through pallino5 is the
				// order that cambiaPallino uses.
				pallino1 = FindViewById<Android.Widget.ImageView> (Resource.Id.imageView5);
				pallino2 = FindViewById<Android.Widget.ImageView> (Resource.Id.imageView2);
				pallino3 = FindViewById<Android.Widget.ImageView> (Resource.Id.imageView1);
				pallino4 = FindViewById<Android.Widget.ImageView> (Resource.Id.imageView3);
				pallino5 = FindViewById<Android.Widget.ImageView> (Resource.Id.imageView4);
				gestureScanner = new Android.Views.GestureDetector(this);
			}
			else
			{
				// On later launches, location starts only if consent was stored.
				if (Location) {
					LocManager.StartLocationService ();
				}
				if (notification == true) {
					Intent intent = new Intent (this, typeof(NotificationActivity));
					intent.PutExtra ("url", url);
					intent.PutExtra ("Notification", notification);
					StartActivity(intent);
				}
				else {
					Intent intent = new Intent (this, typeof(HomePageActivity));
					StartActivity (intent);
				}
			}
		}
		protected override void OnPause()
		{
			System.Console.WriteLine("OnPause: Location app is moving to background");
			base.OnPause();
		}
		protected override void OnResume()
		{
			System.Console.WriteLine("OnResume: Location app is moving into foreground");
			// Finishes when the Fine flag on the current Instance has been set from outside this
			// class.
			if (MainActivity.Instance != null) {
				if (MainActivity.Instance.Fine) {
					Finish ();
				}
			}
			base.OnResume();
		}
		protected override void OnDestroy() 
		{
			System.Console.WriteLine("OnDestroy: Location app is becoming inactive");
			base.OnDestroy();
			// Called after base.OnDestroy in both branches, even when the service was never
			// started by this activity.
			LocManager.StopLocationService();
		}
		public bool OnTouch(Android.Views.View v, MotionEvent e)
		{
			return gestureScanner.OnTouchEvent(e);
		}
		private static int SWIPE_MIN_DISTANCE = 120;
		private static int SWIPE_MAX_OFF_PATH = 250;
		private static int SWIPE_THRESHOLD_VELOCITY = 200;
		/// <summary>
		/// Returning true from OnDown lets the GestureDetector keep tracking the gesture, so
		/// OnFling is delivered.
		/// </summary>
		public bool OnDown (MotionEvent e)
		{
			return true;
		}
		public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
		{
			System.Console.WriteLine (e1.GetX () + "  " + e2.GetX () + "  " + Math.Abs (e1.GetX () - e2.GetX ()) + "  " + velocityX + "  " + Math.Abs (velocityX));
			try
			{
				// A left fling must end more than 120 px to the left of where it began, with a
				// horizontal speed above 200 px per second. For example, moving from x=400 to
				// x=250 at -900 px/s goes from page 2 to page 3.
				if (e1.GetX() > e2.GetX() && Math.Abs(e1.GetX() - e2.GetX()) > SWIPE_MIN_DISTANCE && Math.Abs(velocityX) > SWIPE_THRESHOLD_VELOCITY)
				{
					System.Console.WriteLine ("L");
					attivo = attivo + 1;
					// From page 5 the increment gives 6, which is undone, so the flipper does not
					// go past the last page.
					if (attivo != 6) {
						immagineSwipe.ShowNext ();
						cambiaPallino (attivo);
					}
					else {
						attivo = attivo - 1;
					}
				}
				else if (e1.GetX() < e2.GetX() && Math.Abs(e2.GetX() - e1.GetX()) > SWIPE_MIN_DISTANCE && Math.Abs(velocityX) > SWIPE_THRESHOLD_VELOCITY)
				{
					System.Console.WriteLine ("R");
					attivo = attivo - 1;
					// This mirrors the left case: from page 1 the decrement gives 0, which is
					// undone.
					if (attivo != 0) {
						immagineSwipe.ShowPrevious ();
						cambiaPallino (attivo);
					}
					else {
						attivo = attivo + 1;
					}
				}
			}
			catch (Exception)
			{
				// nothing
			}
			// The fling is reported as consumed even when no threshold was met or an exception was
			// caught and ignored.
			return true;
		}
		public void OnLongPress (MotionEvent e) {
		}


		public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, 
			float distanceY)
		{

			return true;
		}

		public void OnShowPress (MotionEvent e) {

		}

		public bool OnSingleTapUp (MotionEvent e) {
			return true;
		}
		// su android nn supporta immagini svg qundi devo cambiare direttamente 
		// l immagine del pallino visto che l xml non è supportato e scalabile
		public void cambiaPallino(int posizione) {
			// Exactly one dot is set to pallino_nero for positions 1 to 5; any other value leaves
			// all dots unchanged.
			if (posizione == 1) {
				pallino1.SetImageResource (Resource.Drawable.pallino_nero);
				pallino2.SetImageResource (Resource.Drawable.pallino_bianco);
				pallino3.SetImageResource (Resource.Drawable.pallino_bianco);
				pallino4.SetImageResource (Resource.Drawable.pallino_bianco);
				pallino5.SetImageResource (Resource.Drawable.pallino_bianco);
			}
			if (posizione == 2) {
				pallino1.SetImageResource (Resource.Drawable.pallino_bianco);
				pallino2.SetImageResource (Resource.Drawable.pallino_nero);
				pallino3.SetImageResource (Resource.Drawable.pallino_bianco);
				pallino4.SetImageResource (Resource.Drawable.pallino_bianco);
				pallino5.SetImageResource (Resource.Drawable.pallino_bianco);
			}
			if (posizione == 3) {
				pallino1.SetImageResource (Resource.Drawable.pallino_bianco);
				pallino2.SetImageResource (Resource.Drawable.pallino_bianco);
				pallino3.SetImageResource (Resource.Drawable.pallino_nero);
				pallino4.SetImageResource (Resource.Drawable.pallino_bianco);
				pallino5.SetImageResource (Resource.Drawable.pallino_bianco);
			}
			if (posizione == 4) {
				pallino1.SetImageResource (Resource.Drawable.pallino_bianco);
				pallino2.SetImageResource (Resource.Drawable.pallino_bianco);
				pallino3.SetImageResource (Resource.Drawable.pallino_bianco);
				pallino4.SetImageResource (Resource.Drawable.pallino_nero);
				pallino5.SetImageResource (Resource.Drawable.pallino_bianco);
			}
			if (posizione == 5) {
				pallino1.SetImageResource (Resource.Drawable.pallino_bianco);
				pallino2.SetImageResource (Resource.Drawable.pallino_bianco);
				pallino3.SetImageResource (Resource.Drawable.pallino_bianco);
				pallino4.SetImageResource (Resource.Drawable.pallino_bianco);
				pallino5.SetImageResource (Resource.Drawable.pallino_nero);
			}
		}
		// the web views give the position only to the guide's own site, and only with the user's consent
		public bool PosizioneConsentita(string origin)
		{
			// Trailing slashes are trimmed so the origin matches with or without them. The
			// comparison is otherwise exact and case-sensitive, and the result is false whenever
			// Location is false.
			return Location && origin.TrimEnd('/') == "https://www.eventguide.example";
		}
		public void HandleLocationChanged(object sender, LocationChangedEventArgs e)
		{

			Location location = e.Location;

		}
		/// <summary>
		/// The provider and status handlers only write to the console.
		/// </summary>
		public void HandleProviderDisabled(object sender, ProviderDisabledEventArgs e)
		{
			System.Console.WriteLine("Location provider disabled event raised");
		}
		public void HandleProviderEnabled (object sender, ProviderEnabledEventArgs e)
		{
			System.Console.WriteLine("Location provider enabled event raised");
		}
		public void HandleStatusChanged(object sender, StatusChangedEventArgs e)
		{
			System.Console.WriteLine("Location status changed, event raised");
		}
	}
}
