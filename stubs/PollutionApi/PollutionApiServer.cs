// Replacement for the pollution data API (not in this repository): HTTP server on 127.0.0.1 answering the observed and forecast calls.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

namespace PollutionApi;

/// <summary>
/// Serves <c>GET /observed?startTime=..&amp;endTime=..</c> and <c>GET /forecast?startTime=..&amp;duration=&lt;seconds&gt;</c>
/// on <c>http://127.0.0.1:&lt;port&gt;/</c> with the samples of the data file in the window (bounds included), as a JSON
/// array of <c>{ "name", "data": [ { "time", "value", "validity" } ] }</c>. Runs until disposed.
/// </summary>
public sealed class PollutionApiServer : IDisposable
{
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };

    private readonly List<Sample> samples;
    private readonly HttpListener listener = new();
    private readonly Task loop;

    private PollutionApiServer(int port, List<Sample> samples)
    {
        this.samples = samples;
        Url = $"http://127.0.0.1:{port}/";
        listener.Prefixes.Add(Url);
        listener.Start();
        loop = Task.Run(Listen);
    }

    /// <summary>
    /// Gets the base address of the server, <c>http://127.0.0.1:&lt;port&gt;/</c>.
    /// </summary>
    public string Url { get; }

    /// <summary>
    /// Gets the number of samples read from the data file.
    /// </summary>
    public int SampleCount => samples.Count;

    /// <summary>
    /// Reads the data file and starts serving its samples on 127.0.0.1 at <paramref name="port"/>.
    /// </summary>
    public static PollutionApiServer Start(int port, string dataFile) => new(port, SampleFile.Read(dataFile));

    /// <summary>
    /// Returns a TCP port of 127.0.0.1 that is free now.
    /// </summary>
    public static int FindFreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>
    /// Stops the server.
    /// </summary>
    public void Dispose()
    {
        listener.Close();
        loop.Wait();
    }

    private async Task Listen()
    {
        while (true)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception e) when (e is HttpListenerException or ObjectDisposedException)
            {
                return;
            }

            Answer(context);
        }
    }

    /// <summary>
    /// Writes the samples of the requested window, 404 for another path, 400 when a parameter is missing or malformed.
    /// </summary>
    private void Answer(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        string path = request.Url.AbsolutePath;
        int status = 200;
        string body;
        try
        {
            if (path != "/observed" && path != "/forecast")
            {
                status = 404;
                body = JsonSerializer.Serialize(new { Error = $"Unknown path '{path}'." }, JsonOptions);
            }
            else
            {
                DateTime start = SampleFile.ParseUtc(Required(request, "startTime"));
                DateTime end = path == "/observed"
                    ? SampleFile.ParseUtc(Required(request, "endTime"))
                    : start.AddSeconds(double.Parse(Required(request, "duration"), NumberStyles.Float, CultureInfo.InvariantCulture));
                var catchments = samples
                    .Where(s => s.Time >= start && s.Time <= end)
                    .GroupBy(s => s.Name)
                    .Select(g => new { Name = g.Key, Data = g.Select(s => new { s.Time, s.Value, s.Validity }) });
                body = JsonSerializer.Serialize(catchments, JsonOptions);
            }
        }
        catch (FormatException e)
        {
            status = 400;
            body = JsonSerializer.Serialize(new { Error = e.Message }, JsonOptions);
        }

        try
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes);
            context.Response.Close();
        }
        catch (HttpListenerException)
        {
            // The client went away; the next request is served as usual.
        }
    }

    private static string Required(HttpListenerRequest request, string name) =>
        request.QueryString[name] ?? throw new FormatException($"Missing query parameter '{name}'.");
}
