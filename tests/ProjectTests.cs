/*
 * Checks project and template files by round trips: a timeline is built, saved or stored, then
 * rebuilt from the file into a fresh timeline and compared. The project test compares a text
 * summary of every part and its functions, then single parameter values, a MIDI binding, a spline
 * sampled at 0.25, a link between parameters, the music name and the tick list held by the
 * editor's sound. It also shows that a failed open only writes to the log window, and that the
 * window holds lines back while frozen. The template test covers where the template file is
 * written, that storing copies the part, and that links are rewired into each copy.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace DemoEditor.Tests
{
    public class ProjectTests
    {
        /// <summary>
        /// One entry per part, joined by "; ": name, start, length, track, then its functions as
        /// SceneName.Name separated by commas; equal strings mean the same parts in the same order.
        /// </summary>
        static string Summary(TrackBar tb)
        {
            return string.Join("; ", tb.Parts.ConvertAll(p => p.Name + " " + p.Start + " " + p.Length + " " + p.Track + " "
                + string.Join(",", p.Functions.ConvertAll(f => f.SceneName + "." + f.Name))));
        }

        [Fact]
        public void SavedProjectOpensWithPartsValuesLinksMusicAndTicks()
        {
            TrackBar tb = Rig.Fresh();
            TimelineTests.Write3DS("a.3ds");
            Function clear = Rig.Set(Rig.Fn("SceneHelper.clearBuffers"), 2, Color.Red, 3, 7f);
            Rig.Slot(clear, 3).MidiChannelBound = 4;
            Function blend = Rig.Fn("Scene2D.blendColor");
            // TimelineTests.Spline sets the keys; the value at 0.25 is sampled before saving, so
            // the reloaded spline is checked against a number and not only against its keys.
            Parameter alpha = TimelineTests.Spline(Rig.Slot(blend, 2), 0, 0.2f, 0.5f, 0.9f, 1, 0.4f);
            float quarter = alpha.getFloatValue(0.25f, 0);
            Function move = Rig.Set(Rig.Fn("Scene3D.moveMesh"), 0, "a.3ds", 1, "box");
            // Links move's slot 2 to the spline parameter; after reopening, the link must point to
            // the reloaded object itself, not to a copy.
            Rig.Slot(move, 2).ReferencedParam = alpha;
            Rig.AddPart(tb, "one", 0, 4, 0, clear, blend);
            Rig.AddPart(tb, "two", 2, 3, 2, Rig.Set(Rig.Fn("Scene3D.load3DS"), 1, "a.3ds"), move);
            // The tick list lives on the editor's Sound, not on the timeline; it is cleared before
            // filling and again before reopening, so only the file can supply the reopened values.
            List<float> ticks = Rig.Editor.MySound.ticks;
            ticks.Clear();
            ticks.AddRange(new[] { 1.5f, 3f });
            string saved = Summary(tb);
            // Saved under an absolute path in Rig.Dir and reopened below by its bare name.
            Form1.saveProject(Path.Combine(Rig.Dir, "rt.sqp"), tb, "tune.wav");

            tb = Rig.Fresh();
            ticks.Clear();
            List<Function> library = new List<Function>();
            string music = "";
            // Fills the empty library and the music name by reference; the library must end up the
            // same size as Rig.Library.
            Form1.openProject("rt.sqp", tb, library, ref music);
            Assert.Equal(Rig.Library.Count, library.Count);
            Assert.Equal("tune.wav", music);
            Assert.Equal(new[] { 1.5f, 3f }, ticks);
            Assert.Equal(saved, Summary(tb));
            // The functions are taken from the rebuilt parts in the order they were saved.
            clear = tb.Parts[0].Functions[0];
            blend = tb.Parts[0].Functions[1];
            move = tb.Parts[1].Functions[1];
            Assert.Equal(Color.Red.ToArgb(), Rig.Slot(clear, 2).Color.ToArgb());
            Assert.Equal(7f, Rig.Slot(clear, 3).ValFloat);
            Assert.Equal(4, Rig.Slot(clear, 3).MidiChannelBound);
            Assert.Equal(quarter, Rig.Slot(blend, 2).getFloatValue(0.25f, 0));
            Assert.Equal("a.3ds box", Rig.Slot(move, 0).ValString + " " + Rig.Slot(move, 1).ValString);
            // Assert.Same: the reference resolves to the reloaded blend slot itself.
            Assert.Same(Rig.Slot(blend, 2), Rig.Slot(move, 2).ReferencedParam);
            // the scenes are loaded before playing
            Assert.NotNull(tb.getSceneByName("a.3ds"));

            // a missing project is only logged
            Form1.openProject("missing.sqp", tb, library, ref music);
            // After the failed open, the parts and the music name are unchanged.
            Assert.Equal(saved, Summary(tb));
            Assert.Equal("tune.wav", music);
            Assert.Contains("missing.sqp", Form1.LogWindow.TextBox1.Text);
            ticks.Clear();

            // while the log is frozen its lines wait; unfreezing appends them to what was there
            Button freeze = (Button)Rig.Private(Form1.LogWindow, "buttonLogFreeze");
            // The first click freezes the log and the second unfreezes it.
            freeze.PerformClick();
            Form1.openProject("frozen.sqp", tb, library, ref music);
            Assert.DoesNotContain("frozen.sqp", Form1.LogWindow.TextBox1.Text);
            freeze.PerformClick();
            Assert.Contains("missing.sqp", Form1.LogWindow.TextBox1.Text);
            Assert.Contains("frozen.sqp", Form1.LogWindow.TextBox1.Text);
        }

        [Fact]
        public void TemplatesAreStoredReloadedAndCopiedWithTheirLinks()
        {
            TrackBar tb = Rig.Fresh();
            // A fixed file name in Rig.Dir; it is deleted first, so the test starts without stored
            // templates, and deleted again at the end.
            string file = Path.Combine(Rig.Dir, "MasterTemplates.sqt");
            File.Delete(file);
            Function clear = Rig.Set(Rig.Fn("SceneHelper.clearBuffers"), 2, Color.Red);
            Function blend = Rig.Fn("Scene2D.blendColor");
            // blend's slot 2 refers to clear's slot 3 within the same part, a link that each copy
            // must rewire.
            Rig.Slot(blend, 2).ReferencedParam = Rig.Slot(clear, 3);
            Part part = Rig.AddPart(tb, "fade", 0, 4, 0, clear, blend);
            TemplateLibrary templates = new TemplateLibrary(Rig.Editor, Rig.Library, new ListBox());
            // started from another directory, the editor still writes next to the exe
            string cwd = Environment.CurrentDirectory;
            // The current directory is moved away only while add writes, and restored in finally
            // even if add throws.
            Environment.CurrentDirectory = Path.GetTempPath();
            try
            {
                templates.add(part);
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
            Assert.True(File.Exists(file));
            // the template is a copy: later edits of the part do not reach it
            Rig.Slot(clear, 2).Color = Color.Blue;
            Part first = Rig.AddPart(tb, "first", 5, 2, 0);
            // The copy into the new empty part must still hold red, the colour the part had when
            // it was stored.
            templates.copyToPart(first, 0);
            Assert.Equal(Color.Red.ToArgb(), Rig.Slot(first.Functions[0], 2).Color.ToArgb());

            ListBox list = new ListBox();
            TemplateLibrary loaded = new TemplateLibrary(Rig.Editor, Rig.Library, list);
            loaded.loadFromFile();
            // A second library that loads from the file lists the one stored template under its
            // name.
            Assert.Equal("fade", Assert.Single(list.Items));
            Part target = Rig.AddPart(tb, "target", 8, 2, 0, Rig.Fn("SceneHelper.beginScene"));
            loaded.copyToPart(target, 0);
            // The two template functions are appended after the part's existing beginScene, giving
            // 3.
            Assert.Equal(3, target.Functions.Count);
            Function c = target.Functions[1], b = target.Functions[2];
            // The copies are owned by the target part, not by the part the template came from.
            Assert.Same(target, b.OwnerPart);
            Assert.Equal(Color.Red.ToArgb(), Rig.Slot(c, 2).Color.ToArgb());
            // the link points into the copy
            Assert.Same(Rig.Slot(c, 3), Rig.Slot(b, 2).ReferencedParam);
            File.Delete(file);
        }
    }
}
