/*
 * Finds the TransServer processes by running an external tool and reading its output as lines of
 * tab-separated fields. Refresh runs the tool and stores that output, and every other method reads
 * only the stored copy, so Refresh must come first and each answer reflects the last Refresh. The
 * Rails check expects one process group per balancer member, on consecutive ports.
 */
using System;
using System.Diagnostics;

namespace Elysium.TransServer.Service
{
    class EnvironmentVariableProcessMonitor
    {
        private const string environmentVariableToolMode = "process_with_environment_variable";
        private const string environmentVariableKey = "ELY_ATS_PROCESS_UNIQUE_KEY";
        /// <summary>
        /// The path is resolved against the service's base directory, so the tool must be in
        /// k2dashboard\lib under that directory's parent.
        /// </summary>
        private string environmentVariableTool = AppDomain.CurrentDomain.BaseDirectory + "..\\k2dashboard\\lib\\EnvironmentVariableTool.exe";

        private const Boolean processUseShellExecute = false;
        private const Boolean processRedirectStandardOutput = true;
        private const Boolean processRedirectStandardInput = true;

        String _resultStdOut;
        String[] _resultStdOutArray;

        Int32 balancerMemberStartPort;
        Int32 balancerMemberNum;

        public EnvironmentVariableProcessMonitor(Int32 balancerPort, Int32 balancerNum)
        {
            balancerMemberStartPort = balancerPort;
            balancerMemberNum = balancerNum;
        }

        public void Refresh()
        {
            Process p = new Process();
            p.StartInfo.FileName = environmentVariableTool;
            p.StartInfo.Arguments = environmentVariableToolMode + " " + environmentVariableKey;
            p.StartInfo.UseShellExecute = processUseShellExecute;
            p.StartInfo.RedirectStandardOutput = processRedirectStandardOutput;
            p.StartInfo.RedirectStandardInput = processRedirectStandardInput;
            p.Start();
            // ReadToEnd blocks until the tool closes its output, so the whole output is read
            // before the handles are closed and disposed.
            _resultStdOut = p.StandardOutput.ReadToEnd();
            p.StandardInput.Close();
            p.StandardOutput.Close();
            p.Dispose();
            String[] delimiters = { "\r\n" };
            // A trailing newline leaves an empty last element, which the methods below skip or
            // never match.
            _resultStdOutArray = _resultStdOut.Split(delimiters, StringSplitOptions.None);
        }

        public bool IsAllProcessesRunning()
        {
            return IsProcessRunning("Kloggr", "ruby.exe", 2) &&
                   IsRailsProcessRunning() &&
                   IsProcessRunning("Apache", "httpd.exe", 2);
        }

        public bool IsNoProcessesRunning()
        {
            // Only an output with no text at all counts as nothing running; even a single blank
            // line makes this false.
            return String.IsNullOrEmpty(_resultStdOut);
        }

        public void KillAllProcesses()
        {
            foreach (String resultLine in _resultStdOutArray)
            {
                if (!String.IsNullOrEmpty(resultLine))
                {
                    // The second tab field is taken as the process id, so a line with fewer fields
                    // or a non-numeric id throws here.
                    PidProcessMonitor.KillSafelyWithEventLogging(Int32.Parse(resultLine.Split('\t')[1]));
                }
            }
        }

        public Boolean IsProcessRunning(String processName, String exeName, Int32 count = 2)
        {
            Int32 accessCount = 0;
            foreach (String resultLine in _resultStdOutArray)
            {
                String[] lineData = resultLine.Split('\t');
                // A field must equal each name exactly, not just contain it, and each matching
                // line counts once.
                if ((Array.IndexOf(lineData, processName) >= 0) &&
                    (Array.IndexOf(lineData, exeName) >= 0)) { accessCount++; }
            }
            return (accessCount >= count);
        }

        public Boolean IsRailsProcessRunning()
        {
            Boolean isAllProcessesForRailsExist = true;
            for (Int32 i = 0; i < balancerMemberNum; i++)
            {
                // With start port 3000 and 2 members, this needs at least 3 lines each for "Rails
                // 3000" and "Rails 3001". With 0 members it returns true.
                isAllProcessesForRailsExist = isAllProcessesForRailsExist && IsProcessRunning("Rails " + (balancerMemberStartPort + i), "ruby.exe", 3);
            }
            return isAllProcessesForRailsExist;
        }
    }
}
