/*
 * Runs the built Grimoire program as a separate dotnet process from a temporary folder three
 * levels below a copy of the sample file. It then checks the exit code and standard output: a
 * header, seven result lines identified by their first word, and the ids two of them end with.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Grimoire
{
    public sealed class ProgramTests
    {
        [Fact]
        public void RunFindsTheIdsOfTheSampleThreeFoldersUp()
        {
            var root = Directory.CreateTempSubdirectory().FullName;
            var sample = Path.Combine(AppContext.BaseDirectory, "../../../../../src/Burn Notice.2919.tv.json");
            File.Copy(sample, Path.Combine(root, "Burn Notice.2919.tv.json"));
            var start = new ProcessStartInfo("dotnet", new[] { Path.Combine(AppContext.BaseDirectory, "Grimoire.dll") })
            {
                WorkingDirectory = Directory.CreateDirectory(Path.Combine(root, "a/b/c")).FullName,
                RedirectStandardOutput = true,
            };
            using var process = Process.Start(start);
            // Reading all output before WaitForExit keeps a full pipe from blocking the child;
            // empty lines are dropped, so indexes count non-empty lines only.
            var lines = process.StandardOutput.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries);
            process.WaitForExit();

            Assert.Equal(0, process.ExitCode);
            Assert.Equal("Performance of StrupleTextReader", lines[0]);
            Assert.Equal(new[] { "Read()", "SkipSubtree()", "ParseSubtree()", "SkipToField(\"id\")", "SkipToField(\"id\",searchDescendants:",
                "SkipToField(\"id\")/parse", "SkipToField(\"id\",searchDescendants:" }, lines.Skip(1).Select(line => line.Split(' ')[0]));
            Assert.EndsWith("\t2919", lines[6]);
            Assert.EndsWith("\t1215", lines[7]);
        }
    }
}
