// Replacement for the pollution data API (not in this repository): command line that runs the server until stopped.
using System.Runtime.InteropServices;

namespace PollutionApi;

/// <summary>
/// <c>PollutionApi &lt;port&gt; &lt;data-file&gt;</c>: runs <see cref="PollutionApiServer"/> on 127.0.0.1 at the port until
/// SIGINT (Ctrl+C) or SIGTERM.
/// </summary>
internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length != 2 || !int.TryParse(args[0], out int port))
        {
            Console.Error.WriteLine("Usage: PollutionApi <port> <data-file>");
            return 2;
        }

        using var stop = new ManualResetEventSlim();
        using var sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, Stop);
        using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, Stop);
        void Stop(PosixSignalContext signal)
        {
            signal.Cancel = true;
            stop.Set();
        }

        using var server = PollutionApiServer.Start(port, args[1]);
        Console.WriteLine($"PollutionApi listening on {server.Url} ({server.SampleCount} samples from {args[1]})");
        stop.Wait();
        return 0;
    }
}
