// The device program, a stand-in for the phone: launches CylaNo, then prints the screen after each command read
// from standard input. Arguments: the proxy to the server stand-in, the data folder.
using Android;

using var device = new Device(typeof(CylaNo.MainActivity).Assembly, args.ElementAtOrDefault(1) ?? "device-data", args.ElementAtOrDefault(0) ?? "http://127.0.0.1:5080");
Console.WriteLine(device.Do("launch"));
for (string riga; (riga = Console.ReadLine()) != null && riga.Trim() != "quit";)
{
	try { Console.WriteLine(device.Do(riga)); } catch (Exception e) { Console.WriteLine(e.Message); }
}
