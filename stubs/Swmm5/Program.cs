// Stand-in for the EPA SWMM 5 engine (not in this repository): the command line `Swmm5 <inp> <rpt> [<out>]`.
namespace Swmm5;

/// <summary>
/// Runs an input file the way SWMM 5's command line does, without computing any hydraulics: node depths are
/// the initial depths (from the USE HOTSTART file when one is given), conduit flows the initial flows and every
/// other value 0. Writes the report, the binary output when its path is given, and the SAVE HOTSTART file.
/// Exit code 0 on success, 1 on wrong arguments, 2 when a file can't be read or written.
/// </summary>
internal static class Program
{
    private static int Main(string[] args)
    {
        Console.WriteLine();
        Console.WriteLine("... EPA-SWMM 5.1 stand-in (no hydraulics computed)");
        if (args.Length is < 2 or > 3)
        {
            Console.Error.WriteLine("Usage: Swmm5 <input file> <report file> [<output file>]");
            return 1;
        }

        var reportPath = args[1];
        try
        {
            Console.WriteLine();
            Console.WriteLine("  o  Retrieving project data");
            var input = InputFile.Read(args[0]);
            if (input.UseHotStartFile != null)
            {
                HotStartFile.ReadNodeDepths(input, input.UseHotStartFile);
            }

            Console.WriteLine("  o  Simulating");
            var dates = input.ReportDates();
            ReportFile.Write(input, dates, reportPath);
            if (args.Length == 3)
            {
                OutputFile.Write(input, dates, args[2]);
            }

            if (input.SaveHotStartFile != null)
            {
                HotStartFile.Write(input, input.SaveHotStartFile);
            }

            Console.WriteLine($"  o  Simulation complete: {dates.Count} reporting periods");
            return 0;
        }
        catch (Exception e) when (e is InputException or IOException or UnauthorizedAccessException)
        {
            var message = e is InputException ? e.Message : $"ERROR 303: cannot write a result file: {e.Message}";
            Console.Error.WriteLine(message);
            TryWriteError(reportPath, message);
            return 2;
        }
    }

    private static void TryWriteError(string reportPath, string message)
    {
        try
        {
            ReportFile.WriteError(reportPath, message);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            Console.Error.WriteLine($"ERROR 303: cannot open report file {reportPath}: {e.Message}");
        }
    }
}
