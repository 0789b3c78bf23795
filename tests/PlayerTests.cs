/*
 * Drives the player end to end: a timeline with one clearing part and a generated WAV are packed
 * into a demo.exe, which runs under mono in a fresh temporary directory. While it runs, xdotool
 * finds its StartupDialog window and clicks it. The player's demo.log is then parsed into one
 * entry per frame, the log time and the timeline position, so the tests can check how long it
 * played and where it stopped. The dialog test reads the combo boxes straight after construction
 * and sets Helper.VerboseFlag to true in its finally block, after the dialog is disposed.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace DemoEditor.Tests
{
    public class PlayerTests
    {
        /// <summary>
        /// Reads one of the dialog's private combo boxes by field name through Rig.Private and
        /// returns its items as strings, so the order of the entries is checked as well as their
        /// text.
        /// </summary>
        static string[] Items(StartupDialog d, string comboBox)
        {
            return ((ComboBox)Rig.Private(d, comboBox)).Items.Cast<object>().Select(o => o.ToString()).ToArray();
        }

        [Fact]
        public void DialogListsTheDisplayModeAndAALevels()
        {
            // An empty argument array; the lists are read without ever showing the dialog.
            StartupDialog d = new StartupDialog(new string[0]);
            try
            {
                Size s = Screen.PrimaryScreen.Bounds.Size;
                // Only one resolution is expected: the primary screen's own size, formatted as
                // width x height, e.g. 1920x1080.
                Assert.Equal(new[] { s.Width + "x" + s.Height }, Items(d, "cbResolution"));
                Assert.Equal(new[] { "60 Hz" }, Items(d, "cbFrequency"));
                Assert.Equal(new[] { "None", "2x AA", "4x AA" }, Items(d, "cbAA"));
            }
            finally
            {
                d.Dispose();
                Helper.VerboseFlag = true;
            }
        }

        // runs xdotool, killed after 30 s
        internal static string Xdo(string args)
        {
            // Standard output is redirected so it can be returned, which requires UseShellExecute
            // to be false.
            ProcessStartInfo si = new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process p = Process.Start(si))
            {
                // Reading starts before the wait, so a full output pipe cannot keep xdotool from
                // exiting while nobody drains it.
                var output = p.StandardOutput.ReadToEndAsync();
                if (!p.WaitForExit(30000))
                    p.Kill();
                return output.Result;
            }
        }

        static string ReadLog(string dir)
        {
            string path = Path.Combine(dir, "demo.log");
            if (!File.Exists(path))
                return "";
            // Opened with ReadWrite and Delete sharing, so the read does not fail while another
            // process still has the file open for writing, as during playback in EscEndsThePlayer.
            using (StreamReader r = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                return r.ReadToEnd();
        }

        // per frame of the player: the log time and the timeline position, in seconds
        static double[][] Frames(string log)
        {
            // The first field is the log time and the m:ss part is turned into seconds; e.g. a
            // line "12.5 59.8fps @ 1:02.50sec" yields {12.5, 62.5}. The invariant culture keeps
            // the decimal point a dot whatever the machine's locale.
            return Regex.Matches(log, @"(\S+) \S+fps @ (\d+):(\S+)sec").Cast<Match>().Select(m => new[] { double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture),
                60 * int.Parse(m.Groups[2].Value) + double.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture) }).ToArray();
        }

        // packs a clear ending 0.5 s before the music, starts demo.exe as a user does, clicks start;
        // returns its log
        static string PackAndPlay(float seconds, Action<string> whilePlaying)
        {
            TrackBar tb = Rig.Fresh();
            // One part on track 0 from 0 to seconds − 0.5, holding a single clearBuffers function;
            // for 1.5 s of music the timeline ends at 1.0.
            Rig.AddPart(tb, "p", 0, seconds - 0.5f, 0, Rig.Set(Rig.Fn("SceneHelper.clearBuffers"), 1, 1f, 2, Color.Red));
            Rig.WriteWav("demo.wav", seconds, 440, 0.5f);
            string exe = Path.Combine(Rig.Dir, "demo.exe");
            Form1.packDemo(exe, Path.Combine(Rig.Dir, "demo.sqp"), tb, "demo.wav");
            // A new GUID-named directory for each run, so one run never reads another run's
            // demo.log; it is deleted once the log has been read.
            string dir = Path.Combine(Path.GetTempPath(), "demo-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Runs the packed exe with the debug argument from the empty directory; MONO_IOMAP=all
            // makes mono tolerate case and backslash differences in file paths.
            ProcessStartInfo si = new ProcessStartInfo("mono", "\"" + exe + "\" debug") { UseShellExecute = false, WorkingDirectory = dir };
            si.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process p = Process.Start(si))
            {
                try
                {
                    // --sync makes xdotool wait until a window with that name exists; the first
                    // line of its output is taken as the window id.
                    string id = Xdo("search --sync --name StartupDialog").Split('\n')[0];
                    Xdo("mousemove --window " + id + " 50 79 click 1");
                    // The callback gets the working directory while the player runs, so it can
                    // poll the log there.
                    whilePlaying(dir);
                    Assert.True(p.WaitForExit(60000), "the player did not exit");
                    Assert.Equal(0, p.ExitCode);
                }
                finally
                {
                    // Kills a player still running after a failed assert, so no mono process
                    // outlives the test.
                    if (!p.HasExited)
                        p.Kill();
                }
            }
            // The log is read only after the player has exited; ReadLog returns an empty string if
            // the player never wrote one.
            string log = ReadLog(dir);
            Directory.Delete(dir, true);
            return log;
        }

        [Fact]
        public void PackedDemoPlaysToTheEndOfItsMusic()
        {
            // 1.5 s of music, so the timeline's only part ends at 1.0 s; nothing is done during
            // play.
            string log = PackAndPlay(1.5f, dir => { });
            Assert.Contains("Packed format", log);
            Assert.Contains("found demo.sqp", log);
            // it ran the music's length (not the timeline's) and stopped at its end
            double[][] frames = Frames(log);
            Assert.True(frames.Length > 10);
            // The log times of the first and last frames must be 1.3 to 4 s apart, around the 1.5
            // s of music rather than the 1.0 s timeline.
            Assert.InRange(frames.Last()[0] - frames.First()[0], 1.3, 4);
            // The last position reaches at least 1.5, beyond the part's end at 1.0, and stays
            // below 2.
            Assert.InRange(frames.Last()[1], 1.5, 2);
        }

        [Fact]
        public void EscEndsThePlayer()
        {
            // 30 s of music, so within the 60 s wait only the Esc key can end the player.
            string log = PackAndPlay(30, dir =>
            {
                // Waits up to 300 × 100 ms = 30 s for the first frame line before pressing
                // anything.
                for (int i = 0; i < 300 && !ReadLog(dir).Contains("fps @"); i++)
                    Thread.Sleep(100);
                // Lets about 2.5 s play, so the stop falls inside the asserted range of 2 to 10 s.
                Thread.Sleep(2500);
                // Key down and key up are sent separately, with the key held for 300 ms in
                // between.
                Xdo("keydown Escape");
                Thread.Sleep(300);
                Xdo("keyup Escape");
            });
            // it played until Esc, then stopped
            Assert.InRange(Frames(log).Last()[1], 2, 10);
        }
    }
}
