/*
 * Test helpers that run lpstat to list a queue's completed job ids and read a job's spooled data
 * file.
 */
using System.Diagnostics;

namespace tests;

/// <summary>
/// Reads the CUPS queues that stubs/printers.sh adds.
/// </summary>
public static class Cups
{
    public static List<int> CompletedJobs(string queue)
    {
        var lpstat = Process.Start(new ProcessStartInfo("lpstat", $"-W completed -o {queue}") { UseShellExecute = false, RedirectStandardOutput = true });
        var lines = lpstat.StandardOutput.ReadToEnd().Split('\n');
        lpstat.WaitForExit();
        // A line such as "Labels-12 user ..." yields 12, the text between the dash and the first
        // space.
        return lines.Where(l => l.StartsWith(queue + "-"))
            .Select(l => int.Parse(l.Substring(queue.Length + 1).Split(' ')[0])).ToList();
    }

    public static byte[] SpooledData(int job) => File.ReadAllBytes($"/var/spool/cups/d{job:00000}-001");
}
