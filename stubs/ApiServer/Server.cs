// Stand-in for the product's backend API, which is not available here: one POST endpoint on loopback
// taking { action, table, companyId, id, data } and answering { success, message, data }.

using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ApiServer;

public sealed class Server : IDisposable
{
    public const string DefaultUrl = "http://localhost:5080/api";

    private readonly HttpListener _listener = new();
    private readonly string _path;
    private readonly Database _database = new();

    public Server(string url)
    {
        var uri = new Uri(url);
        _path = uri.AbsolutePath.TrimEnd('/');
        _listener.Prefixes.Add($"{uri.Scheme}://{uri.Authority}/");
    }

    public void Start()
    {
        _listener.Start();
        _ = Task.Run(AcceptLoopAsync);
    }

    private async Task AcceptLoopAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) when (!_listener.IsListening) { return; }
            _ = Task.Run(() => Handle(context));
        }
    }

    private void Handle(HttpListenerContext context)
    {
        JsonObject answer;
        if (context.Request.HttpMethod != "POST" || context.Request.Url!.AbsolutePath.TrimEnd('/') != _path)
        {
            context.Response.StatusCode = 404;
            answer = Database.Fail($"Bu adreste uç nokta yok: {context.Request.HttpMethod} {context.Request.Url!.AbsolutePath}");
        }
        else
        {
            try
            {
                using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
                var request = JsonNode.Parse(reader.ReadToEnd()) as JsonObject
                    ?? throw new JsonException("İstek bir JSON nesnesi değil.");
                answer = _database.Execute(request);
            }
            catch (Exception ex) when (ex is JsonException || ex is InvalidOperationException || ex is FormatException)
            {
                context.Response.StatusCode = 400;
                answer = Database.Fail("Geçersiz istek: " + ex.Message);
            }
        }

        byte[] body = Encoding.UTF8.GetBytes(answer.ToJsonString());
        context.Response.ContentType = "application/json; charset=utf-8";
        context.Response.ContentLength64 = body.Length;
        context.Response.OutputStream.Write(body);
        context.Response.Close();
    }

    public void Dispose()
    {
        if (_listener.IsListening) _listener.Stop();
        _listener.Close();
    }
}
