// STAND-IN: not the Windows printer queries. This helper answers the stand-in System.Management
// and System.Printing types from the CUPS print host, by running CUPS's command-line tools
// (lpstat, lpoptions) in the C locale and reading their output.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace PrinterQueries
{
    /// <summary>
    /// One CUPS queue as the CUPS tools report it.
    /// </summary>
    internal class CupsQueue
    {
        public string Name;

        /// <summary>
        /// False when the queue is stopped (printer-state 5, after cupsdisable).
        /// </summary>
        public bool Enabled;

        /// <summary>
        /// False after cupsreject.
        /// </summary>
        public bool Accepting;

        /// <summary>
        /// printer-state-reasons without the -report, -warning and -error suffixes; empty for "none".
        /// </summary>
        public List<string> Reasons = new List<string>();
    }

    internal static class CupsQueues
    {
        private const int ToolTimeoutMs = 10000;

        /// <summary>
        /// Lists every queue of the CUPS scheduler. The names come from "lpstat -p"; each queue's
        /// state, accepting flag and reasons from "lpoptions -p NAME", which prints them as
        /// key=value pairs. Throws when the scheduler cannot be asked.
        /// </summary>
        public static List<CupsQueue> List()
        {
            List<CupsQueue> queues = new List<CupsQueue>();
            string error;
            int exitCode;
            string output = Run("lpstat", "-p", out error, out exitCode);

            if (exitCode != 0)
            {
                // An empty scheduler answers "No destinations added." and is not an error.
                if (error.IndexOf("No destinations", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return queues;
                }
                throw new InvalidOperationException("lpstat -p failed (exit " + exitCode + "): " + error.Trim());
            }

            // Each queue starts a line "printer NAME ..."; continuation lines start with a tab.
            // Queue names cannot hold spaces.
            foreach (string line in output.Split('\n'))
            {
                if (!line.StartsWith("printer ", StringComparison.Ordinal))
                {
                    continue;
                }
                string rest = line.Substring("printer ".Length);
                int space = rest.IndexOf(' ');
                string name = space < 0 ? rest.Trim() : rest.Substring(0, space);
                if (name.Length > 0)
                {
                    queues.Add(Read(name));
                }
            }
            return queues;
        }

        private static CupsQueue Read(string name)
        {
            string error;
            int exitCode;
            string output = Run("lpoptions", "-p \"" + name + "\"", out error, out exitCode);
            if (exitCode != 0)
            {
                throw new InvalidOperationException("lpoptions -p " + name + " failed (exit " + exitCode + "): " + error.Trim());
            }

            Dictionary<string, string> options = ParseOptions(output);
            string state;
            string accepting;
            string reasons;

            // printer-state is 3 idle, 4 processing, 5 stopped.
            if (!options.TryGetValue("printer-state", out state)
                || !options.TryGetValue("printer-is-accepting-jobs", out accepting))
            {
                throw new InvalidOperationException("lpoptions -p " + name + " gave no printer state: " + output.Trim());
            }

            CupsQueue queue = new CupsQueue();
            queue.Name = name;
            queue.Enabled = state.Trim() != "5";
            queue.Accepting = string.Equals(accepting.Trim(), "true", StringComparison.OrdinalIgnoreCase);

            if (options.TryGetValue("printer-state-reasons", out reasons))
            {
                foreach (string reason in reasons.Split(','))
                {
                    string plain = StripSeverity(reason.Trim().ToLowerInvariant());
                    if (plain.Length > 0 && plain != "none")
                    {
                        queue.Reasons.Add(plain);
                    }
                }
            }
            return queue;
        }

        private static string StripSeverity(string reason)
        {
            foreach (string suffix in new[] { "-report", "-warning", "-error" })
            {
                if (reason.EndsWith(suffix, StringComparison.Ordinal))
                {
                    return reason.Substring(0, reason.Length - suffix.Length);
                }
            }
            return reason;
        }

        /// <summary>
        /// Splits lpoptions' output into key=value pairs. Pairs are separated by spaces; a value
        /// with spaces is quoted ('...' or "...") and a backslash escapes the next character.
        /// A key without "=" gets an empty value.
        /// </summary>
        private static Dictionary<string, string> ParseOptions(string text)
        {
            Dictionary<string, string> options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            StringBuilder token = new StringBuilder();
            char quote = '\0';
            bool inToken = false;

            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];

                if (c == '\\' && i + 1 < text.Length)
                {
                    token.Append(text[++i]);
                    inToken = true;
                }
                else if (quote != '\0')
                {
                    if (c == quote)
                    {
                        quote = '\0';
                    }
                    else
                    {
                        token.Append(c);
                    }
                }
                else if (c == '\'' || c == '"')
                {
                    quote = c;
                    inToken = true;
                }
                else if (char.IsWhiteSpace(c))
                {
                    if (inToken)
                    {
                        AddPair(options, token.ToString());
                        token.Length = 0;
                        inToken = false;
                    }
                }
                else
                {
                    token.Append(c);
                    inToken = true;
                }
            }
            if (inToken)
            {
                AddPair(options, token.ToString());
            }
            return options;
        }

        private static void AddPair(Dictionary<string, string> options, string pair)
        {
            int equals = pair.IndexOf('=');
            if (equals < 0)
            {
                options[pair] = "";
            }
            else
            {
                options[pair.Substring(0, equals)] = pair.Substring(equals + 1);
            }
        }

        /// <summary>
        /// Runs a CUPS tool in the C locale and returns its standard output. A tool that does not
        /// end within ten seconds is killed and counts as a failure.
        /// </summary>
        private static string Run(string tool, string arguments, out string error, out int exitCode)
        {
            ProcessStartInfo info = new ProcessStartInfo(tool, arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.CreateNoWindow = true;
            info.EnvironmentVariables["LANG"] = "C";
            info.EnvironmentVariables["LC_ALL"] = "C";
            info.EnvironmentVariables.Remove("LANGUAGE");

            using (Process process = Process.Start(info))
            {
                var outputTask = process.StandardOutput.ReadToEndAsync();
                var errorTask = process.StandardError.ReadToEndAsync();

                if (!process.WaitForExit(ToolTimeoutMs))
                {
                    try
                    {
                        process.Kill();
                    }
                    catch (InvalidOperationException)
                    {
                    }
                    throw new TimeoutException(tool + " " + arguments + " did not answer within " + (ToolTimeoutMs / 1000) + " s");
                }
                process.WaitForExit();

                error = errorTask.Result;
                exitCode = process.ExitCode;
                return outputTask.Result;
            }
        }
    }
}
