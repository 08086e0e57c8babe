// What a user does on the stand-in device, against the server stand-in.
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using Android;
using CylaNo;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class CylaNoTests
{
	const string Proxy = "http://127.0.0.1:5181", Sito = "https://www.eventguide.example/", Pagina = Sito + "e/1";

	/// <summary>
	/// Starts the server once, before the first test, on the same address every device uses as its
	/// proxy.
	/// </summary>
	static CylaNoTests() => EventGuideServer.Start(Proxy);

	/// <summary>
	/// Without a data folder each device gets a fresh temporary one, so state carries over only
	/// when a test passes the same path.
	/// </summary>
	static Device Nuovo(string dati = null, string serial = "T", string proxy = Proxy) =>
		new Device(typeof(MainActivity).Assembly, dati ?? Directory.CreateTempSubdirectory().FullName, proxy) { Serial = serial };

	/// <summary>
	/// Launch, tap the first button to raise the location dialog, answer it, and land on the home
	/// page.
	/// </summary>
	static Device Intro(bool consenso, string serial = "T", string proxy = Proxy, string dati = null)
	{
		Device d = Nuovo(dati, serial, proxy);
		Vedi(d, "launch", "== MainActivity");
		Vedi(d, "click button1", "dialog: Posizione");
		Vedi(d, consenso ? "yes" : "no", "== HomePageActivity");
		return d;
	}

	/// <summary>
	/// Asserts that every expected fragment appears in the screen printed after the command, and
	/// returns that screen for further checks.
	/// </summary>
	static string Vedi(Device d, string comando, params string[] testi)
	{
		string s = d.Do(comando);
		foreach (string testo in testi) Assert.Contains(testo, s);
		return s;
	}

	/// <summary>
	/// Absent keys read as false.
	/// </summary>
	static bool Pref(string chiave) => MainActivity.Instance.prefs.GetBoolean(chiave, false);

	[Fact]
	public void PrimoAccesso()
	{
		using (Device d = Nuovo())
		{
			Assert.DoesNotContain("barraPallini", Vedi(d, "launch", "imageSwipe: ViewFlipper 1/5"));
			Assert.True(Pref("WWWSport") && Pref("WWWPropaganda"));
			d.Do("swipe left");
			d.Do("swipe left");
			// Two left swipes move the flipper to image 3 of 5, so one dot is black and the other
			// four white.
			string s = Vedi(d, "click button1", "3/5", "imageView1: ImageView pallino_nero", "dialog: Posizione");
			Assert.Equal(4, Regex.Matches(s, "pallino_bianco").Count);
			Vedi(d, "swipe right", "imageView2: ImageView pallino_nero");
			// From 2/5 three left swipes reach 5/5; the extra swipe below still shows 5/5, so the
			// flipper does not wrap past the last image.
			for (int i = 0; i < 3; i++) d.Do("swipe left");
			Vedi(d, "swipe left", "5/5", "imageView4: ImageView pallino_nero");
			Vedi(d, "yes", "== HomePageActivity", "service: LocationService");
			Assert.True(Pref("PrimoAccesso") && Pref("LocationEnabled"));
		}
	}

	[Fact]
	public void AccessiSuccessivi()
	{
		string dati = Directory.CreateTempSubdirectory().FullName;
		// Only the preferences written in the shared folder survive into the next device, which
		// skips the intro.
		Intro(true, dati: dati).Dispose();
		using (Device d = Nuovo(dati))
		{
			Vedi(d, "launch", "== HomePageActivity", "service: LocationService");
			Assert.DoesNotContain("service:", Vedi(d, "back", "(app closed)"));
			d.Do("push " + Pagina + " Concerto");
			Vedi(d, "open 0", "== NotificationActivity", "webView1: WebView " + Pagina);
		}
	}

	[Fact]
	public void Posizione()
	{
		var log = new StringWriter();
		// Captures console output to see the location service's provider events.
		Console.SetOut(TextWriter.Synchronized(log));
		using (Device d = Intro(true))
		{
			d.Do("gps off");
			d.Do("gps on");
			Assert.Contains("Location provider disabled event raised\nLocation provider enabled event raised", log.ToString());
		}
		// Disposing the device clears the service reference.
		Assert.Null(LocManager.Current.LocationService);
		using (Device d = Intro(false))
		{
			Assert.True(Pref("PrimoAccesso") && !Pref("LocationEnabled"));
			Assert.DoesNotContain("service:", Vedi(d, "back", "(app closed)"));
		}
	}

	[Fact]
	public void Push()
	{
		using Device d = Intro(true, "P1");
		// The token is built from the serial, so "P1" yields "P1:000000000000".
		Assert.Equal("P1:000000000000", MainActivity.Instance.PushToken);
		d.Do("push " + Pagina + " Concerto in piazza");
		Vedi(d, "push " + Sito + "e/8 Mostra", "status bar 0: Concerto in piazza | " + Pagina, "status bar 1: Mostra");
		// Opening a notification removes it from the status bar.
		Assert.DoesNotContain("status bar 1", Vedi(d, "open 1", "== NotificationActivity", "WebView " + Sito + "e/8"));
	}

	[Fact]
	public void ListaNotifiche()
	{
		// The server hands these back oldest first, while the list below shows Mostra, the newest,
		// on top.
		foreach (string nome in new[] { "Sagra", "Concerto", "Mostra" })
			new HttpClient().PostAsJsonAsync(Proxy + "/devices/L1/notifications", new { name = nome, url = Pagina + nome, image = "http://www.eventguide.example/images/blank.png", category = new { name = nome + "!" } }).Wait();
		using Device d = Intro(false, "L1");
		string s = Vedi(d, "click NotIcon", "ListView 3 rows");
		Assert.Matches("Image: ImageView bitmap 1x1\\s+TxtView: TextView \"Mostra\"\\s+TxtDes: TextView \"Mostra!\"\\s+Image(.|\\n)*\"Concerto\"(.|\\n)*\"Sagra\"", s);
		Vedi(d, "item 0", "webView1: WebView " + Pagina + "Mostra");
	}

	[Fact]
	public void ListaVuotaOServerFermo()
	{
		// The second proxy has no server behind it; both cases must show the empty message instead
		// of a list.
		foreach (string proxy in new[] { Proxy, "http://127.0.0.1:9" })
		{
			using Device d = Intro(false, "VUOTO", proxy);
			Assert.DoesNotContain("ListView", Vedi(d, "click NotIcon", "TxtView: TextView \"Nessuna notifica\""));
		}
	}

	[Fact]
	public void PaginaNotifica()
	{
		foreach (bool consenso in new[] { false, true })
		{
			using Device d = Intro(consenso);
			d.Do("push " + Pagina + " Evento");
			Assert.DoesNotContain("progressBar1", Vedi(d, "open 0", "webView1: WebView " + Pagina));
			Vedi(d, "geo", "location: https://www.eventguide.example " + (consenso ? "allowed" : "refused"));
		}
		using Device n = Intro(true);
		n.Do("push " + Pagina + " Evento");
		n.Do("open 0");
		n.Do("link " + Sito + "e/2");
		Assert.Equal(Sito + "e/2", NotificationActivity.Instance.Lasturl);
		Vedi(n, "link whatsapp://send?text=ciao", "to another app: android.intent.action.VIEW whatsapp://send?text=ciao");
		Vedi(n, "click relIconMsg", "webView1: WebView " + Sito + "e/2");
		// A host other than the event site is refused location even after consent.
		n.Do("link http://altro.example/");
		Vedi(n, "geo", "refused");
		Vedi(n, "click NotIcon", "== FragmentLIstNotification");
		n.Do("push " + Pagina + " Evento");
		n.Do("open 0");
		Vedi(n, "click MenuIconMag", "== FragmentSettings");
		Vedi(n, "back", "== HomePageActivity");
	}

	[Fact]
	public void HomePage()
	{
		using Device d = Intro(true);
		Vedi(d, "link " + Pagina, "webViewHome: WebView " + Pagina);
		Vedi(d, "click relIconMsg", "webViewHome: WebView " + Pagina);
		// The trailing newline checks that the page is exactly the site root.
		Vedi(d, "click MenuIconMag2", "webViewHome: WebView " + Sito + "\n");
		Vedi(d, "geo", "allowed");
		Vedi(d, "click NotIcon", "== FragmentLIstNotification");
	}

	[Fact]
	public void Impostazioni()
	{
		using Device d = Intro(true);
		d.Do("click MenuIconMag");
		// Unchecking location stops the service and stores false.
		Assert.DoesNotContain("service:", Vedi(d, "click checkBoxLocation", "checkBoxLocation: CheckBox [ ]"));
		Assert.False(Pref("LocationEnabled"));
		Vedi(d, "back", "== HomePageActivity");
		Vedi(d, "geo", "refused");
		d.Do("click NotIcon");
		d.Do("click MenuIconMag");
		Vedi(d, "click checkBoxLocation", "[x]", "service: LocationService");
		Vedi(d, "back", "== FragmentLIstNotification");
	}
}
