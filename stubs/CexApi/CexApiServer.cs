// Stand-in for the CEX web API, which this machine cannot reach. It answers the one request the
// price run makes, GET .../boxes?categoryIds=[id]&firstRecord=n&count=m, from a JSON file holding an
// array of boxes (read again at each request): the boxes of that category, one page of them.
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace CexApi;

public sealed class CexApiServer : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly string _boxesFile;

    /// <summary>Starts listening on 127.0.0.1 at the port.</summary>
    public CexApiServer(string boxesFile, int port)
    {
        _boxesFile = boxesFile;
        _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        _listener.Start();
        _ = ServeAsync();
    }

    public void Dispose() => _listener.Close();

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception) when (!_listener.IsListening)
            {
                return;
            }
            using var response = context.Response;
            if (context.Request.Url?.AbsolutePath.EndsWith("/boxes") != true)
            {
                response.StatusCode = 404;
                continue;
            }
            var bytes = Encoding.UTF8.GetBytes(Listing(context.Request.QueryString).ToJsonString());
            response.ContentType = "application/json";
            response.OutputStream.Write(bytes);
        }
    }

    private JsonObject Listing(System.Collections.Specialized.NameValueCollection query)
    {
        var categoryId = int.Parse(query["categoryIds"]!.Trim('[', ']'));
        var firstRecord = int.Parse(query["firstRecord"] ?? "1");
        var count = int.Parse(query["count"] ?? "50");
        var boxes = JsonNode.Parse(File.ReadAllText(_boxesFile))!.AsArray()
            .Where(box => box!["categoryId"]!.GetValue<int>() == categoryId)
            .ToList();
        // A category without boxes comes back with "data": null.
        var data = boxes.Count == 0 ? null : new JsonObject
        {
            ["boxes"] = new JsonArray(boxes.Skip(firstRecord - 1).Take(count).Select(box => box!.DeepClone()).ToArray()),
            ["totalRecords"] = boxes.Count,
        };
        return new JsonObject { ["response"] = new JsonObject { ["ack"] = "Success", ["data"] = data } };
    }
}
