// Stand-in for the Android platform (Mono.Android) and AppCompat: only what CylaNo calls, run by Android.Device.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Java.Lang { public class Object { public static implicit operator Object(int value) => new Object(); } }
namespace Java.IO { public class File(string path) { public string Path = path; } }
namespace Android.Text { public class TextUtils { } }
namespace Android.Runtime
{
	public class ResourceDesignerAttribute(string fullName) : Attribute { public string FullName = fullName; }
}
namespace Android.OS
{
	public class Bundle { }
	/// <summary>
	/// This returns the simulated device's Serial field instead of a hardware serial.
	/// </summary>
	public static class Build { public static string Serial => Device.Current.Serial; }
	public interface IBinder { }
	public class Binder : IBinder { }
}
namespace Android.Net { public class Uri { string testo; public static Uri Parse(string uriString) => new Uri { testo = uriString }; public override string ToString() => testo; } }
namespace Android.Content.PM
{
	[Flags] public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }
}
namespace Android.Content.Res
{
	public class Configuration { }
	public class AssetManager { }
	public class Resources { public Util.DisplayMetrics DisplayMetrics => new(); }
}
namespace Android.Content
{
	public enum FileCreationMode { Private }
	[Flags] public enum ActivityFlags { NewTask = 0x10000000 }
	public enum Bind { AutoCreate = 1 }
	public class DialogClickEventArgs : EventArgs { }
	public class ComponentName { }
	public interface IServiceConnection { void OnServiceConnected(ComponentName name, OS.IBinder service); }
	public interface ISharedPreferences { bool GetBoolean(string key, bool defValue); ISharedPreferencesEditor Edit(); }
	public interface ISharedPreferencesEditor { ISharedPreferencesEditor PutBoolean(string key, bool value); bool Commit(); }

	// In the device's data folder, a "key=value" a line.
	class Preferenze(string file) : ISharedPreferences, ISharedPreferencesEditor
	{
		readonly Dictionary<string, bool> valori = System.IO.File.Exists(file) ? System.IO.File.ReadAllLines(file).Select(l => l.Split('=')).ToDictionary(p => p[0], p => bool.Parse(p[1])) : new();
		public bool GetBoolean(string key, bool defValue) => valori.GetValueOrDefault(key, defValue);
		/// <summary>
		/// Edit returns the same object, so GetBoolean sees a PutBoolean at once, before Commit;
		/// Android applies an editor's changes only on commit or apply.
		/// </summary>
		public ISharedPreferencesEditor Edit() => this;
		public ISharedPreferencesEditor PutBoolean(string key, bool value) { valori[key] = value; return this; }
		public bool Commit() { System.IO.File.WriteAllLines(file, valori.Select(p => p.Key + "=" + p.Value)); return true; }
	}

	public class Intent
	{
		public const string ActionView = "android.intent.action.VIEW";
		internal Type Classe;
		internal string Altro;
		readonly Dictionary<string, object> extra = new();
		public Intent(Context packageContext, Type type) { Classe = type; }
		public Intent(string action, Android.Net.Uri uri) { Altro = action + " " + uri; }
		public Intent PutExtra(string name, string value) { extra[name] = value; return this; }
		public Intent PutExtra(string name, bool value) { extra[name] = value; return this; }
		public string GetStringExtra(string name) => extra.GetValueOrDefault(name) as string;
		public bool GetBooleanExtra(string name, bool defaultValue) => extra.GetValueOrDefault(name) is bool b ? b : defaultValue;
		/// <summary>
		/// Flags are ignored here, unlike Android, so NewTask or any other flag changes nothing
		/// about how activities are stacked.
		/// </summary>
		public Intent AddFlags(ActivityFlags flags) => this;
	}

