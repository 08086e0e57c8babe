// Stand-in for the phone: runs the app on one UI thread, shows its screen as text and takes a user's commands.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;

namespace Android
{
	public class Device : IDisposable
	{
		public static Device Current { get; private set; }
		public string Serial = "CYLANO0001";
		internal readonly string Dati;
		internal readonly Type Lanciatore;
		internal readonly Content.Context App = new App.Application();
		internal readonly Locations.LocationManager Posizione = new();
		internal readonly List<Content.IServiceConnection> Connessioni = new();
		internal readonly List<App.Notification> Barra = new();
		internal App.AlertDialog Dialogo;
		internal string Geo;
		readonly Assembly app;
		readonly Type risorse;
		readonly List<App.Activity> pila = new();
		readonly List<string> altreApp = new();
		readonly Dictionary<Type, App.Service> servizi = new();
		readonly Dictionary<string, Content.ISharedPreferences> preferenze = new();
		readonly BlockingCollection<Action> coda = new();
		int inCorso;
		DateTime ultimo;
		Exception crash;

		// HTTP calls in flight count as work, so that a command waits for their answers; the caller may block a thread of the pool.
		static Device()
		{
			ThreadPool.SetMinThreads(8, 8);
			DiagnosticListener.AllListeners.Subscribe(new Osservatore<DiagnosticListener>(l =>
			{
				if (l.Name == "HttpHandlerDiagnosticListener") l.Subscribe(new Osservatore<KeyValuePair<string, object>>(e => Current?.Rete(e.Key)));
			}));
		}

		public Device(Assembly app, string dati, string proxy)
		{
			Current = this;
			this.app = app;
			Dati = Directory.CreateDirectory(dati).FullName;
			risorse = app.GetType(app.GetCustomAttribute<Runtime.ResourceDesignerAttribute>().FullName);
			Lanciatore = app.GetTypes().First(t => t.GetCustomAttribute<App.ActivityAttribute>()?.MainLauncher == true);
			WebRequest.DefaultWebProxy = new WebProxy(proxy);
			new Thread(() =>
			{
				SynchronizationContext.SetSynchronizationContext(new Contesto(this));
				foreach (Action a in coda.GetConsumingEnumerable())
				{
					try { a(); } catch (Exception e) { crash ??= e; }
					ultimo = DateTime.Now;
					Interlocked.Decrement(ref inCorso);
				}
			}) { IsBackground = true }.Start();
		}

		App.Activity Top => pila.LastOrDefault();

		// A command of the user's; gives the screen once the app is idle again.
		public string Do(string comando)
		{
			string[] p = comando.Trim().Split(' ', 3);
			Post(p[0] switch
			{
				"launch" => () => Avvia(new Content.Intent(App, Lanciatore)),
				"click" => Su<Views.View>(v => v.Clic(), v => v.Id == Risorsa("@id/" + p[1])),
				"swipe" => Su<Views.View>(v => Swipe(v, p[1] == "left" ? 600 : 100), v => v.Tocco != null),
				"item" => Su<Widget.ListView>(l => l.Item(int.Parse(p[1])), l => l.Figli.Count > int.Parse(p[1])),
				"yes" or "no" => Rispondi(Dialogo ?? throw new ArgumentException("no dialog is open"), p[0] == "yes"),
				"back" => () => Top?.OnBackPressed(),
				"link" => Su<Webkit.WebView>(w => w.Link(p[1])),
				"geo" => Su<Webkit.WebView>(w => w.Geo()),
				"gps" => () => Gps(p),
				"push" => () => Gcm.Client.GcmClient.Consegna(app, s => s.OnMessage(App, new Content.Intent(App, s.GetType()).PutExtra("url", p[1]).PutExtra("title", p.ElementAtOrDefault(2)))),
				"open" => Apri(Barra[int.Parse(p[1])]),
				"screen" => () => { },
				_ => throw new ArgumentException("unknown command: " + comando)
			});
			DateTime limite = DateTime.Now.AddSeconds(30);
			while ((inCorso > 0 || DateTime.Now - ultimo < TimeSpan.FromMilliseconds(100)) && DateTime.Now < limite) Thread.Sleep(10);
			Exception e = Interlocked.Exchange(ref crash, null);
			return e == null ? Screen() : throw new Exception("the app crashed: " + e.Message, e);
		}

		public string Screen()
		{
			var sb = new StringBuilder(Top == null ? "(app closed)\n" : $"== {Top.GetType().Name}\n");
			Top?.Contenuto?.Scrivi(sb, "");
			if (Dialogo != null) sb.AppendLine($"dialog: {Dialogo.Titolo} | {Dialogo.Messaggio} | yes: {Dialogo.Si} | no: {Dialogo.No}");
			if (Geo != null) sb.AppendLine("location: " + Geo);
			foreach (Type s in servizi.Keys) sb.AppendLine("service: " + s.Name);
			for (int i = 0; i < Barra.Count; i++) sb.AppendLine($"status bar {i}: {Barra[i].Titolo} | {Barra[i].Testo}");
			foreach (string a in altreApp) sb.AppendLine("to another app: " + a);
			return sb.ToString();
		}

