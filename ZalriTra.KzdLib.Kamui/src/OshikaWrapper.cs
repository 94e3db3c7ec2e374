using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ZalriTra.KzdLib.Foundation;
using Privozo.Network;
using System.Diagnostics;
using System.IO;
using Privozo.NetworkCommand;

namespace ZalriTra.KzdLib.Kamui
{
    /// <summary>
    /// Wrapper for Oshika.exe
    /// </summary>
    public class OshikaWrapper : IOshikaWrapper
    {
        /// <summary>
        /// Path to the Oshika.exe
        /// </summary>
        public string OshikaPath { get; set; }

        /// <summary>
        /// True if oshika finished successfully.
        /// </summary>
        public bool Valid { get; private set; } = false;

        /// <summary>
        /// Exit code returned by Oshika.
        /// </summary>
        public int ExitCode { get; private set; } = -1;

        /// <summary>
        /// Error message.
        /// </summary>
        public string Errors { get; private set; } = "";

        /// <summary>
        /// Maximum tries to create temporary files.
        /// </summary>
        public int MaxRetry { get; set; } = 10;

        /// <summary>
        /// Scheduling options XML path.
        /// </summary>
        internal string OptionsXmlPath { get; set; }

        /// <summary>
        /// Input KZD file path.
        /// </summary>
        internal string InputKzdPath { get; set; }

        /// <summary>
        /// Output KZD file path
        /// </summary>
        internal string OutputKzdPath { get; set; }

        /// <summary>
        /// error output path.
        /// </summary>
        internal string ErrorTextPath { get; set; }

        /// <summary>
        /// Runs Oshika.exe synchronously
        /// </summary>
        /// <param name="document">Input</param>
        /// <param name="schedulingOptions">Scheduling options.</param>
        /// <param name="timeout">Timeout.</param>
        /// <returns>Exit code of Oshika.exe</returns>
        public int Run(KZDocument document, SchedulingOptions schedulingOptions, TimeSpan? timeout = null)
        {
            // Blocking on the task wraps any failure in an AggregateException.
            var task = RunAsync(document, schedulingOptions, timeout);
            task.Wait();
            return task.Result;
        }

        /// <summary>
        /// Asynchronously runs Oshika.exe. oshika.exe reads KZD file from memory in document, and writes calculated earliest/latest dates in the memory.
        /// Caller should not modify document while the task is running.
        /// </summary>
        /// <param name="document">Input KZD document.</param>
        /// <param name="schedulingOptions">Scheduling options.</param>
        /// <param name="timeout">Timeout.</param>
        /// <returns>Task that contains exit code of the process.</returns>
        public async Task<int> RunAsync(KZDocument document, SchedulingOptions schedulingOptions, TimeSpan? timeout = null)
        {
            // A run that throws leaves no result of an earlier run behind.
            Valid = false;
            Errors = "";
            try
            {
                // All four files are created before the engine runs. If creation fails partway,
                // the finally block still deletes the paths already assigned, and DeleteFile skips
                // the null ones.
                OptionsXmlPath = GetTempFileName(".xml");
                InputKzdPath = GetTempFileName(".kzd");
                OutputKzdPath = GetTempFileName(".kzd");
                ErrorTextPath = GetTempFileName(".txt");


                // The encoding passed here is UTF-8, so the XML file is written with a byte order
                // mark.
                using (var writer = new StreamWriter(OptionsXmlPath, false, Encoding.UTF8))
                {
                    schedulingOptions.Serialize(writer);
                }

                var cmd = new KZCommand(document);
                cmd.SaveDocument(InputKzdPath);
                



                ProcessStartInfo psi = new ProcessStartInfo()
                {
                    FileName = OshikaPath,
                    Arguments = Join(OptionsXmlPath, InputKzdPath, OutputKzdPath, ErrorTextPath),
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardInput = false,
                    RedirectStandardOutput = false,
                    RedirectStandardError = false,
                };

                var process = new Process() { StartInfo = psi, EnableRaisingEvents = true };
                using (process)
                {
                    try
                    {
                        // A null timeout waits without limit. TimeoutAfter throws TimeoutException
                        // when the time runs out. The rest of the run does not need the caller's
                        // context, so Run can block a thread that has one.
                        ExitCode = await RunProcessAsync(process).TimeoutAfter(timeout ?? Timeout.InfiniteTimeSpan).ConfigureAwait(false);
                    }
                    catch (TimeoutException)
                    {
                        try
                        {
                            // The process may already have exited, or it may never have started,
                            // so a failure to kill it is ignored. The original TimeoutException is
                            // then rethrown.
                            process.Kill();
                        }
                        catch (Exception) { }
                        throw;
                    }
                }

                // A negative exit code is treated as abnormal termination and throws. In that case
                // Valid stays false and Errors empty.
                if(ExitCode < 0)
                {
                    throw new ProcessAbortedException(ExitCode);
                }

                try
                {
                    // Loading the output can fail, for example when the engine leaves the
                    // pre-created file empty. That failure is recorded in Valid and is not thrown.
                    // Exit codes of zero or above still reach this point, whatever they mean.
                    cmd.LoadDocument(OutputKzdPath);
                    Valid = true;
                } catch(Exception)
                {
                    Valid = false;
                }

                // The error file was created empty beforehand. If the engine writes nothing,
                // Errors becomes an empty string.
                Errors = File.ReadAllText(ErrorTextPath, Encoding.UTF8);
                return ExitCode;
            } finally
            {
                DeleteFile(OptionsXmlPath);
                DeleteFile(InputKzdPath);
                DeleteFile(OutputKzdPath);
                DeleteFile(ErrorTextPath);
            }
        }

        static Task<int> RunProcessAsync(Process process)
        {
            var tcs = new TaskCompletionSource<int>();
            // The handler is attached before Start. A process that exits quickly would otherwise
            // raise Exited before anything was listening, and the task would never complete.
            process.Exited += (sender, eventArgs) => tcs.SetResult(process.ExitCode);
            if (!process.Start())
            {
                throw new InvalidOperationException("Could not start process: " + process);
            }
            return tcs.Task;
        }

        string Join(params string[] args)
        {
            string quote = "\"";
            // Every argument is wrapped in double quotes so that paths containing spaces stay
            // intact. For ("a","b c") this gives "a" "b c". Quotes inside an argument are not
            // escaped.
            return quote + string.Join(quote + " " + quote, args) + quote;
        }

        string GetTempFileName(string extension)
        {
            string tempPath = Path.GetTempPath();

            // A random name that already exists is skipped. After MaxRetry collisions an
            // IOException is thrown, and a MaxRetry of zero or less throws at once.
            foreach (var i in Enumerable.Range(1, MaxRetry))
            {
                string path = Path.Combine(tempPath, Path.ChangeExtension(Path.GetRandomFileName(), extension));

                if (File.Exists(path) == false)
                {
                    // The file is created empty straight away so that the name is reserved until
                    // the engine writes to it.
                    using (File.Create(path))
                    {
                        return path;
                    }
                }
            }

            throw new IOException("Failed to create temporary file");
        }

        void DeleteFile(string path)
        {
            try
            {
                // A null path means the file was never created. Delete errors are swallowed so
                // that cleanup never hides the original exception.
                if (path != null)
                {
                    File.Delete(path);
                }
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Thrown when the engine reports a negative exit code. That code is kept in ExitCode.
    /// </summary>
    public class ProcessAbortedException : Exception {

        public int ExitCode { get; }

        public ProcessAbortedException(int exitCode)
            : base("Process terminated abnormally")
        {
            ExitCode = exitCode;
        }
    }
}