	public class Context
	{
		public const string LocationService = "location", NotificationService = "notification";
		public Context ApplicationContext => App.Application.Context;
		public Res.AssetManager Assets => new();
		public Res.Resources Resources => new();
		public Java.IO.File FilesDir => new(Directory.CreateDirectory(Path.Combine(Device.Current.Dati, "files")).FullName);
		public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => Device.Current.Preferenze(name);
		public void StartActivity(Intent intent) => Device.Current.Avvia(intent);
		public ComponentName StartService(Intent service) { Device.Current.Servizio(service.Classe); return new(); }
		public bool StopService(Intent service) => Device.Current.FermaServizio(service.Classe);
		public bool BindService(Intent service, IServiceConnection conn, Bind flags)
		{
			OS.IBinder binder = Device.Current.Servizio(service.Classe).OnBind(service);
			Device.Current.Connessioni.Add(conn);
			Device.Current.Post(() => conn.OnServiceConnected(new(), binder));
			return true;
		}
		public void UnbindService(IServiceConnection conn) { if (!Device.Current.Connessioni.Remove(conn)) throw new ArgumentException("Service not registered"); }
		/// <summary>
		/// Any name other than location gives a new NotificationManager, whereas Android returns
		/// the service for that name or null.
		/// </summary>
		public object GetSystemService(string name) => name == LocationService ? Device.Current.Posizione : new App.NotificationManager();
	}
}
namespace Android.App
{
	public class ActivityAttribute : Attribute { public string Label { get; set; } public string Theme { get; set; } public Content.PM.ConfigChanges ConfigurationChanges { get; set; } public bool MainLauncher { get; set; } }
	public class Application : Content.Context { public static Content.Context Context => Device.Current.App; }
	public class ActionBar { public void Hide() { } }

	public class Activity : Content.Context
	{
		internal Views.View Contenuto;
		public Content.Intent Intent { get; set; }
		public ActionBar ActionBar { get; } = new();
		public Views.LayoutInflater LayoutInflater => new();
		protected internal virtual void OnCreate(OS.Bundle savedInstanceState) { }
		protected internal virtual void OnResume() { }
		protected internal virtual void OnPause() { }
		protected internal virtual void OnDestroy() { }
		public virtual void OnBackPressed() => Finish();
		public virtual void OnConfigurationChanged(Content.Res.Configuration newConfig) { }
		public void SetContentView(int layoutResID) => Contenuto = LayoutInflater.Inflate(layoutResID, null);
		public T FindViewById<T>(int id) where T : Views.View => Contenuto.FindViewById<T>(id);
		public void Finish() => Device.Current.Post(() => Device.Current.Chiudi(this));
		public void RunOnUiThread(Action action) => Device.Current.Post(action);
	}

	public abstract class Service : Content.Context { public virtual void OnCreate() { } public abstract OS.IBinder OnBind(Content.Intent intent); public virtual void OnDestroy() { } }

	public class AlertDialog
	{
		internal string Titolo, Messaggio, Si, No;
		internal EventHandler<Content.DialogClickEventArgs> SuSi, SuNo;
		public void Show() => Device.Current.Dialogo = this;
		public class Builder(Content.Context context)
		{
			readonly AlertDialog d = new();
			public Builder SetTitle(string title) { d.Titolo = title; return this; }
			public Builder SetMessage(string message) { d.Messaggio = message; return this; }
			/// <summary>
			/// Ignored: a dialog in this stub closes only on yes or no, never on back, whatever is
			/// set.
			/// </summary>
			public Builder SetCancelable(bool cancelable) => this;
			public Builder SetPositiveButton(string text, EventHandler<Content.DialogClickEventArgs> handler) { d.Si = text; d.SuSi = handler; return this; }
			public Builder SetNegativeButton(string text, EventHandler<Content.DialogClickEventArgs> handler) { d.No = text; d.SuNo = handler; return this; }
			public AlertDialog Create() => d;
		}
	}

	public enum PendingIntentFlags { UpdateCurrent = 134217728 }
	public class PendingIntent { internal Content.Intent Intent; public static PendingIntent GetActivity(Content.Context context, int requestCode, Content.Intent intent, PendingIntentFlags flags) => new() { Intent = intent }; }
	/// <summary>
	/// The id is ignored, so two notifications with one id appear twice, whereas Android replaces
	/// the first.
	/// </summary>
	public class NotificationManager { public void Notify(int id, Notification notification) => Device.Current.Barra.Add(notification); }