		public void Dispose()
		{
			Post(() => { while (Top != null) Chiudi(Top); });
			while (inCorso > 0) Thread.Sleep(10);
			coda.CompleteAdding();
		}

		Action Su<T>(Action<T> azione, Func<T, bool> cond = null) where T : Views.View
		{
			T v = (T)Top?.Contenuto?.Cerca(x => x is T t && (cond == null || cond(t)), true) ?? throw new ArgumentException("nothing on the screen for that");
			return () => azione(v);
		}

		static void Swipe(Views.View v, float x)
		{
			v.Tocco.OnTouch(v, new Views.MotionEvent { Giu = true, X = x });
			v.Tocco.OnTouch(v, new Views.MotionEvent { X = 700 - x, Tempo = 100 });
		}

		Action Rispondi(App.AlertDialog d, bool si) => () => { Dialogo = null; (si ? d.SuSi : d.SuNo)(d, new()); };
		Action Apri(App.Notification n) => () => { if (n.AutoCancel) Barra.Remove(n); Avvia(n.Intent.Intent); };

		void Gps(string[] p)
		{
			foreach (Locations.ILocationListener l in Posizione.Ascoltatori.ToList())
			{
				if (p[1] == "off") l.OnProviderDisabled(Locations.LocationManager.GpsProvider);
				else if (p[1] == "on") l.OnProviderEnabled(Locations.LocationManager.GpsProvider);
				else l.OnLocationChanged(new() { Latitude = double.Parse(p[1], CultureInfo.InvariantCulture), Longitude = double.Parse(p[2], CultureInfo.InvariantCulture) });
			}
		}

		internal void Post(Action a)
		{
			Interlocked.Increment(ref inCorso);
			coda.Add(a);
		}

		void Rete(string evento)
		{
			if (evento == "System.Net.Http.Request") Interlocked.Increment(ref inCorso);
			if (evento != "System.Net.Http.Response") return;
			ultimo = DateTime.Now;
			Interlocked.Decrement(ref inCorso);
		}

		// A launch creates the activity, then OnCreate and OnResume; the one below gets OnPause.
		internal void Avvia(Content.Intent intent) => Post(() =>
		{
			if (intent.Classe == null) { altreApp.Add(intent.Altro); return; }
			var a = (App.Activity)Activator.CreateInstance(intent.Classe);
			a.Intent = intent;
			Top?.OnPause();
			pila.Add(a);
			// Unlike Android, OnCreate always gets a null bundle and no OnStart runs before
			// OnResume; because flags are ignored, each launch also adds a new instance, even of a
			// class already on the stack.
			a.OnCreate(null);
			a.OnResume();
		});

		internal void Chiudi(App.Activity a)
		{
			if (!pila.Contains(a)) return;
			bool sopra = a == Top;
			if (sopra) a.OnPause();
			// Android calls OnStop between OnPause and OnDestroy, but this stub never does.
			a.OnDestroy();
			pila.Remove(a);
			if (sopra) Top?.OnResume();
		}

		internal App.Service Servizio(Type tipo)
		{
			if (servizi.TryGetValue(tipo, out App.Service s)) return s;
			// A service is created on its first start or bind and then reused; FermaServizio
			// destroys it even while a connection is bound, which Android does not do.
			servizi[tipo] = s = (App.Service)Activator.CreateInstance(tipo);
			s.OnCreate();
			return s;
		}

		internal bool FermaServizio(Type tipo)
		{
			if (!servizi.Remove(tipo, out App.Service s)) return false;
			s.OnDestroy();
			return true;
		}

		internal Content.ISharedPreferences Preferenze(string nome) => preferenze.TryGetValue(nome, out var p) ? p : preferenze[nome] = new Content.Preferenze(Path.Combine(Dati, nome + ".prefs"));

		// "@+id/name", "@drawable/name", "@layout/name": its value in the app's Resource class.
		internal int Risorsa(string rif)
		{
			string[] p = rif.TrimStart('@', '+').Split('/');
			FieldInfo f = risorse.GetNestedType(char.ToUpper(p[0][0]) + p[0][1..])?.GetField(p[1], BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
			return (int)(f ?? throw new ArgumentException("no resource " + rif)).GetValue(null);
		}

		internal string Nome(string tipo, int valore) => risorse.GetNestedType(tipo).GetFields().FirstOrDefault(f => (int)f.GetValue(null) == valore)?.Name;

		class Contesto(Device device) : SynchronizationContext { public override void Post(SendOrPostCallback d, object state) => device.Post(() => d(state)); }

		class Osservatore<T>(Action<T> a) : IObserver<T> { public void OnNext(T value) => a(value); public void OnError(Exception error) { } public void OnCompleted() { } }
	}
}
