// Stand-in for the product's backend API, which is not available here: in memory, on loopback.
// Usage: dotnet run --project stubs/ApiServer [-- http://localhost:5080/api]

namespace ApiServer;

public static class Program
{
    public static void Main(string[] args)
    {
        string url = args.Length > 0 ? args[0] : Server.DefaultUrl;
        using var server = new Server(url);
        server.Start();
        Console.WriteLine($"Stub API listening on {url} (in memory; licences are always refused). Ctrl+C to stop.");

        var stop = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
        stop.Wait();
    }
}
