/*
 * Finds the IfcConvert executable and runs it as a child process to turn an IFC file into an OBJ
 * or XML file. GenerateOutput finds the executable again on each call, builds the command line and
 * waits up to TimeoutMs. It reports each failure by returning false and adding a line to the
 * caller's log, instead of throwing. TimeoutMs is static and can be set, so a change affects every
 * later run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace ClimateStudio.IFC
{
    public static class IfcConvertRunner
    {
        public const string ExecutableEnvVar = "CS_IFCCONVERT";

        /// <summary>
        /// The search order is the CS_IFCCONVERT environment variable, the vendored install path,
        /// the folder of the running assembly, and then /usr/local/bin on non-Windows systems. The
        /// first file that exists wins, and null means none was found. An override that names a
        /// missing file is skipped without any message.
        /// </summary>
        public static string ResolveExecutable()
        {
            bool isWin = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
            string exeName = isWin ? "IfcConvert.exe" : "IfcConvert";

            string envOverride = Environment.GetEnvironmentVariable(ExecutableEnvVar);
            if (!string.IsNullOrWhiteSpace(envOverride) && System.IO.File.Exists(envOverride))
            {
                return envOverride;
            }

            string vendorPath = ClimateStudio.IO.CS3Directories.IfcConvertExecutable;
            if (System.IO.File.Exists(vendorPath))
            {
                return vendorPath;
            }

            string assemblyDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            if (!string.IsNullOrEmpty(assemblyDir))
            {
                string localExe = System.IO.Path.Combine(assemblyDir, exeName);
                if (System.IO.File.Exists(localExe))
                {
                    return localExe;
                }
            }

            if (!isWin && System.IO.File.Exists("/usr/local/bin/IfcConvert"))
            {
                return "/usr/local/bin/IfcConvert";
            }

            return null;
        }

        /// <summary>
        /// The default is 300,000 ms, which is five minutes.
        /// </summary>
        public static int TimeoutMs { get; set; } = 5 * 60 * 1000;

        /// <summary>
        /// Runs IfcConvert to produce an <c>.obj</c> or <c>.xml</c> output at
        /// <paramref name="outputPath"/>. Returns false and appends a reason to
        /// <paramref name="log"/> when the executable is missing, the process can't
        /// start, exceeds <see cref="TimeoutMs"/>, exits non-zero, or produces no
        /// output file.
        /// </summary>
        public static bool GenerateOutput(string ifcPath, string outputPath, string format, IEnumerable<string> includeTypes, System.Text.StringBuilder log)
        {
            string exe = ResolveExecutable();
            if (exe == null)
            {
                log.AppendLine("IfcConvert executable not found (set CS_IFCCONVERT or install to " + ClimateStudio.IO.CS3Directories.IfcConvertExecutable + ").");
                return false;
            }

            var argBuilder = new System.Text.StringBuilder();
            // Both paths are quoted so that spaces survive. The -y switch is passed on every run.
            argBuilder.Append(QuoteArgument(ifcPath) + " " + QuoteArgument(outputPath) + " -y");
            // Only "obj" and "xml" add an id switch, and any other format string runs with
            // neither. The OBJ run names its groups by element GUID, which IfcObjParser uses as
            // its dictionary keys. The XML run uses STEP ids.
            if (format == "obj")
            {
                argBuilder.Append(" --use-element-guids");
            }
            else if (format == "xml")
            {
                argBuilder.Append(" --use-element-step-ids");
            }
            if (includeTypes != null && includeTypes.Any())
            {
                // Type names follow one --include+ entities switch, separated by spaces. For
                // example, IfcWall and IfcDoor give " --include+ entities IfcWall IfcDoor". A null
                // or empty list adds no filter.
                argBuilder.Append(" --include+ entities ").Append(string.Join(" ", includeTypes));
            }

            var startInfo = new System.Diagnostics.ProcessStartInfo
            {
                FileName = exe,
                Arguments = argBuilder.ToString(),
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            try
            {
                using (var proc = new System.Diagnostics.Process { StartInfo = startInfo })
                {
                    proc.Start();
                    // Both streams are read asynchronously before the wait starts. Otherwise a
                    // process that fills its output pipe could block while WaitForExit waits on
                    // it.
                    var stdoutTask = proc.StandardOutput.ReadToEndAsync();
                    var stderrTask = proc.StandardError.ReadToEndAsync();

                    if (!proc.WaitForExit(TimeoutMs))
                    {
                        // HasExited is checked again because the process may finish between the
                        // timeout and the kill.
                        if (!proc.HasExited) proc.Kill();
                        log.AppendLine($"IfcConvert {format} timed out after {TimeoutMs} ms.");
                        return false;
                    }

                    // Waiting for the readers makes sure stderr is complete before it is copied
                    // into the log.
                    System.Threading.Tasks.Task.WaitAll(stdoutTask, stderrTask);

                    if (proc.ExitCode != 0)
                    {
                        log.AppendLine($"IfcConvert {format} exited {proc.ExitCode}: {stderrTask.Result}");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures to start, and exceptions from the wait or the kill, end up here. By
                // then the using block has already disposed of the process.
                log.AppendLine("IfcConvert " + format + " failed to launch: " + ex.Message);
                return false;
            }

            // A zero exit code alone is not enough; the output file must also exist.
            if (!System.IO.File.Exists(outputPath))
            {
                log.AppendLine("IfcConvert " + format + " produced no output at " + outputPath + ".");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each embedded quote gets a backslash, so a"b becomes "a\"b". A null value becomes an
        /// empty quoted argument.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            string escaped = (value ?? string.Empty).Replace("\"", "\\\"");
            return "\"" + escaped + "\"";
        }
    }
}
