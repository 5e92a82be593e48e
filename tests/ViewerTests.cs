/*
 * Launches the built Model3D.dll as its own process, finds its window with xdotool and sends it
 * held keys. The results are judged by exit codes, by the window title, and by the PNG screenshots
 * the viewer saves when started with -ss. WithViewer owns each process's lifetime. TakeShot turns
 * a keypress into a bitmap, and ModelIn turns the bitmap into a horizontal extent and a pixel
 * count. The options test swaps the options.ini beside the build and puts the shipped copy back in
 * its finally block.
 */
#region Using Statements
using System;
using System.Diagnostics;
using System.Drawing;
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
        /// <summary>
        /// Model3D.dll, options.ini and the Images folder are all looked for next to the test
        /// assembly.
        /// </summary>
        private static readonly string Folder = Path.GetDirectoryName(typeof(Game1).Assembly.Location);

        private static readonly string[] SampleModel = { "-game/Sample", "-type/Shapes", "-model/box" };

        private static readonly string[] SampleModelWithShots = { "-game/Sample", "-type/Shapes", "-model/box", "-ss" };

        /// <summary>
        /// The shot path follows the -game, -type and -model values of the sample arguments.
        /// </summary>
        private static readonly string ShotFile = Path.Combine(Folder, "Images", "Sample", "Shapes", "box.png");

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
            // Output is read to the end before WaitForExit. A search that matches no window prints
            // nothing, so an empty string comes back.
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
                // Polls every 200 ms for at most 100 tries, about 20 s, for a window title
                // matching the regular expression ^Model3D - .
                for (int i = 0; i < 100 && window == ""; i++)
                {
                    Thread.Sleep(200);
                    window = Xdotool("search --name \"^Model3D - \"");
                }
                Assert.NotEqual("", window);
                // Keys that xdotool sends go to the focused window, and the viewer gets one more
                // second before the job runs.
                Xdotool("windowfocus " + window);
                Thread.Sleep(1000);
                job(viewer, window);
            }
            finally
            {
                // Kill runs only when the job did not already end the viewer, for example when an
                // assertion threw. WaitForExit then makes sure the process is gone before the next
                // test.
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
            // Escape must end the viewer within 10 s, and the viewer must report exit code 0.
            Assert.True(viewer.WaitForExit(10000));
            Assert.Equal(0, viewer.ExitCode);
        }

        /// <summary>
        /// Makes the Images/Sample/Shapes folder that the viewer saves into and removes an earlier
        /// shot.
        /// </summary>
        private static void ClearShot()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ShotFile));
            File.Delete(ShotFile);
        }

        /// <summary>
        /// Holds P and reads the viewer's own screenshot once it is no longer being written.
        /// </summary>
        private static Bitmap TakeShot()
        {
            // Removing the old file first means only a shot from this P press can satisfy the
            // wait.
            ClearShot();
            Hold("p");
            // Waits up to 50 tries of 200 ms, about 10 s, until the file exists and has not been
            // written for over a second, so a half-written PNG is not opened.
            for (int i = 0; i < 50 && !(File.Exists(ShotFile) && DateTime.Now - File.GetLastWriteTime(ShotFile) > TimeSpan.FromSeconds(1)); i++)
            {
                Thread.Sleep(200);
            }
            // Copying into a new Bitmap lets the one opened on the file be disposed, which
            // releases the file for the next ClearShot.
            using (Bitmap saved = new Bitmap(ShotFile))
            {
                return new Bitmap(saved);
            }
        }

        /// <summary>
        /// The leftmost and rightmost columns and the count of the pixels unlike the background,
        /// which is read at the top left corner.
        /// </summary>
        private static (int Left, int Right, int Area) ModelIn(Bitmap shot)
        {
            int background = shot.GetPixel(0, 0).ToArgb();
            (int Left, int Right, int Area) model = (shot.Width, -1, 0);
            // Left starts at Width and Right at -1, so a shot that is all background returns
            // (Width, -1, 0). If other pixels appear only in columns 380 to 420, the result is
            // (380, 420, their count).
            for (int y = 0; y < shot.Height; y++)
            {
                for (int x = 0; x < shot.Width; x++)
                {
                    if (shot.GetPixel(x, y).ToArgb() != background)
                    {
                        model = (Math.Min(model.Left, x), Math.Max(model.Right, x), model.Area + 1);
                    }
                }
            }
            return model;
        }

        [Fact]
        public void OpensTheSampleModelAndEscapeEndsIt()
        {
            WithViewer((viewer, window) =>
            {
                // The expected title joins the -game, -type and -model values with backslashes.
                Assert.Equal("Model3D - Sample\\Shapes\\box", Xdotool("getwindowname " + window));
                EscapeEnds(viewer);
            }, SampleModel);
        }

        [Theory]
        [InlineData("")]
        [InlineData("-bogus")]
        public void EndsAtOnceWithoutArgumentsOrWithOnlyAnUnknownOne(string args)
        {
            // RemoveEmptyEntries turns the empty string into no arguments at all and "-bogus" into
            // a single argument.
            using (Process viewer = Start(args.Split(' ', StringSplitOptions.RemoveEmptyEntries)))
            {
                bool ended = viewer.WaitForExit(10000);
                if (!ended)
                {
                    viewer.Kill();
                }
                Assert.True(ended);
                Assert.Equal(0, viewer.ExitCode);
                // The output streams are read only after the process has ended, and neither may
                // contain "Exception".
                Assert.DoesNotContain("Exception", viewer.StandardOutput.ReadToEnd() + viewer.StandardError.ReadToEnd());
            }
        }

        [Theory]
        [InlineData("[MODEL3D]\nwindowWidth=640\nwindowHeight=480\ncolor=black", 640, 480, 0, 0, 0)]
        [InlineData("[MODEL3D]\ncolor=white", 800, 600, 255, 255, 255)]
        [InlineData(null, 800, 600, 100, 149, 237)]
        public void OptionsIniSetsTheWindowSizeAndBackground(string options, int width, int height, int red, int green, int blue)
        {
            string optionsFile = Path.Combine(Folder, "options.ini");
            string shipped = File.ReadAllText(optionsFile);
            // The shipped file is kept in memory and deleted, so the null row runs with no
            // options.ini at all.
            File.Delete(optionsFile);
            try
            {
                if (options != null)
                {
                    File.WriteAllText(optionsFile, options);
                }
                WithViewer((viewer, window) =>
                {
                    using (Bitmap shot = TakeShot())
                    {
                        Color background = shot.GetPixel(0, 0);
                        // The screenshot's size stands for the window size, and its top left pixel
                        // for the background colour.
                        Assert.Equal((width, height), (shot.Width, shot.Height));
                        Assert.Equal((red, green, blue), ((int)background.R, (int)background.G, (int)background.B));
                    }
                    EscapeEnds(viewer);
                }, SampleModelWithShots);
            }
            finally
            {
                File.WriteAllText(optionsFile, shipped);
            }
        }

        [Fact]
        public void PSavesNoScreenshotWithoutSs()
        {
            WithViewer((viewer, window) =>
            {
                // Without -ss, a held P followed by a one-second wait must leave no shot file.
                ClearShot();
                Hold("p");
                Thread.Sleep(1000);
                Assert.False(File.Exists(ShotFile));
                EscapeEnds(viewer);
            }, SampleModel);
        }

        [Fact]
        public void HeldKeysChangeWhatIsDrawn()
        {
            WithViewer((viewer, window) =>
            {
                using (Bitmap start = TakeShot())
                {
                    (int Left, int Right, int Area) model = ModelIn(start);
                    // The middle of the model's columns must lie within 10 pixels of x = 400, and
                    // the pixel at (400, 300) must differ from the background.
                    Assert.InRange((model.Left + model.Right) / 2, 390, 410);
                    Assert.NotEqual(start.GetPixel(0, 0).ToArgb(), start.GetPixel(400, 300).ToArgb());

                    Hold("n");
                    using (Bitmap lit = TakeShot())
                    {
                        // After n, the centre pixel must change colour between the two shots.
                        Assert.NotEqual(start.GetPixel(400, 300).ToArgb(), lit.GetPixel(400, 300).ToArgb());
                    }

                    Hold("Left");
                    (int Left, int Right, int Area) moved = ModelIn(TakeShot());
                    // Both edges moving left shows that the model shifted, not that it merely
                    // narrowed.
                    Assert.True(moved.Left < model.Left && moved.Right < model.Right);

                    // Prior is the X key name for Page Up. After it the model must cover more
                    // pixels than after the shift, and after f fewer than that.
                    Hold("Prior");
                    (int Left, int Right, int Area) nearer = ModelIn(TakeShot());
                    Assert.True(nearer.Area > moved.Area);

                    Hold("f");
                    Assert.True(ModelIn(TakeShot()).Area < nearer.Area);
                }
                EscapeEnds(viewer);
            }, SampleModelWithShots);
        }
    }
}
