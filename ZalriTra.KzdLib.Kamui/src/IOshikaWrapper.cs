using System;
using System.Linq;
using System.Threading.Tasks;
using Privozo.Network;

namespace ZalriTra.KzdLib.Kamui
{
    /// <summary>
    /// OshikaWrapper interface
    /// </summary>
    public interface IOshikaWrapper
    {
        /// <summary>
        /// Path to the Oshika.exe
        /// </summary>
        string OshikaPath { get; set; }

        /// <summary>
        /// True if oshika finished successfully.
        /// </summary>
        bool Valid { get; }

        /// <summary>
        /// Exit code returned by Oshika.
        /// </summary>
        int ExitCode { get; }
        
        /// <summary>
        /// Error message.
        /// </summary>
        string Errors { get; }

        /// <summary>
        /// Asynchronously runs Oshika.exe. oshika.exe reads KZD file from memory in document, and writes calculated earliest/latest dates in the memory.
        /// Caller should not modify document while the task is running.
        /// </summary>
        /// <param name="document">Input KZD document</param>
        /// <param name="schedulingOptions">Scheduling options</param>
        /// <param name="timeout">Timeout</param>
        /// <returns>Task that contains the exit code of the process.</returns>
        Task<int> RunAsync(KZDocument document, SchedulingOptions schedulingOptions, TimeSpan? timeout = null);

        /// <summary>
        /// Runs Oshika.exe synchronously
        /// </summary>
        /// <param name="document">Input</param>
        /// <param name="schedulingOptions">Scheduling options</param>
        /// <param name="timeout">Timeout</param>
        /// <returns>The exit code of Oshika.exe</returns>
        int Run(KZDocument document, SchedulingOptions schedulingOptions, TimeSpan? timeout = null);
    }
}
