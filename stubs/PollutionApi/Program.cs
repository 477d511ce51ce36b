// Replacement for the pollution data API (not in this repository): HTTP server on 127.0.0.1 answering the observed and forecast calls.
using System.Globalization;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;

namespace PollutionApi;

/// <summary>
/// <c>PollutionApi &lt;port&gt; &lt;data-file&gt;</c>: serves <c>GET /observed?startTime=..&amp;endTime=..</c> and
/// <c>GET /forecast?startTime=..&amp;duration=&lt;seconds&gt;</c> with the samples of the window (bounds included), as a
/// JSON array of <c>{ "name", "data": [ { "time", "value", "validity" } ] }</c>. Stops on SIGINT (Ctrl+C) or SIGTERM.
/// </summary>
internal static class Program
{
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };

    private static async Task<int> Main(string[] args)
    {
        if (args.Length != 2 || !int.TryParse(args[0], out int port))
        {
            Console.Error.WriteLine("Usage: PollutionApi <port> <data-file>");
            return 2;
        }

        List<Sample> samples = SampleFile.Read(args[1]);
        string prefix = $"http://127.0.0.1:{port}/";
        using var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();

        using var stop = new CancellationTokenSource();
        using var sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, Stop);
        using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, Stop);
        void Stop(PosixSignalContext signal)
        {
            signal.Cancel = true;
            stop.Cancel();
        }

        Console.WriteLine($"PollutionApi listening on {prefix} ({samples.Count} samples from {args[1]})");
        while (!stop.IsCancellationRequested)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync().WaitAsync(stop.Token);
            }
            catch (OperationCanceledException)
            {
                break;
            }

            Answer(context, samples);
        }

        return 0;
    }

    /// <summary>
    /// Writes the samples of the requested window, 404 for another path, 400 when a parameter is missing or malformed.
    /// </summary>
    private static void Answer(HttpListenerContext context, List<Sample> samples)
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

        byte[] bytes = Encoding.UTF8.GetBytes(body);
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json; charset=utf-8";
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes);
        context.Response.Close();
    }

    private static string Required(HttpListenerRequest request, string name) =>
        request.QueryString[name] ?? throw new FormatException($"Missing query parameter '{name}'.");
}
