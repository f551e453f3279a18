using System;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;

namespace GallaVik.Tests
{
    /// <summary>
    /// Runs the external tools the tests check the files with.
    /// </summary>
    public static class Tools
    {
        public static string Run(string command, params string[] arguments)
        {
            var startInfo = new ProcessStartInfo(command) { RedirectStandardOutput = true, RedirectStandardError = true };
            arguments.ToList().ForEach(startInfo.ArgumentList.Add);
            using Process process = Process.Start(startInfo);
            var error = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            if (!process.WaitForExit(30000))
            {
                process.Kill();
                throw new TimeoutException(command + " did not finish");
            }
            // mkvmerge exits with 1 for warnings only.
            if (process.ExitCode > 1)
            {
                throw new InvalidOperationException($"{command} exited with {process.ExitCode}: {output} {error.Result}");
            }
            return output;
        }

        /// <summary>
        /// The tracks mkvmerge finds in a file, as "type codec" strings.
        /// </summary>
        public static string[] MkvmergeTracks(string file, out JsonElement identification)
        {
            identification = JsonDocument.Parse(Run("mkvmerge", "-J", file)).RootElement;
            return identification.GetProperty("tracks").EnumerateArray()
                .Select(track => track.GetProperty("type").GetString() + " " + track.GetProperty("codec").GetString()).ToArray();
        }
    }
}
