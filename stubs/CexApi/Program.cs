// Stand-in for the CEX web API (see CexApiServer.cs): dotnet run -- <boxes.json> [port]
using CexApi;

if (args.Length == 0)
{
    Console.Error.WriteLine("usage: CexApi <boxes.json> [port]");
    return 1;
}
var port = args.Length > 1 ? int.Parse(args[1]) : 5080;
using var server = new CexApiServer(args[0], port);
Console.WriteLine($"Serving {args[0]} at http://127.0.0.1:{port}/v3/boxes (Ctrl+C stops).");
await Task.Delay(Timeout.Infinite);
return 0;