	public class Notification
	{
		internal string Titolo, Testo;
		internal PendingIntent Intent;
		internal bool AutoCancel;
		public class Builder(Content.Context context)
		{
			readonly Notification n = new();
			public Builder SetContentTitle(string title) { n.Titolo = title; return this; }
			public Builder SetContentText(string text) { n.Testo = text; return this; }
			public Builder SetSmallIcon(int icon) => this;
			public Builder SetContentIntent(PendingIntent intent) { n.Intent = intent; return this; }
			public Builder SetAutoCancel(bool autoCancel) { n.AutoCancel = autoCancel; return this; }
			public Notification Build() => n;
		}
	}
}
namespace Android.Views
{
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

	public class View : Java.Lang.Object
	{
		internal List<View> Figli = new();
		internal IOnTouchListener Tocco;
		public int Id { get; set; }
		public ViewStates Visibility { get; set; }
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		public event EventHandler Click;
		public T FindViewById<T>(int id) where T : View => (T)Cerca(v => v.Id == id, false);
		public void SetOnTouchListener(IOnTouchListener l) => Tocco = l;
		internal virtual void Clic() => Click?.Invoke(this, EventArgs.Empty);
		internal virtual string Stato => "";
		internal View Cerca(Func<View, bool> cond, bool soloVisibili) => soloVisibili && Visibility != ViewStates.Visible ? null
			: cond(this) ? this : Figli.Select(f => f.Cerca(cond, soloVisibili)).FirstOrDefault(v => v != null);
		internal virtual void Scrivi(StringBuilder sb, string rientro)
		{
			if (Visibility != ViewStates.Visible) return;
			string nome = Device.Current.Nome("Id", Id);
			if (nome != null) { sb.AppendLine($"{rientro}{nome}: {GetType().Name} {Stato}"); rientro += "  "; }
			foreach (View f in Figli) f.Scrivi(sb, rientro);
		}
		public interface IOnTouchListener { bool OnTouch(View v, MotionEvent e); }
	}

	public class ViewGroup : View { public class LayoutParams(int width, int height) { public const int MatchParent = -1; } }

	public class LayoutInflater
	{
		static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
		static readonly Dictionary<string, Type> tipi = typeof(View).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(View))).ToDictionary(t => t.Name);

		/// <summary>
		/// Root and attachToRoot are ignored, and the inflated tree is never added to root, unlike
		/// Android.
		/// </summary>
		public View Inflate(int resource, ViewGroup root, bool attachToRoot = true) =>
			Leggi(XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "layout", Device.Current.Nome("Layout", resource) + ".xml")).Root);

		View Leggi(XElement e)
		{
			// Only id, text and src are read, so visibility and every other attribute are dropped,
			// as are the attributes of an include.
			if (e.Name == "include") return Inflate(Device.Current.Risorsa((string)e.Attribute("layout")), null);
			View v = (View)Activator.CreateInstance(tipi[e.Name.LocalName.Split('.').Last()]);
			if (e.Attribute(android + "id") is XAttribute id) v.Id = Device.Current.Risorsa(id.Value);
			if (e.Attribute(android + "text") is XAttribute text) ((Widget.TextView)v).Text = text.Value;
			if (e.Attribute(android + "src") is XAttribute src) ((Widget.ImageView)v).SetImageResource(Device.Current.Risorsa(src.Value));
			v.Figli.AddRange(e.Elements().Select(Leggi));
			return v;
		}
	}

	public class MotionEvent { internal bool Giu; internal float X; internal long Tempo; public float GetX() => X; }

	public class GestureDetector(GestureDetector.IOnGestureListener listener)
	{
		MotionEvent giu;
		public bool OnTouchEvent(MotionEvent e)
		{
			if (e.Giu) { giu = e; return listener.OnDown(e); }
			// Any event that is not a down counts as a fling, velocityY is always 0, and velocityX
			// comes from just two events; Android flings only on an up after tracking the whole
			// motion.
			return listener.OnFling(giu, e, (e.X - giu.X) * 1000 / (e.Tempo - giu.Tempo), 0);
		}
		public interface IOnGestureListener { bool OnDown(MotionEvent e); bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY); }
	}
}
namespace Android.Widget
{
	using Android.Views;

