/*
 * Drives the whole service through ServiceRun: each test starts a run, waits either for the tagged
 * server processes or for the service to exit, then checks the exit code, the tagged processes
 * left in /proc and the event log entries. Settings supplies environment variables or replacement
 * scripts for a case. Disposing each run kills whatever tagged processes remain, so later tests
 * start from none.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

public class ServiceTests
{
    static Dictionary<String, String> Settings(params String[] pairs)
    {
        Dictionary<String, String> settings = new Dictionary<String, String>();
        // Reads the arguments as name, value pairs, so Settings("A", "1") gives {A: 1}; an odd
        // count throws on the last name, and a repeated name keeps its last value.
        for (Int32 i = 0; i < pairs.Length; i += 2) { settings[pairs[i]] = pairs[i + 1]; }
        return settings;
    }

    static String[] ServerParts()
    {
        // First always finds an entry, because Tagged returns only processes whose environment
        // holds this key; sorting makes the result independent of launch order.
        return ServiceRun.Tagged().Values.Select(environment => environment.Split('\0')
            .First(entry => entry.StartsWith("ELY_ATS_PROCESS_UNIQUE_KEY="))).OrderBy(entry => entry).ToArray();
    }

    [Fact]
    public void StartLaunchesEveryPartAndKeepsRunning()
    {
        using (ServiceRun run = new ServiceRun())
        {
            run.WaitForServer(10);
            Assert.False(run.HasExited);
            // Ten parts are expected: two Apache, two Kloggr and three for each of the Rails ports
            // 3000 and 3001.
            Assert.Equal(new[] { "Apache", "Apache", "Kloggr", "Kloggr", "Rails 3000", "Rails 3000", "Rails 3000", "Rails 3001", "Rails 3001", "Rails 3001" },
                ServerParts().Select(entry => entry.Substring("ELY_ATS_PROCESS_UNIQUE_KEY=".Length)));
            // Each /proc environ entry ends in a NUL, so adding one in front lets the first
            // variable match the NUL-bounded pattern too.
            Assert.All(ServiceRun.Tagged().Values, environment => Assert.Contains("\0ELY_ATS_LAUNCHED_BY_SERVICE=1\0", "\0" + environment));
        }
    }

    [Fact]
    public void StopEndsTheServerAndExitsZero()
    {
        using (ServiceRun run = new ServiceRun())
        {
            run.WaitForServer(10);
            run.Stop();
            Assert.Equal(0, run.WaitForExit(60));
            Assert.Empty(ServiceRun.Tagged());
        }
    }

    [Fact]
    public void LeftoversBlockStartUnlessForced()
    {
        // The leftover carries the Kloggr key, and the one-second wait for remaining processes
        // makes the service give up with exit code 1, event 819, and the leftover still alive.
        ServiceRun.StartLeftover("Kloggr");
        using (ServiceRun run = new ServiceRun(Settings("ELY_ATS_SERVICE_REMAIN_PROCESS_TIMEOUT", "1")))
        {
            Assert.Equal(1, run.WaitForExit(60));
            Assert.Single(ServiceRun.Tagged());
            String entry = Assert.Single(run.Events());
            Assert.Contains("InstanceID: 819", entry);
            Assert.Contains("timeout to check remaining TransServer processes before start", entry);
        }
        // The first run's Dispose killed the earlier leftover, so a new one is started; with a
        // forced start it stays, giving the ten parts plus one.
        ServiceRun.StartLeftover("Kloggr");
        using (ServiceRun run = new ServiceRun(Settings("ELY_ATS_START_FORCIBLY", "1")))
        {
            run.WaitForServer(11);
            Assert.False(run.HasExited);
        }
    }

    [Fact]
    public void StartScriptThatEndsEarlyFailsTheStart()
    {
        // This script exits at once without launching any part, so the start fails with event 819.
        using (ServiceRun run = new ServiceRun(scripts: Settings("start-transserver.bat", "#!/bin/sh\nexit 0\n")))
        {
            Assert.Equal(1, run.WaitForExit(60));
            String entry = Assert.Single(run.Events());
            Assert.Contains("InstanceID: 819", entry);
            Assert.Contains("fail to launch", entry);
        }
    }

    /// <summary>
    /// A failed start or stop must log the failure (819), then the start and end of the kill sweep
    /// (818 twice), in that order, and leave no tagged process.
    /// </summary>
    static void AssertKillSweep(String[] events, String failure)
    {
        Assert.Equal(3, events.Length);
        Assert.Contains("InstanceID: 819", events[0]);
        Assert.Contains(failure, events[0]);
        Assert.Contains("InstanceID: 818", events[1]);
        Assert.Contains("start killing process for", events[1]);
        Assert.Contains("InstanceID: 818", events[2]);
        Assert.Contains("finish killing process for", events[2]);
        Assert.Empty(ServiceRun.Tagged());
    }

    [Fact]
    public void LaunchTimeoutNamesTheMissingPartAndKillsTheRest()
    {
        // Apache never starts; a launcher process that only the command-line sweep finds runs instead.
        String start = File.ReadAllText(Path.Combine(ServiceRun.Repo, "stubs/start-transserver.bat")).Replace("launch Apache httpd.exe 2",
            "cp /bin/sh ruby; echo 'while :; do sleep 1; done' > ElysiumTransServerService.rb; ./ruby ElysiumTransServerService.rb start &");
        using (ServiceRun run = new ServiceRun(Settings("ELY_ATS_SERVICE_START_PROCESS_TIMEOUT", "1"), Settings("start-transserver.bat", start)))
        {
            Assert.Equal(1, run.WaitForExit(120));
            // Apache is the only part never launched, so it alone is named as missing.
            AssertKillSweep(run.Events(), "could not launch\r\n Apache\0");
            // The shell copied as ruby carries no key, so this proves the sweep also kills the
            // launcher found by its command line.
            Assert.Empty(Process.GetProcessesByName("ruby"));
        }
    }

    [Fact]
    public void StopTimeoutKillsTheServer()
    {
        // This stop script does nothing, so the server never ends on its own and the one-second
        // stop wait runs into the kill sweep.
        using (ServiceRun run = new ServiceRun(Settings("ELY_ATS_SERVICE_STOP_WAITING_TIMEOUT", "1"), Settings("stop-transserver.bat", "#!/bin/sh\n")))
        {
            run.WaitForServer(10);
            run.Stop();
            Assert.Equal(1, run.WaitForExit(120));
            AssertKillSweep(run.Events(), "timeout to finish");
        }
    }
}
