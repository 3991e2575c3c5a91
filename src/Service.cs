/*
 * Runs the TransServer as a Windows service whose start and stop hand off to batch files and then
 * poll the process monitor. OnStart reports a long pending state, waits for leftover processes to
 * disappear, launches start-transserver.bat and waits until every process group is up. OnStop
 * launches stop-transserver.bat and waits until none remain. When a wait times out, both methods
 * kill every tracked process, log the outcome and end the host process with exit code 1. WaitUntil
 * drives every wait, and the balancer settings come from k2server.ini through GetK2serverIniValue.
 */
using System;
using System.ServiceProcess;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Elysium.TransServer.Service
{
    public partial class Service : ServiceBase
    {
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool SetServiceStatus(IntPtr handle, ref ServiceStatus serviceStatus);

        [DllImport("kernel32.dll")]
        private static extern int GetPrivateProfileString(String lpApplicationName, String lpKeyName, String lpDefault, StringBuilder lpReturnedstring, Int32 nSize, String lpFileName);

        /// <summary>
        /// A kill round repeats every 30 s for up to 120 s; checks for leftover or launched
        /// processes repeat every 5 s.
        /// </summary>
        private TimeSpan timeoutToKillProcesses = TimeSpan.FromSeconds(120);
        private Int32 durationToKillProcesses = 30000;
        private Int32 durationToCheckExistingProcesses = 5000;

        /// <summary>
        /// Replaces the designer's fixed name with the assembly title, which TransServerEventLogger
        /// also uses as its event source.
        /// </summary>
        public Service()
        {
            InitializeComponent();
            eventLog.Source = Version.serviceName;
            ServiceName = Version.serviceName;
        }

        protected override void OnStart(string[] args)
        {
            // attention
            // Whether service start succeeds or not, if OnStart returns within 30 seconds, service become Running status anyway
            // So if you want to indicate service state as Starting during service start, 
            //  OnStart must not return within 30 seconds, otherwise just wait SERVICE_RUNNING  state
            //  we set as 600,000 millisec (10mins) 

            ServiceStatus serviceStatus = new ServiceStatus();
            serviceStatus.dwCurrentState = ServiceState.SERVICE_START_PENDING;
            serviceStatus.dwCheckPoint = 1;
            serviceStatus.dwWaitHint = 600*1000;
            SetServiceStatus(ServiceHandle, ref serviceStatus);

            // Seconds to wait for leftover processes, 300 when unset; a non-numeric value throws a
            // FormatException.
            TimeSpan timeoutToStart = TimeSpan.FromSeconds(Int32.Parse(System.Environment.GetEnvironmentVariable("ELY_ATS_SERVICE_REMAIN_PROCESS_TIMEOUT") ?? "300"));

            // A missing key comes back as an empty string, which Int32.Parse rejects.
            Int32 balancerMemberStartPort = Int32.Parse(GetK2serverIniValue("K2dashboard", "BalancerMemberStartPort"));
            Int32 balancerMemberNum = Int32.Parse(GetK2serverIniValue("K2dashboard", "BalancerMemberNum"));
            EnvironmentVariableProcessMonitor evProcessMonitor = new EnvironmentVariableProcessMonitor(balancerMemberStartPort, balancerMemberNum);

            // Setting ELY_ATS_START_FORCIBLY to 1 skips this check; otherwise start is abandoned
            // if processes from an earlier run are still there after the timeout.
            if (Environment.GetEnvironmentVariable("ELY_ATS_START_FORCIBLY") != "1" &&
                !WaitUntil(() => { evProcessMonitor.Refresh(); return evProcessMonitor.IsNoProcessesRunning(); }, timeoutToStart, durationToCheckExistingProcesses))
            {
                TransServerEventLogger.Write("timeout to check remaining TransServer processes before start", EventLogEntryType.Error);
                // Exit ends the host process at once, so OnStart never returns.
                System.Environment.Exit(1);
            }

            TimeSpan timeoutToLaunch = TimeSpan.FromSeconds(Int32.Parse(System.Environment.GetEnvironmentVariable("ELY_ATS_SERVICE_START_PROCESS_TIMEOUT") ?? "600"));
            // Set in this process's environment so the batch file started next inherits it; OnStop
            // sets it to 0 before running the stop script.
            Environment.SetEnvironmentVariable("ELY_ATS_LAUNCHED_BY_SERVICE", "1", EnvironmentVariableTarget.Process);
            Process proc = new Process();
            proc.StartInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + @"\start-transserver.bat";
            proc.Start();
            // Polling also ends when the batch file exits, so a script that fails quickly is
            // noticed before the timeout; that exit is judged after the wait.
            if (!WaitUntil(() => { evProcessMonitor.Refresh(); return evProcessMonitor.IsAllProcessesRunning() || proc.HasExited; }, timeoutToLaunch, durationToCheckExistingProcesses))
            {
                String eventLogMessage = "timeout to launch Elysium 3DxSUITE TransServer Service: could not launch";
                // These checks use the output from the last poll and name each group that was
                // still missing.
                if (!evProcessMonitor.IsProcessRunning("Kloggr", "ruby.exe", 2))
                {
                    eventLogMessage += "\r\n Kloggr";
                }
                if (!evProcessMonitor.IsRailsProcessRunning())
                {
                    eventLogMessage += "\r\n Rails";
                }
                if (!evProcessMonitor.IsProcessRunning("Apache", "httpd.exe", 2))
                {
                    eventLogMessage += "\r\n Apache";
                }
                TransServerEventLogger.Write(eventLogMessage, EventLogEntryType.Error);
                
                TransServerEventLogger.Write("start killing process for Elysium 3DxSUITE TransServer Service", EventLogEntryType.Warning);
                // Each round refreshes, kills every process the tool reports and each matching
                // ruby process, then checks that both sets are gone; with a 120 s limit and 30 s
                // pauses this allows about five rounds.
                if (WaitUntil(() => 
                                { 
                                    evProcessMonitor.Refresh(); 
                                    evProcessMonitor.KillAllProcesses();
                                    ElysiumTransServerServiceRb.KillAll();
                                    return evProcessMonitor.IsNoProcessesRunning() 
                                            && !ElysiumTransServerServiceRb.Exists(); },
                              timeoutToKillProcesses, durationToKillProcesses))
                {
                    TransServerEventLogger.Write("finish killing process for Elysium 3DxSUITE TransServer Service", EventLogEntryType.Warning);
                }
                else
                {
                    TransServerEventLogger.Write("remain existing process. confirm eventlog", EventLogEntryType.Error);
                }
                System.Environment.Exit(1);
            }
            // Reached after a successful wait; if the batch file has exited, the launch is logged
            // as failed, whatever the process check returned.
            if (proc.HasExited)
            {
                TransServerEventLogger.Write("fail to launch Elysium 3DxSUITE TransServer Service", EventLogEntryType.Error);
                System.Environment.Exit(1);
            }
        }

        protected override void OnStop()
        {
            ServiceStatus serviceStatus = new ServiceStatus();
            serviceStatus.dwCurrentState = ServiceState.SERVICE_STOP_PENDING;
            serviceStatus.dwCheckPoint = 1;
            serviceStatus.dwWaitHint = 600 * 1000;
            SetServiceStatus(ServiceHandle, ref serviceStatus);

            System.Environment.SetEnvironmentVariable("ELY_ATS_LAUNCHED_BY_SERVICE", "0", System.EnvironmentVariableTarget.Process);
            // The stop script is started without waiting for it; the poll below decides when
            // stopping is done.
            Process.Start(AppDomain.CurrentDomain.BaseDirectory + @"\stop-transserver.bat");

            // Seconds to wait for all processes to end, 600 when unset.
            TimeSpan timeoutToStop = TimeSpan.FromSeconds(Int32.Parse(System.Environment.GetEnvironmentVariable("ELY_ATS_SERVICE_STOP_WAITING_TIMEOUT") ?? "600"));

            Int32 balancerMemberStartPort = Int32.Parse(GetK2serverIniValue("K2dashboard", "BalancerMemberStartPort"));
            Int32 balancerMemberNum = Int32.Parse(GetK2serverIniValue("K2dashboard", "BalancerMemberNum"));
            EnvironmentVariableProcessMonitor evProcessMonitor = new EnvironmentVariableProcessMonitor(balancerMemberStartPort, balancerMemberNum);

            if (!WaitUntil(() => { evProcessMonitor.Refresh(); return evProcessMonitor.IsNoProcessesRunning(); }, timeoutToStop, durationToCheckExistingProcesses))
            {
                TransServerEventLogger.Write("timeout to finish Elysium 3DxSUITE TransServer Service", EventLogEntryType.Error);
                TransServerEventLogger.Write("start killing process for Elysium 3DxSUITE TransServer Service", EventLogEntryType.Warning);
                // The same kill rounds as in OnStart run here, and the process exits with code 1
                // whether or not they succeed.
                if (WaitUntil(() => 
                                { 
                                    evProcessMonitor.Refresh(); 
                                    evProcessMonitor.KillAllProcesses();
                                    ElysiumTransServerServiceRb.KillAll();
                                    return evProcessMonitor.IsNoProcessesRunning() 
                                            && !ElysiumTransServerServiceRb.Exists(); },
                              timeoutToKillProcesses, durationToKillProcesses))
                {
                    TransServerEventLogger.Write("finish killing process for Elysium 3DxSUITE TransServer Service", EventLogEntryType.Warning);
                }
                else
                {
                    TransServerEventLogger.Write("remain existing process. confirm eventlog", EventLogEntryType.Error);
                }
                System.Environment.Exit(1);
            }
        }

        public String GetK2serverIniValue(String section, String key)
        {
            // GetPrivateProfileString cuts off values longer than the buffer, which holds 255
            // characters plus a terminator.
            StringBuilder retVal = new StringBuilder(256);
            // The ini file is in config under the parent of the service's base directory.
            String strFilePath = AppDomain.CurrentDomain.BaseDirectory + @"..\config\k2server.ini";
            // An absent section, key or file yields the empty default.
            GetPrivateProfileString(section, key, string.Empty, retVal, retVal.Capacity, strFilePath);
            return retVal.ToString();
        }

        /// <summary>
        /// The condition is checked first, then the clock, then the thread sleeps. So isFinished
        /// always runs at least once, and false comes back only after elapsed time exceeds timeOut.
        /// </summary>
        private Boolean WaitUntil(Func<bool> isFinished, TimeSpan timeOut, Int32 duration)
        {
            DateTime startTime = DateTime.Now;
            while (true)
            {
                if (isFinished()) { return true; }
                if ((DateTime.Now - startTime) > timeOut) { return false; }
                Thread.Sleep(duration);
            }
        }

        private void eventLog_EntryWritten(object sender, EntryWrittenEventArgs e)
        {

        }

        /// <summary>
        /// Attached to eventLog.EntryWritten in InitializeComponent; the handler does nothing.
        /// </summary>
        private void eventLog_EntryWritten_1(object sender, EntryWrittenEventArgs e)
        {

        }
    }
}

/// <summary>
/// The values match the Win32 service state codes passed to SetServiceStatus.
/// </summary>
public enum ServiceState
{
    SERVICE_STOPPED = 0x00000001,
    SERVICE_START_PENDING = 0x00000002,
    SERVICE_STOP_PENDING = 0x00000003,
    SERVICE_RUNNING = 0x00000004,
    SERVICE_CONTINUE_PENDING = 0x00000005,
    SERVICE_PAUSE_PENDING = 0x00000006,
    SERVICE_PAUSED = 0x00000007,
}

/// <summary>
/// The sequential layout mirrors the Win32 SERVICE_STATUS structure field for field, so it can be
/// passed by reference to SetServiceStatus; fields left unset stay 0.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct ServiceStatus
{
    public int dwServiceType;
    public ServiceState dwCurrentState;
    public int dwControlsAccepted;
    public int dwWin32ExitCode;
    public int dwServiceSpecificExitCode;
    public int dwCheckPoint;
    public int dwWaitHint;
}
