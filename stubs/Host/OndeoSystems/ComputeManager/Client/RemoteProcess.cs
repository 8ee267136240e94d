// Plain stand-in of the compute-node client: a job runs as a local process, whatever the server
// name; no network is reached.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

using OndeoSystems.ComputeManager.Node;

namespace OndeoSystems.ComputeManager.Client
{
    /// <summary>
    /// A job run on a compute node: the program of the node's executable profile, started in the
    /// job's directory. Jobs are kept by identifier for the life of the process, so a later
    /// <see cref="RemoteProcess"/> can attach to one started earlier.
    /// </summary>
    public class RemoteProcess : IDisposable
    {
        private static readonly Dictionary<int, Job> Jobs = [];
        private static int lastJobId;
        private readonly RemoteProcessInformation information;
        private Job job;

        public RemoteProcess(RemoteProcessInformation information)
        {
            this.information = information;
        }

        /// <summary>Gets or sets the node address format, {0} being the server name.</summary>
        public static string ConnectionUrlTemplate { get; set; }

        /// <summary>
        /// Gets the executable profiles of the compute nodes by name, as the host configures them
        /// (the empty name is the profile of runs that name none).
        /// </summary>
        public static IDictionary<string, ExecutableProfile> Profiles { get; } = new ConcurrentDictionary<string, ExecutableProfile>();

        public bool HasExited => CurrentJob.HasExited;

        /// <summary>Gets the last percentage the program reported on a "PROGRESS : value" line.</summary>
        public double PercentProgress => CurrentJob.PercentProgress;

        /// <summary>Starts the program of the profile in the directory and returns the job's status.</summary>
        public JobStatus StartRemoteExecution(string jobName, string description, string applicationName)
        {
            if (!Profiles.TryGetValue(information.ExecutableProfileName ?? string.Empty, out var profile))
            {
                throw new InvalidOperationException($"The compute node '{information.Server}' has no executable profile '{information.ExecutableProfileName}'.");
            }

            lock (Jobs)
            {
                job = new Job(++lastJobId, profile, information.Directory, information.MaxExecutingDelay);
                Jobs.Add(job.Id, job);
            }

            return job.Status;
        }

        /// <summary>Follows a job started earlier in this process.</summary>
        public JobStatus AttachToExistingJob(int jobId)
        {
            lock (Jobs)
            {
                if (!Jobs.TryGetValue(jobId, out job))
                {
                    throw new InvalidOperationException($"The compute node '{information.Server}' has no job {jobId}.");
                }
            }

            return job.Status;
        }

        /// <summary>Kills the program; the job ends cancelled.</summary>
        public void StopRemoteExecution() => CurrentJob.End(JobState.Cancelled, "Job stopped on request.");

        /// <summary>Gets the standard output and error of the program so far.</summary>
        public string GetOutput() => CurrentJob.Output;

        public void Dispose()
        {
        }

        private Job CurrentJob => job ?? throw new InvalidOperationException("No job was started or attached.");

        /// <summary>One program run: its process, output, progress and state.</summary>
        private sealed class Job
        {
            private static readonly Regex ProgressLine = new(@"^\s*PROGRESS\s*:\s*([0-9.]+)");
            private readonly Process process;
            private readonly StringBuilder output = new();
            private readonly CancellationTokenSource timeout = new();
            private JobState state = JobState.Running;

            public Job(int id, ExecutableProfile profile, string directory, TimeSpan maxExecutingDelay)
            {
                Id = id;
                process = new Process
                {
                    StartInfo = new ProcessStartInfo(profile.FileName, profile.Arguments ?? string.Empty)
                    {
                        WorkingDirectory = directory,
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true
                    }
                };
                process.OutputDataReceived += (_, e) => Append(e.Data);
                process.ErrorDataReceived += (_, e) => Append(e.Data);
                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();

                // The node stops a job that runs longer than its maximum executing delay.
                if (maxExecutingDelay > TimeSpan.Zero && maxExecutingDelay.TotalMilliseconds < int.MaxValue)
                {
                    timeout.Token.Register(() => End(JobState.Failed, $"Job stopped: it ran longer than its maximum executing delay ({maxExecutingDelay})."));
                    timeout.CancelAfter(maxExecutingDelay);
                }
            }

            public int Id { get; }

            public double PercentProgress { get; private set; }

            public JobStatus Status => new(Id, State);

            public JobState State
            {
                get
                {
                    _ = HasExited;
                    return state;
                }
            }

            public bool HasExited
            {
                get
                {
                    if (!process.HasExited)
                    {
                        return false;
                    }

                    // Waiting again lets the asynchronous reads deliver the last lines.
                    process.WaitForExit();
                    lock (output)
                    {
                        if (state == JobState.Running)
                        {
                            state = process.ExitCode == 0 ? JobState.Finished : JobState.Failed;
                            timeout.Dispose();
                        }
                    }

                    return true;
                }
            }

            public string Output
            {
                get
                {
                    lock (output)
                    {
                        return output.ToString();
                    }
                }
            }

            /// <summary>Kills the program if it still runs and ends the job in the state.</summary>
            public void End(JobState endState, string message)
            {
                lock (output)
                {
                    if (state != JobState.Running || process.HasExited)
                    {
                        return;
                    }

                    state = endState;
                    output.AppendLine(message);
                    process.Kill(true);
                }

                process.WaitForExit();
            }

            private void Append(string line)
            {
                if (line == null)
                {
                    return;
                }

                var match = ProgressLine.Match(line);
                if (match.Success)
                {
                    PercentProgress = double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
                }

                lock (output)
                {
                    output.AppendLine(line);
                }
            }
        }
    }
}
