/*
 * Starts, binds and stops a GPS service and passes its events on to the app. LocManager.Current is
 * the single connection object. StartLocationService both starts and binds the service. When
 * Android calls OnServiceConnected, the binder yields the LocationService instance and
 * LocationServiceConnected fires, so subscribers can only attach to the service's events after
 * that. The service asks for GPS fixes every 2000 ms with no minimum distance and re-raises them
 * as events.
 */
using System;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;

namespace CylaNo
{
	public class ServiceConnectedEventArgs : EventArgs
	{
	}

	public class LocManager : Java.Lang.Object, IServiceConnection
	{
		public static LocManager Current { get; } = new LocManager ();
		public event EventHandler<ServiceConnectedEventArgs> LocationServiceConnected;
		public LocationService LocationService { get; private set; }
		/// <summary>
		/// StartLocationService sets this flag, so StopLocationService does nothing if called
		/// before a start or called twice.
		/// </summary>
		private bool avviato;

		public static void StartLocationService ()
		{
			Intent intent = new Intent (Application.Context, typeof(LocationService));
			Application.Context.StartService (intent);
			Application.Context.BindService (intent, Current, Bind.AutoCreate);
			Current.avviato = true;
		}
		public static void StopLocationService ()
		{
			if (!Current.avviato) {
				return;
			}
			Current.avviato = false;
			// A service that was both started and bound is destroyed only after it has been
			// unbound and also stopped, so both calls are needed.
			Application.Context.UnbindService (Current);
			Application.Context.StopService (new Intent (Application.Context, typeof(LocationService)));
			Current.LocationService = null;
		}
		public void OnServiceConnected (ComponentName name, IBinder service)
		{
			System.Console.WriteLine ("LocationService connected");
			LocationService = ((LocationServiceBinder)service).Service;
			LocationServiceConnected?.Invoke (this, new ServiceConnectedEventArgs ());
		}
	}

	public class LocationServiceBinder : Binder
	{
		public LocationService Service;
		public LocationServiceBinder (LocationService service)
		{
			Service = service;
		}
	}

	public class LocationService : Service, ILocationListener
	{
		/// <summary>
		/// The empty default handlers let the callbacks below raise these events without checking
		/// for null.
		/// </summary>
		public event EventHandler<LocationChangedEventArgs> LocationChanged = delegate {};
		public event EventHandler<ProviderDisabledEventArgs> ProviderDisabled = delegate {};
		public event EventHandler<ProviderEnabledEventArgs> ProviderEnabled = delegate {};
		public event EventHandler<StatusChangedEventArgs> StatusChanged;
		private LocationManager locMgr;

		public override void OnCreate ()
		{
			base.OnCreate ();
			locMgr = (LocationManager)GetSystemService (Context.LocationService);
			locMgr.RequestLocationUpdates (LocationManager.GpsProvider, 2000, 0, this);
		}
		public override IBinder OnBind (Intent intent)
		{
			return new LocationServiceBinder (this);
		}
		public override void OnDestroy ()
		{
			locMgr.RemoveUpdates (this);
			base.OnDestroy ();
		}
		public void OnLocationChanged (Location location)
		{
			LocationChanged (this, new LocationChangedEventArgs (location));
		}
		public void OnProviderDisabled (string provider)
		{
			ProviderDisabled (this, new ProviderDisabledEventArgs (provider));
		}
		public void OnProviderEnabled (string provider)
		{
			ProviderEnabled (this, new ProviderEnabledEventArgs (provider));
		}
	}
}
