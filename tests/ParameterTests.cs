/*
 * Builds parts on a fresh timeline with Rig, adds setHLSLValue functions that write floats v0..v2
 * of a small effect, renders the timeline at a position and reads the floats back from the effect.
 * Each test then checks how a value got there: constants, splines and links, spline keys edited
 * with the mouse, levels from the editor's music, MIDI channel binding, links kept by Part.clone,
 * and a save and load round trip compared byte for byte.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;
using Mode = DemoEditor.Parameter.FloatMode;

namespace DemoEditor.Tests
{
    // Parameter values as a scene gets them: setHLSLValue functions on the editor's timeline set
    // floats v0..v2 of a test effect
    public class ParameterTests
    {
        // a setHLSLValue in the part setting v<n>; its value slot (range min..max)
        static Parameter Hlsl(Part part, int n, float min = 0, float max = 1)
        {
            // Parameter 1 is the effect file and parameter 2 the variable name; parameter 3 is the
            // value slot that is returned, with Min and Max bounding its range.
            Function f = Rig.Set(Rig.Fn("SceneHelper.setHLSLValue"), 1, "ptest.fx", 2, "v" + n);
            part.addFunction(f);
            Parameter p = f.getParameterForID(3);
            p.Min = min;
            p.Max = max;
            return p;
        }

        // v0..v2 after the timeline rendered at pos
        static float[] Run(TrackBar tb, double pos, float deltaTime)
        {
            // The effect file is written anew on every call, before the effect is looked up by
            // name.
            Rig.Write("ptest.fx", "float v0; float v1; float v2; technique t { pass p { } }");
            var e = Helper.getEffectByName("ptest.fx").Effect;
            // The floats are read only after render, so they hold what the functions active at pos
            // set on this frame.
            tb.render(pos, deltaTime);
            return new[] { e.GetValueFloatArray("v0", 1)[0], e.GetValueFloatArray("v1", 1)[0], e.GetValueFloatArray("v2", 1)[0] };
        }

        static byte[] Save(Parameter p)
        {
            // The bytes saveToFile writes for one parameter, used to compare parameters by
            // content.
            MemoryStream m = new MemoryStream();
            p.saveToFile(new BinaryWriter(m));
            return m.ToArray();
        }

        [Fact]
        public void ConstantSplineAndLinkReachTheScene()
        {
            TrackBar tb = Rig.Fresh();
            Part part = Rig.AddPart(tb, "p", 2, 4, 0);
            Hlsl(part, 0).ValFloat = 0.25f;
            Parameter s = Hlsl(part, 1);
            // Keys at fractions 0, 0.5 and 1 with values 0.1, 0.9 and 0.3, the same arrays
            // splineValue gets below.
            TimelineTests.Spline(s, 0, 0.1f, 0.5f, 0.9f, 1, 0.3f);
            // v2 links to v1's parameter, so it must show the same spline value.
            Hlsl(part, 2).ReferencedParam = s;
            // 3 s is fraction 0.25 of the part
            float[] v = Run(tb, 3, 0.01f);
            float expected = Parameter.splineValue(new[] { 0, 0.5f, 1 }, new[] { 0.1f, 0.9f, 0.3f }, 0.25f);
            Assert.Equal(0.25f, v[0]);
            Assert.Equal(expected, v[1], 4);
            Assert.Equal(expected, v[2], 4);
            // the middle key at fraction 0.5
            Assert.Equal(0.9f, Run(tb, 4, 0.01f)[1], 4);
        }

        [Fact]
        public void SplineKeysAreAddedDraggedAndRemovedWithTheMouse()
        {
            TrackBar tb = Rig.Fresh();
            Parameter p = Hlsl(Rig.AddPart(tb, "p", 0, 4, 0), 0);
            // Keys (0, 0) and (1, 1): a straight line across the part.
            TimelineTests.Spline(p, 0, 0, 1, 1);
            // The parameter is drawn 200 px wide and h is the height it takes; by the asserts
            // below, x 100 is fraction 0.5, y h/2 is value 0.5 and y h is value 0.
            float h = p.render(Graphics.FromImage(new Bitmap(200, 100)), 0, 0, 200, true);
            float middle = h / 2;

            // a click away from the keys adds one there: the curve now goes through 0.5 at the middle
            p.click(100, middle, Point.Empty, MouseButtons.Left, Keys.None);
            Assert.Equal(0.5f, p.getFloatValue(0.5f, 0), 1);
            // dragging it down to the bottom pulls the curve there
            p.moveInsidePart(100, middle);
            p.moveInsidePartMovement(100, h);
            Assert.Equal(0f, p.getFloatValue(0.5f, 0), 1);
            // a right click on the key removes it: the straight line between the ends again
            p.click(100, h - 2, Point.Empty, MouseButtons.Right, Keys.None);
            // With only (0, 0) and (1, 1) left, the middle is 0.5 again.
            Assert.Equal(0.5f, p.getFloatValue(0.5f, 0), 2);
        }

        [Fact]
        public void SoundLevelsFollowTheEditorsMusic()
        {
            Rig.WriteWav("ptone.wav", 3, 1000, 0.8f);
            Rig.WriteWav("psilence.wav", 3, 0, 0);
            Sound music = Rig.Editor.MySound;
            TrackBar tb = Rig.Fresh();
            Part part = Rig.AddPart(tb, "p", 0, 10, 0);
            // The three modes share the band 0..60 and the range 0..1 that getAverage gets below,
            // so level is the input each of them sees; the 10..20 slot turns it into 10 + 10 ×
            // level.
            Hlsl(part, 0, 10, 20).setSound(Mode.AVERAGE, 0, 60, 0, 1, 0, 1);
            Hlsl(part, 1, 10, 20).setSound(Mode.TRIGGERED, 0, 60, 0, 1, 0.05f, 0.5f);
            Hlsl(part, 2, 10, 20).setSound(Mode.FILTERED, 0, 60, 0, 1, 0, 1);
            try
            {
                // as the editor's loop: follow the position, then the spectrum
                music.load("ptone.wav");
                music.start();
                // The play position moves to 1 s, well inside the 3 s tone.
                music.syncToTime(1);
                float level = music.getAverage(music.getSpectrum(), 0, 60, 0, 1);
                float[] v = Run(tb, 1, 0.1f);
                Assert.InRange(level, 0.1f, 0.99f);
                Assert.Equal(10 + 10 * level, v[0], 3);
                Assert.Equal(20, v[1], 3);
                // From a state of 0, keeping 0.9 of it and adding 0.1 of the level times the range
                // 10 gives 10 + level.
                Assert.Equal(10 + level, v[2], 3);
                // silence: triggered falls 0.1 s / 0.5 s, filtered keeps 0.9 of its state
                music.load("psilence.wav");
                music.start();
                music.syncToTime(1);
                // The result is dropped; the call only matches what the editor's loop does before
                // a frame.
                music.getSpectrum();
                // the next frame, 0.1 s later
                v = Run(tb, 1.1, 0.1f);
                Assert.Equal(10, v[0], 3);
                // 20 minus 10 × 0.1 / 0.5 = 18.
                Assert.Equal(18, v[1], 3);
                // 0.9 × level kept plus 0.1 of a silent 0 gives 10 + 0.9 × level.
                Assert.Equal(10 + 0.9f * level, v[2], 3);
            }
            finally
            {
                // File > New drops the music again
                ((ToolStripMenuItem)Rig.Editor.MainMenuStrip.Items[0]).DropDownItems[0].PerformClick();
            }
        }

        [Fact]
        public void MidiValueGoesToTheBoundChannelOnly()
        {
            TrackBar tb = Rig.Fresh();
            Part part = Rig.AddPart(tb, "p", 0, 10, 0);
            Parameter a = Hlsl(part, 0, 10, 20);
            a.MidiChannelBound = 3;
            Parameter b = Hlsl(part, 1, 10, 20);
            b.MidiChannelBound = 4;
            b.ValFloat = 1;
            // 0.25 on channel 3 maps into a's range 10..20 as 10 + 10 × 0.25 = 12.5; b, bound to
            // channel 4, keeps its own value 1.
            tb.promoteMIDIValue(3, 0.25f);
            float[] v = Run(tb, 1, 0.1f);
            Assert.Equal(12.5f, v[0]);
            Assert.Equal(1, v[1]);
            // unbound: the channel no longer moves it
            tb.removeMidiConnection(3);
            tb.promoteMIDIValue(3, 1);
            Assert.Equal(-1, a.MidiChannelBound);
            Assert.Equal(4, b.MidiChannelBound);
            // Still 12.5, so the value 1 on the unbound channel was not applied.
            Assert.Equal(12.5f, Run(tb, 1, 0.1f)[0]);
        }

        [Fact]
        public void PartCloneKeepsLinksInsideTheClone()
        {
            TrackBar tb = Rig.Fresh();
            Part part = Rig.AddPart(tb, "p", 0, 5, 0);
            Parameter src = Hlsl(part, 0);
            src.ValFloat = 0.2f;
            Hlsl(part, 1).ReferencedParam = src;
            // a link out of the part stays
            Parameter far = Hlsl(Rig.AddPart(tb, "o", 20, 1, 1), 0);
            far.ValFloat = 0.4f;
            Hlsl(part, 2).ReferencedParam = far;
            // The original covers 0..5, so with Start 5 the copy is the only part rendered at 6.
            Part copy = part.clone();
            copy.Start = 5;
            tb.addPart(copy);
            // Changing the original source after the clone must not reach the copy, whose v1
            // follows the copy's own v0 and still reads 0.2.
            src.ValFloat = 0.7f;
            float[] v = Run(tb, 6, 0.1f);
            Assert.Equal(new[] { 0.2f, 0.2f, 0.4f }, v);
        }

        [Fact]
        public void SaveLoadKeepsAllValueData()
        {
            TrackBar tb = Rig.Fresh();
            Part part = Rig.AddPart(tb, "p", 0, 5, 0);
            Parameter p = Hlsl(part, 0);
            p.ValFloat = 0.3f;
            p.ValString = "s";
            p.Color = Color.FromArgb(1, 2, 3, 4);
            p.addKey(0.2f, 0.5f);
            p.MidiChannelBound = 6;
            p.setSound(Mode.FILTERED, 3, 40, 0.1f, 0.9f, 0.3f, 2);
            // Sets the Hidden flag that is checked after loading.
            p.toggleHidden(0, 0);
            p.Unbound = true;
            // a dynamic parameter (as changeMeshParams adds) writes nothing
            Parameter dyn = new Parameter("dyn", 1f);
            dyn.Dynamic = true;
            p.OwnerFunction.addParameter(dyn);
            Assert.Empty(Save(dyn));
            Hlsl(part, 1).ReferencedParam = p;
            // With Helper.ID reset to 0 before generateIDs, the IDs come out the same on every
            // run, and the lookups of IDs 7 and 8 below rely on that.
            Helper.ID = 0;
            tb.generateIDs();
            MemoryStream m = new MemoryStream();
            tb.saveToFile(new BinaryWriter(m));

            tb = Rig.Fresh();
            tb.loadFromFile(new BinaryReader(new MemoryStream(m.ToArray())), Rig.Library);
            // References are saved as IDs and turned back into ReferencedParam objects here, which
            // the Assert.Same below checks.
            tb.setParamReferences();
            Function f0 = tb.Parts[0].Functions[0], f1 = tb.Parts[0].Functions[1];
            Parameter q = f0.getParameterForID(3);
            // Equal bytes show that every value written for p came back through the load.
            Assert.Equal(Save(p), Save(q));
            Assert.Equal(Mode.FILTERED, q.Mode);
            Assert.True(q.Hidden && q.Unbound);
            Assert.Equal(6, q.MidiChannelBound);
            Assert.Equal("v1", f1.getParameterForID(7).ValString);
            Assert.Same(q, f1.getParameterForID(8).ReferencedParam);
        }
    }
}