	public class TextView : View { public string Text { get; set; } public Graphics.Typeface Typeface { get; set; } internal override string Stato => $"\"{Text}\""; }
	public class Button : TextView { }
	public class CheckBox : Button
	{
		bool spuntato;
		public event EventHandler<CompoundButton.CheckedChangeEventArgs> CheckedChange;
		public bool Checked { get => spuntato; set { if (spuntato == value) return; spuntato = value; CheckedChange?.Invoke(this, new() { IsChecked = value }); } }
		internal override void Clic() { Checked = !Checked; base.Clic(); }
		internal override string Stato => (Checked ? "[x] " : "[ ] ") + base.Stato;
	}
	public class CompoundButton { public class CheckedChangeEventArgs : EventArgs { public bool IsChecked { get; init; } } }

	public class ImageView : View
	{
		int immagine;
		Graphics.Bitmap bitmap;
		public void SetImageResource(int resId) { immagine = resId; bitmap = null; }
		public void SetImageBitmap(Graphics.Bitmap bm) => bitmap = bm;
		internal override string Stato => bitmap?.ToString() ?? Device.Current.Nome("Drawable", immagine);
	}

	public class ProgressBar : View { public int Progress { get; set; } public Graphics.Drawables.Drawable IndeterminateDrawable { get; } = new(); }
	public class RelativeLayout : ViewGroup { public new class LayoutParams(int width, int height) : ViewGroup.LayoutParams(width, height) { public void SetMargins(int left, int top, int right, int bottom) { } } }

	public class ViewFlipper : ViewGroup
	{
		int pagina;
		/// <summary>
		/// Only the index changes and every child stays visible, so the screen text lists all
		/// pages, whereas Android shows only the current one.
		/// </summary>
		public void ShowNext() => pagina = (pagina + 1) % Figli.Count;
		public void ShowPrevious() => pagina = (pagina + Figli.Count - 1) % Figli.Count;
		internal override string Stato => $"{pagina + 1}/{Figli.Count}";
	}

	public class AdapterView : ViewGroup { public class ItemClickEventArgs : EventArgs { public int Position { get; init; } } }

	public class ListView : AdapterView
	{
		BaseAdapter adapter;
		public event EventHandler<ItemClickEventArgs> ItemClick;
		public Graphics.Drawables.Drawable Divider { get; } = new();
		/// <summary>
		/// A null adapter throws NullReferenceException here, whereas Android accepts null.
		/// </summary>
		public BaseAdapter Adapter { get => adapter; set { adapter = value; adapter.Cambiato += Righe; Righe(); } }
		public void SetItemChecked(int position, bool value) { }
		public void SetFooterDividersEnabled(bool footerDividersEnabled) { }
		public void SetHeaderDividersEnabled(bool headerDividersEnabled) { }
		void Righe() => Figli = Enumerable.Range(0, adapter.Count).Select(i => adapter.GetView(i, null, this)).ToList();
		internal void Item(int position) => ItemClick?.Invoke(this, new() { Position = position });
		internal override string Stato => Figli.Count + " rows";
	}

	public abstract class BaseAdapter : Java.Lang.Object
	{
		internal event Action Cambiato;
		public abstract int Count { get; }
		public abstract Java.Lang.Object GetItem(int position);
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);
		public void NotifyDataSetChanged() => Cambiato?.Invoke();
	}
}
namespace Android.Graphics
{
	/// <summary>
	/// The channels are dropped, so every color is the same default value.
	/// </summary>
	public struct Color { public static Color Rgb(int red, int green, int blue) => new(); }
	public class PorterDuff { public enum Mode { Multiply } }
	public class Typeface
	{
		public static Typeface CreateFromAsset(Content.Res.AssetManager mgr, string path) =>
			File.Exists(Path.Combine(AppContext.BaseDirectory, "Assets", path)) ? new() : throw new FileNotFoundException("native typeface cannot be made", path);
	}
	public class Bitmap { public int Width { get; init; } public int Height { get; init; } public override string ToString() => $"bitmap {Width}x{Height}"; }
	// Reads a PNG's size; other bytes give null.
	public static class BitmapFactory
	{
		public static Task<Bitmap> DecodeByteArrayAsync(byte[] data, int offset, int length) => Task.FromResult(length > 24 && Encoding.ASCII.GetString(data, offset + 1, 3) == "PNG"
			? new Bitmap { Width = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(offset + 16)), Height = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(offset + 20)) } : null);
	}
}
namespace Android.Graphics.Drawables { public class Drawable { public void SetColorFilter(Color color, PorterDuff.Mode mode) { } public void SetAlpha(int alpha) { } } }
namespace Android.Webkit
{
	public enum CacheModes { NoCache = 2 }
	public class WebSettings { public bool JavaScriptEnabled { get; set; } public CacheModes CacheMode { get; set; } public void SetGeolocationEnabled(bool flag) { } public void SetGeolocationDatabasePath(string databasePath) { } }
	public class GeolocationPermissions { public interface ICallback { void Invoke(string origin, bool allow, bool retain); } }
	public class WebViewClient
	{
		public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
		public virtual void OnPageStarted(WebView view, string url, Graphics.Bitmap favicon) { }
		public virtual void OnPageFinished(WebView view, string url) { }
	}
	public class WebChromeClient
	{
		public virtual void OnProgressChanged(WebView view, int newProgress) { }
		public virtual void OnGeolocationPermissionsShowPrompt(string origin, GeolocationPermissions.ICallback callback) { }
	}

