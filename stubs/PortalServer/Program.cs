// Stand-in for the portal server, used because the real server can't be had here.
// Usage: dotnet run --project stubs/PortalServer -- --port P [--data DIR] [--received DIR]
using PortalServer;

int port = 8080;
string dataDir = Path.Combine(AppContext.BaseDirectory, "data");
string receivedDir = Path.Combine(Directory.GetCurrentDirectory(), "received");

for (int i = 0; i < args.Length; i++)
{
    string value = i + 1 < args.Length ? args[i + 1] : null;
    switch (args[i])
    {
        case "--port" when int.TryParse(value, out int p): port = p; i++; break;
        case "--data" when value != null: dataDir = Path.GetFullPath(value); i++; break;
        case "--received" when value != null: receivedDir = Path.GetFullPath(value); i++; break;
        default:
            Console.Error.WriteLine($"Unbekanntes Argument: {args[i]}");
            Console.Error.WriteLine("Aufruf: PortalServer --port P [--data DIR] [--received DIR]");
            return 2;
    }
}

using var server = new Server(dataDir, receivedDir, Console.Out);
server.Start(port);
Console.WriteLine($"Portal-Server-Stand-in hört auf http://127.0.0.1:{server.Port}/");
Console.WriteLine($"Daten: {dataDir}  Empfangen: {receivedDir}");

var stopped = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stopped.Set(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => stopped.Set();
stopped.Wait();
server.Stop();
Console.WriteLine("Portal-Server-Stand-in beendet.");
return 0;
