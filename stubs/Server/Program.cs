// Stand-in for the event guide's server, in memory: it answers whatever host the device's proxy hands it.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

EventGuideServer.Start(args.FirstOrDefault() ?? "http://127.0.0.1:5080").WaitForShutdown();

public static class EventGuideServer
{
	public static WebApplication Start(string url)
	{
		var app = WebApplication.Create();
		var notifiche = new ConcurrentDictionary<string, ConcurrentQueue<JsonObject>>();
		// the organisers' side
		app.MapPost("/devices/{serial}/notifications", (string serial, JsonObject notifica) => notifiche.GetOrAdd(serial, _ => new()).Enqueue(notifica));
		// oldest first
		app.MapGet("/devices/{serial}/notifications", (string serial) => Results.Json(notifiche.GetValueOrDefault(serial, new())));
		app.MapGet("/images/{name}", (string name) =>
		{
			string file = Path.Combine(AppContext.BaseDirectory, "images", name);
			return File.Exists(file) ? Results.File(file, "image/png") : Results.NotFound();
		});
		app.Urls.Add(url);
		app.Start();
		return app;
	}
}