	// Not a browser: a load keeps the URL and tells the clients it started, reached 100 and finished.
	public class WebView : Views.View, GeolocationPermissions.ICallback
	{
		WebViewClient client;
		WebChromeClient chrome;
		public string Url { get; private set; }
		public WebSettings Settings { get; } = new();
		public void SetWebViewClient(WebViewClient client) => this.client = client;
		public void SetWebChromeClient(WebChromeClient client) => chrome = client;
		public void Reload() => LoadUrl(Url);
		public void LoadUrl(string url) => Device.Current.Post(() =>
		{
			Url = url;
			client?.OnPageStarted(this, url, null);
			chrome?.OnProgressChanged(this, 100);
			client?.OnPageFinished(this, url);
		});
		internal void Link(string url)
		{
			if (client == null) Device.Current.Avvia(new(Content.Intent.ActionView, Net.Uri.Parse(url)));
			else if (!client.ShouldOverrideUrlLoading(this, url)) LoadUrl(url);
		}
		internal void Geo() => chrome?.OnGeolocationPermissionsShowPrompt(new System.Uri(Url).GetLeftPart(UriPartial.Authority), this);
		void GeolocationPermissions.ICallback.Invoke(string origin, bool allow, bool retain) => Device.Current.Geo = origin + (allow ? " allowed" : " refused");
		internal override string Stato => Url;
	}
}
namespace Android.Util
{
	public enum ComplexUnitType { Px, Dip }
	public class DisplayMetrics { }
	/// <summary>
	/// The value comes back unscaled for every unit, whereas Android multiplies dip by the screen
	/// density.
	/// </summary>
	public static class TypedValue { public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) => value; }
}
namespace Android.Locations
{
	public class Location { public double Latitude, Longitude; }
	public class LocationChangedEventArgs(Location location) : EventArgs { public Location Location { get; } = location; }
	public class ProviderDisabledEventArgs(string provider) : EventArgs { }
	public class ProviderEnabledEventArgs(string provider) : EventArgs { }
	public class StatusChangedEventArgs : EventArgs { }
	public interface ILocationListener { void OnLocationChanged(Location location); void OnProviderDisabled(string provider); void OnProviderEnabled(string provider); }
	public class LocationManager
	{
		public const string GpsProvider = "gps";
		internal List<ILocationListener> Ascoltatori = new();
		/// <summary>
		/// Provider, minTime and minDistance are ignored, so each listener gets every gps command
		/// at once.
		/// </summary>
		public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener) => Ascoltatori.Add(listener);
		public void RemoveUpdates(ILocationListener listener) => Ascoltatori.Remove(listener);
	}
}
namespace Android.Support.V7.App
{
	public class AppCompatActivity : global::Android.App.Activity { public FragmentManager SupportFragmentManager { get; } = new(); }
	/// <summary>
	/// This is always 0, so the back stack always looks empty.
	/// </summary>
	public class FragmentManager { public int BackStackEntryCount => 0; }
}
namespace Android.Support.V7.Widget { public class Toolbar : Views.ViewGroup { } }
