#region Using Statements
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;
#endregion

namespace Model3D.Tests
{
    /// <summary>
    /// Starts the real program under the display (DISPLAY, e.g. from xvfb-run) and drives it with
    /// xdotool; the tests of one class run one at a time.
    /// </summary>
    public class ViewerTests
    {
        private static readonly string Folder = Path.GetDirectoryName(typeof(Game1).Assembly.Location);

        private static readonly string[] SampleModel = { "-game/Sample", "-type/Shapes", "-model/box" };

        private static Process Start(params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet") { WorkingDirectory = Path.GetTempPath(), RedirectStandardOutput = true, RedirectStandardError = true };
            info.ArgumentList.Add(Path.Combine(Folder, "Model3D.dll"));
            foreach (string arg in args)
            {
                info.ArgumentList.Add(arg);
            }
            return Process.Start(info);
        }

        private static string Xdotool(string args)
        {
            using (Process xdotool = Process.Start(new ProcessStartInfo("xdotool", args) { RedirectStandardOutput = true }))
            {
                string output = xdotool.StandardOutput.ReadToEnd().Trim();
                xdotool.WaitForExit();
                return output;
            }
        }

        /// <summary>
        /// MonoGame reads the keyboard once a frame, so a key is held for 0.3 s.
        /// </summary>
        private static void Hold(string key)
        {
            Xdotool("keydown " + key);
            Thread.Sleep(300);
            Xdotool("keyup " + key);
        }

        /// <summary>
        /// Runs job on the viewer started with args once its window shows, and ends it after.
        /// </summary>
        private static void WithViewer(Action<Process, string> job, params string[] args)
        {
            Process viewer = Start(args);
            try
            {
                string window = "";
                for (int i = 0; i < 100 && window == ""; i++)
                {
                    Thread.Sleep(200);
                    window = Xdotool("search --name \"^Model3D - \"");
                }
                Assert.NotEqual("", window);
                Xdotool("windowfocus " + window);
                Thread.Sleep(1000);
                job(viewer, window);
            }
            finally
            {
                if (!viewer.HasExited)
                {
                    viewer.Kill();
                }
                viewer.WaitForExit();
            }
        }

        private static void EscapeEnds(Process viewer)
        {
            Hold("Escape");
            Assert.True(viewer.WaitForExit(10000));
            Assert.Equal(0, viewer.ExitCode);
        }

        [Fact]
        public void OpensTheSampleModelAndEscapeEndsIt()
        {
            WithViewer((viewer, window) =>
            {
                Assert.Equal("Model3D - Sample\\Shapes\\box", Xdotool("getwindowname " + window));
                EscapeEnds(viewer);
            }, SampleModel);
        }

        [Theory]
        [InlineData("")]
        [InlineData("-bogus")]
        public void EndsAtOnceWithoutArgumentsOrWithOnlyAnUnknownOne(string args)
        {
            using (Process viewer = Start(args.Split(' ', StringSplitOptions.RemoveEmptyEntries)))
            {
                bool ended = viewer.WaitForExit(10000);
                if (!ended)
                {
                    viewer.Kill();
                }
                Assert.True(ended);
                Assert.Equal(0, viewer.ExitCode);
                Assert.DoesNotContain("Exception", viewer.StandardOutput.ReadToEnd() + viewer.StandardError.ReadToEnd());
            }
        }
    }
}
