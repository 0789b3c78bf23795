/*
 * Drives the shared editor form from Rig through its toolbar buttons and, by reflection, its
 * private methods, then checks the preview device, the trackbar position and the recorded ticks.
 * The first test plays a short blue-clearing part with tick recording and music sync on, lets the
 * editor's timer run for a second on this thread, and then checks that a paused editor still
 * renders but moves nothing. The second test starts the editor as its own mono process with a FIFO
 * as MIDI input and closes it through window clicks sent with PlayerTests.Xdo.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace DemoEditor.Tests
{
    // The editor's transport: its timer plays the timeline in the preview, loops and records ticks
    public class EditorTests
    {
        /// <summary>
        /// Searches only the ToolStrips placed directly on the editor form and returns the first
        /// item whose text matches exactly, or null; callers cast and use the result at once, so a
        /// renamed button fails there with a null reference.
        /// </summary>
        static ToolStripItem Tool(string text)
        {
            foreach (Control c in Rig.Editor.Controls)
            {
                if (c is ToolStrip)
                {
                    foreach (ToolStripItem item in ((ToolStrip)c).Items)
                        if (item.Text == text)
                            return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Invokes a private instance method of Form1 on the shared editor by name; an overloaded
        /// name makes GetMethod throw AmbiguousMatchException, and an exception inside the method
        /// arrives wrapped in TargetInvocationException.
        /// </summary>
        static void Call(string method, params object[] args)
        {
            typeof(Form1).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Rig.Editor, args);
        }

        [Fact]
        public void PlayingRendersLoopsAndRecordsTicks()
        {
            TrackBar tb = Rig.Fresh();
            // The part starts at 0 and lasts 0.4 s; its clearBuffers function gets parameter 1 set
            // to 1f and parameter 2 to blue, and the clear colour asserted below comes from it.
            Rig.AddPart(tb, "p", 0, 0.4f, 0, Rig.Set(Rig.Fn("SceneHelper.clearBuffers"), 1, 1f, 2, Color.Blue));
            // Presents already counted, so the later check counts only the frames drawn while this
            // test plays.
            int presents = Rig.Device.PresentCount;
            ToolStripButton record = (ToolStripButton)Tool("Record ticks (Enter)");
            record.Checked = true;
            // synced to music that ends before the timeline: past its end the timer carries the position on
            Rig.WriteWav("eshort.wav", 0.2f, 440, 0.5f);
            Call("loadMusic", "eshort.wav");
            ToolStripButton synced = (ToolStripButton)Tool("Synced to the music");
            synced.Checked = true;
            Tool("Play").PerformClick();

            // the timer's frames for a second: the position runs up to the loop position, then starts again
            float last = 0, highest = 0;
            bool looped = false;
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.Elapsed.TotalSeconds < 1)
            {
                Application.DoEvents();
                Thread.Sleep(5);
                looped |= tb.CurrentPosition < last;
                last = tb.CurrentPosition;
                if (last > highest)
                    highest = last;
            }
            // Enter while playing and recording adds a tick at the position
            Call("ProcessCmdKey", new Message(), Keys.Enter);
            Tool("Pause").PerformClick();
            record.Checked = false;
            synced.Checked = false;

            Assert.True(looped);
            Assert.InRange(highest, 0.3f, 0.45f);
            // More than ten new presents in about a second show the timer rendered frame after
            // frame, not once.
            Assert.True(Rig.Device.PresentCount > presents + 10);
            Assert.Equal(Color.Blue.ToArgb(), Rig.Device.LastClearColor.ToArgb());
            Assert.Single(Rig.Editor.MySound.ticks);
            Call("resetSound");

            // paused, the preview renders but neither the position nor what runs on the frame time moves
            Scene3D scene = Scene3DTests.Load(Scene3DTests.F("moveMeshIncremental", 1, "ball", 2, 10f, 3, 0f, 4, 0f));
            float x = scene.getMeshByName("ball").Position.X;
            presents = Rig.Device.PresentCount;
            for (int i = 0; i < 10; i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(Rig.Device.PresentCount > presents);
            Assert.Equal(0f, tb.CurrentPosition);
            Assert.Equal(x, scene.getMeshByName("ball").Position.X);
        }

        /// <summary>
        /// Window IDs from Xdo's name search, one per line, with empty lines dropped.
        /// </summary>
        static string[] EditorWindows()
        {
            return PlayerTests.Xdo("search --name \"DemoEditor - \"").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        // the editor started as a user starts it, with MIDI input from a FIFO, ends on File > Exit > Don't save
        [Fact]
        public void EditorEndsAfterMidiInput()
        {
            // A new temporary directory is the editor's working directory and holds the FIFO; the
            // finally block deletes it.
            string dir = Path.Combine(Path.GetTempPath(), "editor-" + Guid.NewGuid().ToString("N"));
            string fifo = Path.Combine(dir, "midi");
            Directory.CreateDirectory(dir);
            // mkfifo makes the named pipe that DEMOEDITOR_MIDI_IN points the editor at.
            Process.Start("mkfifo", fifo).WaitForExit();
            // Windows already open before the start, so the new editor's window is the first one
            // not among these.
            string[] others = EditorWindows();
            // MONO_IOMAP=all makes Mono match file paths regardless of case and of backslash or
            // slash separators.
            ProcessStartInfo si = new ProcessStartInfo("mono", "\"" + Path.Combine(Rig.Dir, "DemoEditor.exe") + "\" editmyass") { UseShellExecute = false, WorkingDirectory = dir };
            si.EnvironmentVariables["MONO_IOMAP"] = "all";
            si.EnvironmentVariables["DEMOEDITOR_MIDI_IN"] = fifo;
            using (Process p = Process.Start(si))
            {
                try
                {
                    string id = null;
                    // Polls every 100 ms for up to 300 tries, about 30 s, until a new window
                    // appears.
                    for (int i = 0; i < 300 && id == null; i++)
                    {
                        Thread.Sleep(100);
                        id = EditorWindows().FirstOrDefault(w => !others.Contains(w));
                    }
                    // Each echo opens the FIFO, writes one line of bytes and closes it, so the
                    // editor sees two writes and the pipe closing in between.
                    Process.Start("sh", "-c \"echo E0 7F 07 > " + fifo + "; echo E0 00 02 > " + fifo + "\"").WaitForExit();
                    Thread.Sleep(500);
                    // Coordinates are relative to the editor window and depend on its menu layout;
                    // the half-second sleeps give the menu time to open.
                    PlayerTests.Xdo("mousemove --window " + id + " 28 12 click 1");
                    Thread.Sleep(500);
                    PlayerTests.Xdo("mousemove --window " + id + " 60 182 click 1");
                    // --sync waits until a MyMessageBox window exists before its ID is taken.
                    string box = PlayerTests.Xdo("search --sync --name MyMessageBox").Split('\n')[0];
                    PlayerTests.Xdo("mousemove --window " + box + " 42 77 click 1");
                    // The editor must end within 10 s and with exit code 0.
                    Assert.True(p.WaitForExit(10000), "the editor did not end");
                    Assert.Equal(0, p.ExitCode);
                }
                finally
                {
                    // A still running editor is killed so that a failed step leaves no process
                    // behind; the recursive delete removes the FIFO as well.
                    if (!p.HasExited)
                        p.Kill();
                    Directory.Delete(dir, true);
                }
            }
        }
    }
}
