/*
 * Unit checks of small rules the editor builds on, each against worked numbers: how the spline
 * holds its ends and interpolates with Catmull-Rom, time formatting and float parsing, spectrum
 * levels with averaging, triggering and filtering, lookup of the closest tick, MIDI input read
 * from a text file named by an environment variable, a doubled data prefix in file names, and
 * reloading textures in place. The Sound tests load a silent WAV and then overwrite spectrum
 * entries by hand.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using DemoEditor._3DS;
using Xunit;

namespace DemoEditor.Tests
{
    // The rules the parameter values, music, MIDI and files rest on
    public class RulesTests
    {
        // kept alive: its finalizer closes the device
        static MIDI midi;

        [Fact]
        public void SplineHoldsTheEndsAndRunsCatmullRomThroughTheKeys()
        {
            // Four evenly spaced keys from 0 to 1 holding 0, 0, 1, 1, so the middle segment rises
            // from 0 to 1 between 1/3 and 2/3.
            float[] f = { 0, 1 / 3f, 2 / 3f, 1 }, v = { 0, 0, 1, 1 };
            // A single key gives its value at any position.
            Assert.Equal(3, Parameter.splineValue(new[] { 0.5f }, new[] { 3f }, 0.9f));
            // Before the first key the first value holds, and after the last key the last value
            // holds.
            Assert.Equal(0, Parameter.splineValue(new[] { 0.2f, 0.6f }, new[] { 0f, 2f }, 0.1f));
            Assert.Equal(2, Parameter.splineValue(new[] { 0.2f, 0.6f }, new[] { 0f, 2f }, 0.7f));
            // At a key, the curve passes exactly through that key's value.
            Assert.Equal(1, Parameter.splineValue(f, v, 2 / 3f), 5);
            // uniform Catmull-Rom at a quarter of the middle segment: 0.203125 (linear: 0.25)
            Assert.Equal(0.203125f, Parameter.splineValue(f, v, 1 / 3f + 1 / 12f), 4);
        }

        [Fact]
        public void TimeStringAndParseFloat()
        {
            // 75.25 s is 1 minute and 15.25 s; the second argument sets the number of decimal
            // places.
            Assert.Equal("1:15.25", Helper.getTimeString(75.25f, 2));
            // The seconds are zero-padded to two digits.
            Assert.Equal("0:00.05", Helper.getTimeString(0.05f, 2));
            // With no decimals, 605.5 shows as 10:05, not 10:06: the fraction is dropped.
            Assert.Equal("10:05", Helper.getTimeString(605.5f, 0));
            float x;
            Assert.True(Helper.parseFloat("1.5", out x) && x == 1.5f);
            // A comma is accepted as the decimal separator as well as a dot.
            Assert.True(Helper.parseFloat("-2,25", out x) && x == -2.25f);
            // Trailing characters, or an empty string, make it return false.
            Assert.False(Helper.parseFloat("1.5x", out x));
            Assert.False(Helper.parseFloat("", out x));
        }

        [Fact]
        public void SoundLevelsAverageTriggerAndFilter()
        {
            // A silent half-second WAV, loaded so that getSpectrum has an array to return.
            Rig.WriteWav("rsilence.wav", 0.5f, 0, 0);
            Sound s = new Sound("");
            s.load("rsilence.wav");
            // the spectrum array the levels read: norm levels 1 and 0.5, average 0.75
            float[] sp = s.getSpectrum();
            sp[0] = 1;
            // 10^−4.25 is the level that getNormLevel maps to 0.5, as the next assert shows.
            sp[1] = (float)Math.Pow(10, -4.25);
            Assert.Equal(0.5f, s.getNormLevel(sp[1]), 4);
            Assert.Equal(0.55f / 0.6f, s.getAverage(0, 1, 0.2f, 0.8f), 4);
            Assert.Equal(0, s.getAverage(sp, 0, 1, 0.8f, 0.9f));
            Assert.Equal(1, s.getAverage(sp, 0, 1, 0, 0.5f));
            float state = 0;
            Assert.Equal(1, s.getTriggeredLevel(0.7f, 0, 1, 0.5f, 0.1f, ref state));
            // The state is passed by ref: this call returns 0.8 and leaves the state at 0.8.
            Assert.Equal(0.8f, s.getTriggeredLevel(0.8f, 0, 1, 0.5f, 0.1f, ref state), 4);
            Assert.Equal(0.8f, state, 4);
            state = 0.1f;
            // Starting from a state of 0.1 instead, the same 0.8 input returns 0.
            Assert.Equal(0, s.getTriggeredLevel(0.8f, 0, 1, 0.5f, 0.1f, ref state));
            state = 0.5f;
            // From a state of 0.5, the filtered result of 0.525 is also written back into the
            // state.
            Assert.Equal(0.525f, s.getFilteredLevel(0, 1, 0, 1, ref state), 4);
            Assert.Equal(0.525f, state, 4);
        }

        [Fact]
        public void ClosestTick()
        {
            Sound s = new Sound("");
            // With no ticks, the time comes back unchanged.
            Assert.Equal(2.4f, s.getClosestTick(2.4f));
            s.ticks.AddRange(new[] { 1f, 3f, 7f });
            // 2.4 is 0.6 from the tick at 3 and 1.4 from the tick at 1, so 3 wins.
            Assert.Equal(3, s.getClosestTick(2.4f));
            // A time before the first tick snaps to that tick.
            Assert.Equal(1, s.getClosestTick(-5));
        }

        [Fact]
        public void MidiInputDecodesKnobsAndButtons()
        {
            Form1 editor = Rig.Editor;
            // The input lines are written to a file that MIDI reads when DEMOEDITOR_MIDI_IN names
            // it.
            string file = Rig.Write("rmidi.txt", "E0 7F 7F\nE3 00 40\n92 3C 40\n92 3C 00\n95 3C 40\n85 3C 40\n91 3C 40\n");
            Environment.SetEnvironmentVariable("DEMOEDITOR_MIDI_IN", file);
            try
            {
                midi = new MIDI(editor);
                midi.startMIDI();
                // Polls every 10 ms, for up to 3 s, until button 1 reads as pressed.
                for (int i = 0; i < 300 && !midi.getButtonState(1); i++)
                    Thread.Sleep(10);
            }
            finally
            {
                // The variable is cleared in finally, so no MIDI object created later reads this
                // file.
                Environment.SetEnvironmentVariable("DEMOEDITOR_MIDI_IN", null);
            }
            float v;
            Assert.True(midi.getButtonState(1));
            Assert.True(midi.getMIDIValue(0, out v));
            Assert.Equal(1, v);
            // the changed flag is cleared by reading
            Assert.False(midi.getMIDIValue(0, out v));
            Assert.True(midi.getMIDIValue(3, out v));
            // The value is a 14-bit number divided by 16383, e.g. 8192 / 16383 ≈ 0.50003.
            Assert.Equal(8192 / 16383f, v, 5);
            // Channel 4 reports no change, yet its value still comes out as 0.5.
            Assert.False(midi.getMIDIValue(4, out v));
            Assert.Equal(0.5f, v);
            // note-on with velocity 0 and note-off release
            Assert.False(midi.getButtonState(2));
            Assert.False(midi.getButtonState(5));
        }

        [Fact]
        public void FileSystemDropsADoubledDataPrefix()
        {
            Rig.Write("data\\rfs.txt", "abc");
            // The doubled data\ prefix is reduced to one, so the file written as data\rfs.txt is
            // found.
            using (Stream s = FileSystem.getStreamForFilename("data\\data\\rfs.txt"))
                Assert.Equal("abc", new StreamReader(s).ReadToEnd());
            // An empty name or an absent file gives null rather than an exception.
            Assert.Null(FileSystem.getStreamForFilename(""));
            Assert.Null(FileSystem.getStreamForFilename("data\\rmissing.txt"));
        }

        [Fact]
        public void ReloadTexturesRefillsInPlace()
        {
            Rig.Fresh();
            TextureManager tm = Helper.textureManager;
            string path = Path.Combine(Rig.Dir, "data", "rtex.png");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (Bitmap b = new Bitmap(4, 4))
                b.Save(path, ImageFormat.Png);
            MyTexture t = tm.getTextureByName("rtex.png");
            // The index and both counts are recorded, to show that reloading neither adds entries
            // nor moves them.
            int index = tm.Textures.IndexOf(t), count = tm.Textures.Count, items = tm.ListView.Items.Count;
            Assert.Equal(4, t.Width);
            using (Bitmap b = new Bitmap(8, 2))
                b.Save(path, ImageFormat.Png);
            tm.reloadTextures();
            // The same object stays at the same index: the reload refills it rather than replacing
            // it, so anything holding t sees the new size.
            Assert.Same(t, tm.Textures[index]);
            Assert.Equal(count, tm.Textures.Count);
            Assert.Equal(items, tm.ListView.Items.Count);
            Assert.Equal(8, t.Width);
            Assert.Equal(2, t.Texture.GetSurfaceLevel(0).Description.Height);
        }
    }
}
