using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Management;
using System.Text.RegularExpressions;

namespace Elysium.TransServer.Service
{
	/// <summary>
	/// Finds ruby processes whose command line contains the service script start command, as a
	/// second sweep beside the environment-variable tool.
	/// </summary>
	internal static class ElysiumTransServerServiceRb
	{
		public static void KillAll()
		{
            foreach (int pid in GetProcessIds())
			{
                PidProcessMonitor.KillSafelyWithEventLogging(pid);
			}
		}

        public static Int32[] GetProcessIds()
        {
            Int32[] pids = new Int32[0];
            // One searcher is reused; its query string is replaced for each process id before Get
            // runs.
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher())
            {
                foreach (Process process in Process.GetProcessesByName("ruby"))
                {
                    searcher.Query.QueryString = "SELECT * FROM Win32_Process WHERE ProcessId = " + process.Id;
                    using (ManagementObjectCollection managementObjects = searcher.Get())
                    {
                        foreach (ManagementObject managementObject in managementObjects)
                        {
                            // IsMatch looks anywhere in the command line, so extra text or arguments
                            // around the start command still match. A command line that can't be
                            // read is null and matches nothing.
                            if (Regex.IsMatch(Convert.ToString(managementObject["CommandLine"]), "ruby ElysiumTransServerService.rb start"))
                            {
                                // The array grows by one per match and starts empty, so callers get an
                                // empty array, never null, when nothing matches.
                                Array.Resize(ref pids, pids.Length + 1);
                                pids[pids.Length - 1] = process.Id;
                            }
                        }
                    }
                    process.Dispose();
                }
            }
            return pids;
        }

		public static bool Exists()
		{
            return GetProcessIds().Length > 0;
		}
	}

    internal static class PidProcessMonitor
    {
        /// <summary>
        /// Failures are logged and never rethrown, so callers can sweep a whole pid list and retry.
        /// Process lookup and kill errors are warnings, anything else an error.
        /// </summary>
        public static void KillSafelyWithEventLogging(int pid)
        {
            try
            {
                using (Process process = Process.GetProcessById(pid))
                {
                    process.Kill();
                }
            }
            // Win32 error is "Access is denied" Access is denied comes when we try to kill a process which is not started by me or the administrator of the system.
            catch (Win32Exception ex)
            {
                TransServerEventLogger.Write("failed to kill process: " + ex.Message, EventLogEntryType.Warning);
            }
            // InvalidOperationException error is "Cannot process request because the process(pid) has exited.") 
            catch (InvalidOperationException ex)
            {
                TransServerEventLogger.Write("failed to kill process: " + ex.Message, EventLogEntryType.Warning);
            }
            catch (Exception ex)
            {
                TransServerEventLogger.Write("failed to kill process: " + ex.Message, EventLogEntryType.Error);
            }
        }
    }
}
