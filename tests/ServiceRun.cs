using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

/// <summary>
/// One run of the service under mono-service in a fresh install folder laid out by run-service.sh.
/// Dispose ends the service and every server process it left.
/// </summary>
public sealed class ServiceRun : IDisposable
{
    public static readonly String Repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
    public readonly String Root = Path.Combine(Path.GetTempPath(), "transserver-" + Guid.NewGuid().ToString("N"));
    readonly Process service;

    /// <param name="scripts">file name and text of scripts laid into ROOT/bin over the stand-ins</param>
    public ServiceRun(Dictionary<String, String> environment = null, Dictionary<String, String> scripts = null)
    {
        String arguments = "run-service.sh " + Root;
        foreach (KeyValuePair<String, String> script in scripts ?? new Dictionary<String, String>())
        {
            String path = Path.Combine(Root + "-scripts", script.Key);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, script.Value);
            arguments += " " + path;
        }
        ProcessStartInfo start = new ProcessStartInfo("bash", arguments) { UseShellExecute = false, WorkingDirectory = Repo };
        foreach (KeyValuePair<String, String> variable in environment ?? new Dictionary<String, String>())
        {
            start.EnvironmentVariables[variable.Key] = variable.Value;
        }
        service = Process.Start(start);
    }

    public Boolean HasExited { get { return service.HasExited; } }

    public Int32 WaitForExit(Int32 seconds)
    {
        Assert(service.WaitForExit(seconds * 1000), "service still running after " + seconds + " s");
        return service.ExitCode;
    }

    /// <summary>SIGTERM, as the service manager's stop.</summary>
    public void Stop()
    {
        Process.Start("kill", service.Id.ToString()).WaitForExit();
    }

    /// <summary>Waits until the tagged processes number count, and the start poll has seen them.</summary>
    public void WaitForServer(Int32 count)
    {
        for (Int32 i = 0; i < 60 && Tagged().Count != count; i++) { Thread.Sleep(1000); }
        Assert(Tagged().Count == count, "tagged processes: " + String.Join(", ", Tagged().Values));
        Thread.Sleep(7000);
    }

    /// <summary>Event log entries in the order written.</summary>
    public String[] Events()
    {
        String folder = Path.Combine(Root, "eventlog/Application");
        return !Directory.Exists(folder) ? new String[0] : Directory.GetFiles(folder, "*.log")
            .OrderBy(file => Int32.Parse(Path.GetFileNameWithoutExtension(file))).Select(File.ReadAllText).ToArray();
    }

    /// <summary>pid to environment of every process whose environment holds the variable.</summary>
    public static Dictionary<Int32, String> Tagged(String variable = "ELY_ATS_PROCESS_UNIQUE_KEY=")
    {
        Dictionary<Int32, String> tagged = new Dictionary<Int32, String>();
        foreach (String directory in Directory.GetDirectories("/proc"))
        {
            Int32 pid;
            String environment = null;
            try
            {
                // Kernel threads, with no command line, would fail the read and make Mono warn.
                if (Int32.TryParse(Path.GetFileName(directory), out pid) && File.ReadAllText(directory + "/cmdline") != "")
                {
                    environment = File.ReadAllText(directory + "/environ");
                }
            }
            catch (Exception) { continue; }
            if (environment != null && environment.Split('\0').Any(entry => entry.StartsWith(variable))) { tagged[pid] = environment; }
        }
        return tagged;
    }

    /// <summary>Starts a server process by hand, as one left over from an earlier run.</summary>
    public static void StartLeftover(String key)
    {
        ProcessStartInfo start = new ProcessStartInfo("sleep", "600") { UseShellExecute = false };
        start.EnvironmentVariables["ELY_ATS_PROCESS_UNIQUE_KEY"] = key;
        Process.Start(start);
    }

    static void Assert(Boolean condition, String message)
    {
        if (!condition) { throw new Xunit.Sdk.XunitException(message); }
    }

    public void Dispose()
    {
        if (!service.HasExited) { service.Kill(); service.WaitForExit(); }
        foreach (Int32 pid in Tagged().Keys.Concat(Tagged("ELY_ATS_LAUNCHED_BY_SERVICE=").Keys))
        {
            try { Process.GetProcessById(pid).Kill(); } catch (Exception) { }
        }
        Directory.Delete(Root, true);
        if (Directory.Exists(Root + "-scripts")) { Directory.Delete(Root + "-scripts", true); }
    }
}
