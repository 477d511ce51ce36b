namespace FendaVia.Influx.Swmm.Execution
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Threading;
    using Entities;
    using Influx.Execution;
    using Influx.Swmm.Project;
    using Influx.Swmm.Project.Output;
    using Influx.Swmm.Project.Report;
    using FendaVia.Em2s;

    /// <summary>
    /// Classe permettant de gérer une exécution d'un modèle SWMM.
    /// </summary>
    public class SwmmRun
    {
        /// <summary>
        /// The trace source
        /// </summary>
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

        /// <summary>
        /// Model file name
        /// </summary>
        internal const string ModelFileName = "Model.inp";

        /// <summary>
        /// Quality file name
        /// </summary>
        public const string QualityFileName = "Model.inp.qual";

        /// <summary>
        /// Time series directory
        /// </summary>
        private const string TimeSeriesDirectory = "Timeseries";

        /// <summary>
        /// Swmm report file
        /// </summary>
        private const string ReportFileName = "report.rpt";

        /// <summary>
        /// Swmm output file
        /// </summary>
        private const string OutputFileName = "output.out";

        /// <summary>
        /// Gets the hotstart output.
        /// </summary>
        /// <value>
        /// The hotstart output.
        /// </value>
        public const string HotstartOutput = "HOTSTART.HSF";

        /// <summary>
        /// The swmm executable
        /// </summary>
        private readonly ISwmmExecutable swmmExecutable = new SwmmExecutable();

        /// <summary>
        /// Initializes a new instance of the <see cref="SwmmRun" /> class.
        /// </summary>
        /// <param name="model">The SWMM model.</param>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        /// <param name="forecastTime">The forecast time.</param>
        public SwmmRun(ISwmmModel model, DateTime startTime, DateTime endTime, DateTime forecastTime)
        {
            this.Model = model;
            this.StartTime = startTime;
            this.EndTime = endTime;
            this.ForecastTime = forecastTime;
        }

        /// <summary>
        /// Gets or sets the start time.
        /// </summary>
        /// <value>The start time.</value>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// Gets or sets the end time.
        /// </summary>
        /// <value>The end time.</value>
        public DateTime EndTime { get; set; }

        /// <summary>
        /// Gets or sets the forecast time.
        /// </summary>
        /// <value>The forecast time.</value>
        public DateTime ForecastTime { get; private set; }

        /// <summary>
        /// Gets or sets the Hot start file.
        /// </summary>
        /// <value>
        /// The Hot start file.
        /// </value>
        public string HotStartFile { get; set; }

        /// <summary>
        /// Gets or sets the previous run identifier.
        /// </summary>
        /// <value>
        /// The previous run identifier.
        /// </value>
        public int? PreviousRunId { get; set; }

        /// <summary>
        /// Gets the SWMM model to execute.
        /// </summary>
        /// <value>The SWMM model.</value>
        public ISwmmModel Model { get; private set; }

        /// <summary>
        /// Executes the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="task">The task.</param>
        /// <param name="folder">The folder.</param>
        /// <returns>
        ///   <c>true</c> if execution finished with success; otherwise, false.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">context;context-cannot-be-null</exception>
        /// <exception cref="System.ArgumentNullException">task;task-cannot-be-null</exception>
        public bool Execute(IInfluxTaskExecutionContext context, TaskProgress task, string folder)
        {
            ValidationHelper.IsNotNull(context, null);
            ValidationHelper.IsNotNull(task, null);
            var store = context.EntityStore;
            var timeSeriesDir = System.IO.Path.Combine(folder, TimeSeriesDirectory);

            // Vérification des répertoires avant exécution
            PathHelper.CreateDirectoriesIfNotExists(timeSeriesDir);

            // Log
            SwmmModule.SwmmTraceSource.TraceInformation(SwmmResources.SwmmRunInformation, this.Model.Name, StartTime, EndTime);
            SwmmModule.SwmmTraceSource.TraceVerbose(SwmmResources.SwmmRunInitCreateFolder, this.Model.Name, folder);

            // Préparation des fichiers nécessaires à l'exécution
            string hotstartFile = string.Empty;
            // The restart state is copied into the run folder because the model file refers to it
            // by file name only, and the engine resolves that name against its working directory.
            if (!string.IsNullOrWhiteSpace(HotStartFile))
            {
                if (File.Exists(HotStartFile))
                {
                    string pathTarget = "HOTSTART_UP.HSF";
                    // Naming the copy after the previous run keeps restarts from different runs
                    // apart; without an identifier the fixed name is used, and File.Copy throws if
                    // that file is already in the folder.
                    if (this.PreviousRunId.HasValue)
                        pathTarget = StringHelper.FormatInvariantCulture("HOTSTART_UP_{0}.HSF", this.PreviousRunId);

                    // An empty hotstartFile tells the preparation step to run cold, so the path is
                    // filled only when the source file really exists.
                    hotstartFile = System.IO.Path.Combine(folder, pathTarget);
                    File.Copy(HotStartFile, hotstartFile);
                }
            }

            var modelPath = System.IO.Path.Combine(folder, ModelFileName);
            var modelQualityPath = System.IO.Path.Combine(folder, QualityFileName);

            // With no stored content, whatever Model.inp already sits in the folder is used; if
            // none does, the preparation starts from an empty project.
            if (this.Model.FileContent != null)
                File.WriteAllBytes(modelPath, this.Model.FileContent);

            // Préparation du modèle
            var runPrepare = new SwmmRunPrepare(this.Model, context, modelPath, modelQualityPath);
            // Preparation must finish before the engine starts, since it rewrites Model.inp in
            // place with dates, steps, series and file references.
            runPrepare.PrepareRun(store, this.StartTime, this.EndTime, this.ForecastTime, hotstartFile);

            // Execution du modèle SWMM
            return this.Run(task, context, folder);
        }

        /// <summary>
        /// Runs the specified task.
        /// </summary>
        /// <param name="task">The context.</param>
        /// <param name="context"></param>
        /// <param name="runDirectory">The run directory.</param>
        /// <returns>Indicate if run has been successfully completed</returns>
        private bool Run(TaskProgress task, IInfluxTaskExecutionContext context, string runDirectory)
        {
            var arguments = string.Empty;
            // The engine takes a third argument only when a binary results file is wanted; the
            // reader chosen after the run must match this choice.
            if (!this.Model.UseBinaryOutput)
            {
                // File names are relative because the process is started with the run folder as
                // working directory.
                arguments = string.Format(CultureInfo.CurrentCulture, "\"{0}\" \"{1}\"", ModelFileName, ReportFileName);
            }
            else
            {
                arguments = string.Format(
                    CultureInfo.CurrentCulture,
                    "\"{0}\" \"{1}\" \"{2}\"",
                    ModelFileName,
                    ReportFileName,
                    OutputFileName);
            }

            SwmmModule.SwmmTraceSource.TraceInformation(SwmmResources.SwmmRunStartRun, this.Model.Name);

            // Output and error are redirected so they can be read asynchronously; without that, a
            // full pipe buffer could block the engine.
            var startInfo = new ProcessStartInfo
            {
                FileName = SwmmEnvironment.SwmmLegacyExecutablePath,
                Arguments = arguments,
                WorkingDirectory = runDirectory,
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };

            // Progress runs 30 → 80 → 90 across start, end and result reading; the rest of the
            // 0–100 range is left to the caller.
            task.ReportProgress(30, string.Format(CultureInfo.InvariantCulture, SwmmResources.SwmmRunStartRun, this.Model.Name));

            var exitcode = 0;
            var outputMessage = string.Empty;
            this.swmmExecutable.Execute(startInfo, context.CancellationToken, out exitcode, out outputMessage, Model.Name, context, task);

            task.ReportProgress(80, string.Format(CultureInfo.InvariantCulture, SwmmResources.SwmmRunEndRun, this.Model.Name));

            // A nonzero exit code means no usable results, so reading stops here instead of
            // parsing a partial report.
            if (exitcode != 0)
                throw new InvalidOperationException(SwmmResources.SwmmRunSwmmCrashed);

            task.ReportProgress(90, SwmmResources.ReadingResult);
            var reportPath = string.Empty;
            IResultReader resultReader = null;
            // The path read must match the file the engine was told to write in the arguments
            // above.
            if (this.Model.UseBinaryOutput)
            {
                resultReader = new OutputReader();
                reportPath = System.IO.Path.Combine(runDirectory, OutputFileName);
            }
            else
            {
                resultReader = new ReportReader();
                reportPath = System.IO.Path.Combine(runDirectory, ReportFileName);
            }

            var runReader = new SwmmRunReader(this, context, task);
            runReader.SaveReportData(reportPath, resultReader);

            // Success is reported only after results are saved; every failure leaves through an
            // exception instead of returning false.
            return true;
        }

        /// <summary>
        /// Swmm Executable depending on OS
        /// </summary>
        private class SwmmExecutable : ISwmmExecutable
        {
/// <summary>
            /// Executes a swmm executable
            /// </summary>
            /// <param name="startInfo">process start informations</param>
            /// <param name="cancellationToken">the cancellation token</param>
            /// <param name="exitcode">The executable exit code</param>
            /// <param name="outputMessage">The executable output captured</param>
            /// <param name="modelName">the name of the model</param>
            /// <param name="context">the influx execution context</param>
            /// <param name="runTask">the task in charge of reporting progress</param>
            /// <returns>
            /// True is execution is successful, false otherwise
            /// </returns>
            public bool Execute(ProcessStartInfo startInfo, CancellationToken cancellationToken, out int exitcode, out string outputMessage, string modelName, IInfluxTaskExecutionContext context, TaskProgress runTask)
            {
                // isRunning is true from the process start, so both handlers keep the lines while
                // the process runs; after the exit it tells whether the exit code is 0.
                var isRunning = false;
                using (var p = new Process())
                {
                    p.StartInfo = startInfo;
                    var output = new StringBuilder();

                    p.OutputDataReceived += (s, e) =>
                    {
                        if (string.IsNullOrWhiteSpace(e.Data))
                            return;

                        // Backspaces used for on-screen progress are removed and a separator is
                        // put before "hour" so progress lines read well in the trace.
                        var data = e.Data.Replace("\b", string.Empty).Replace("hour", ", hour");
                        SwmmRun.TraceSource.TraceVerbose(SwmmResources.SwmmRunRunning, modelName, data);

                        // Limitation taille
                        if (output.Length + data.Length < output.MaxCapacity - 1024 && isRunning)
                        {
                            output.AppendLine(data);
                        }
                    };

                    p.ErrorDataReceived += (s, e) =>
                    {
                        if (string.IsNullOrWhiteSpace(e.Data))
                            return;

                        SwmmRun.TraceSource.TraceError(e.Data);

                        // Limitation taille
                        if (output.Length + e.Data.Length < output.MaxCapacity - 1024 && isRunning)
                        {
                            output.AppendLine(e.Data);
                        }
                    };

                    p.Start();
                    isRunning = true;
                    p.BeginOutputReadLine();
                    p.BeginErrorReadLine();

                    // Polling every 20 ms lets cancellation be checked while the engine runs; a
                    // single blocking wait could not be interrupted.
                    while (!p.WaitForExit(20))
                    {
                        if (context.CancellationToken.IsCancellationRequested)
                        {
                            // The process is killed before async reads are cancelled and the
                            // cancellation exception thrown, so no engine keeps running after the
                            // task ends.
                            p.Kill();
                            p.CancelOutputRead();
                            p.CancelErrorRead();
                            context.CancellationToken.ThrowIfCancellationRequested();
                        }
                    }

                    // Stopping the reads before the builder is converted keeps the handlers from
                    // writing into it while it is turned into text.
                    p.CancelOutputRead();
                    p.CancelErrorRead();
                    exitcode = p.ExitCode;
                    isRunning = exitcode == 0;
                    outputMessage = output.ToString();
                }

                return isRunning;
            }
        }
    }
}
