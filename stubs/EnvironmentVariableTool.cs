// Stand-in for the server's k2dashboard/lib/EnvironmentVariableTool.exe, read from /proc.
// "process_with_environment_variable KEY" prints "<value>\t<pid>\t<image name>\r\n" for each live
// process whose environment holds KEY, and nothing at all when none does.
using System;
using System.IO;
using System.Text;

static class EnvironmentVariableTool
{
    static void Main(string[] args)
    {
        if (args.Length != 2 || args[0] != "process_with_environment_variable") { return; }
        String prefix = args[1] + "=";
        StringBuilder output = new StringBuilder();
        foreach (String directory in Directory.GetDirectories("/proc"))
        {
            Int32 pid;
            try
            {
                // Kernel threads and exited processes have an empty command line; skip them, and
                // processes that can't be read, before reading their environment.
                if (!Int32.TryParse(Path.GetFileName(directory), out pid) ||
                    File.ReadAllText(directory + "/cmdline").Length == 0) { continue; }
                foreach (String variable in File.ReadAllText(directory + "/environ").Split('\0'))
                {
                    if (variable.StartsWith(prefix, StringComparison.Ordinal))
                    {
                        output.Append(variable.Substring(prefix.Length) + "\t" + pid + "\t" + File.ReadAllText(directory + "/comm").Trim() + "\r\n");
                        break;
                    }
                }
            }
            catch (Exception) { }
        }
        Console.Write(output);
    }
}
