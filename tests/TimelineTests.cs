/*
 * Tests the timeline control: which parts run at a time and in what order, one-time loading of 3DS
 * scenes, marking of failing functions, timer speed and loop point, mouse editing with snapping,
 * deleting, and hint visibility. Clear functions with distinct colours reveal through
 * LastClearColor which part ran last. Mouse and key handlers are protected on Control, so they are
 * raised through reflection as the user would trigger them.
 */
using System.Drawing;
using System.IO;
using System.Reflection;
using Microsoft.DirectX.Direct3D;
using System.Windows.Forms;
using Xunit;

namespace DemoEditor.Tests
{
    public class TimelineTests
    {
        /// <summary>
        /// Slot 1 gives the clear flags and slot 2 the colour, the only thing that tells the parts
        /// apart.
        /// </summary>
        static Function Clear(Color c)
        {
            return Rig.Set(Rig.Fn("SceneHelper.clearBuffers"), 1, 1f, 2, c);
        }

        // makes a float a spline through the keys (fraction, value, ...)
        internal static Parameter Spline(Parameter p, params float[] keys)
        {
            // The mode field is not public, so reflection switches it to SPLINE. Keys must come in
            // pairs; an odd count makes keys[i + 1] run past the end.
            typeof(Parameter).GetField("mode", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(p, Parameter.FloatMode.SPLINE);
            for (int i = 0; i < keys.Length; i += 2)
                p.addKey(keys[i], keys[i + 1]);
            p.Unbound = false;
            return p;
        }

        // a 3DS file holding only its main chunk
        internal static void Write3DS(string name)
        {
            // Written into Rig.Dir so load3DS can name the file by its bare name.
            File.WriteAllBytes(Path.Combine(Rig.Dir, name), new byte[] { 0x4D, 0x4D, 6, 0, 0, 0 });
        }

        [Fact]
        public void RenderRunsActivePartsByTrackThenStart()
        {
            TrackBar tb = Rig.Fresh();
            // added out of order; the last clear shows which ran last
            Rig.AddPart(tb, "low", 0, 1.5f, 1, Clear(Color.Blue));
            Rig.AddPart(tb, "later", 1, 3, 0, Clear(Color.Green));
            Rig.AddPart(tb, "first", 0, 4, 0, Clear(Color.Red));
            // never active at 1 or 2: ends at 1, starts after 2
            Rig.AddPart(tb, "ended", 0.5f, 0.5f, 5, Clear(Color.Yellow));
            Rig.AddPart(tb, "future", 2.5f, 1, 5, Clear(Color.Yellow));
            int clears = Rig.Device.ClearCount;
            tb.render(1.0, 0.01f);
            Assert.Equal(clears + 3, Rig.Device.ClearCount);
            Assert.Equal(Color.Blue.ToArgb(), Rig.Device.LastClearColor.ToArgb());
            tb.render(2.0, 0.01f);
            Assert.Equal(clears + 5, Rig.Device.ClearCount);
            Assert.Equal(Color.Green.ToArgb(), Rig.Device.LastClearColor.ToArgb());
        }

        [Fact]
        public void LoadScenesRunsEachLoad3DSOnceInTimelineOrder()
        {
            TrackBar tb = Rig.Fresh();
            Write3DS("a.3ds");
            Write3DS("b.3ds");
            // Added with b first, but a sits on track 0 and so comes first in timeline order.
            Rig.AddPart(tb, "b", 0, 5, 1, Rig.Set(Rig.Fn("Scene3D.load3DS"), 1, "b.3ds"));
            Rig.AddPart(tb, "a", 1, 5, 0, Rig.Set(Rig.Fn("Scene3D.load3DS"), 1, "a.3ds"));
            tb.loadScenes();
            // The second call must add nothing, so each file appears once in Scenes.
            tb.loadScenes();
            tb.render(1.5, 0.01f);
            Assert.Equal(new[] { "SceneHelper", "a.3ds", "Scene2D", "b.3ds", "Scene3D" }, tb.Scenes.ConvertAll(s => s.Name));
        }

        [Fact]
        public void FailingFunctionIsMarkedAndTheOthersRun()
        {
            TrackBar tb = Rig.Fresh();
            // an effect without the technique drawBitmap sets: drawBitmap throws
            Scene2DTests.Png("fail.png");
            Rig.Write("fail.fx", "technique other { pass p0 { } }\n");
            Function draw = Rig.Set(Rig.Fn("Scene2D.drawBitmap"), 1, "fail.png", 2, "fail.fx");
            // The clear follows the failing draw in the same part; red proves the rest of the part
            // still ran.
            Rig.AddPart(tb, "p", 0, 5, 0, draw, Clear(Color.Red));
            tb.render(1.0, 0.01f);
            Assert.True(draw.ShowHighlighted);
            Assert.Equal(Color.Red.ToArgb(), Rig.Device.LastClearColor.ToArgb());
            // With the effect slot emptied, the draw succeeds and the next render clears the mark.
            Rig.Slot(draw, 2).ValString = "";
            tb.render(1.0, 0.01f);
            Assert.False(draw.ShowHighlighted);
        }

        [Fact]
        public void TimerRunsAtSpeedAndLoopsAtTheLastPartsEnd()
        {
            TrackBar tb = Rig.Fresh();
            // Long ends at 1 + 5 = 6 and short at 3, so the loop point is the latest end, 6.
            Rig.AddPart(tb, "long", 1, 5, 1);
            Rig.AddPart(tb, "short", 0, 3, 0);
            Assert.Equal(6f, tb.LoopPosition);
            tb.CurrentPosition = 1;
            tb.Speed = 2;
            try
            {
                // From 1 at speed 2, half a second moves the position by 1, to 2.
                tb.advanceTimer(0.5f);
            }
            finally
            {
                // Reset in finally so a throwing advance cannot leave the speed at 2.
                tb.Speed = 1;
            }
            Assert.Equal(2f, tb.CurrentPosition);
        }

        // the control's mouse and keys as the user works them
        static void Mouse(TrackBar tb, string what, MouseButtons button, float x, float y)
        {
            // The event carries one click at coordinates truncated to whole pixels.
            typeof(Control).GetMethod("OnMouse" + what, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(tb, new object[] { new MouseEventArgs(button, 1, (int)x, (int)y, 0) });
        }

        [Fact]
        public void MouseMovesResizesAndSnapsPartsAndDeleteRemovesThem()
        {
            TrackBar tb = Rig.Fresh();
            // At zoom 50, one second spans 50 pixels, so x 75 is 1.5 s.
            tb.Zoom = 50;
            Part a = Rig.AddPart(tb, "a", 0, 2, 0);
            Part b = Rig.AddPart(tb, "b", 8, 1, 1);
            // music without ticks: parts snap to the position and to other parts
            Rig.Editor.MySound.ticks.Clear();
            tb.Refresh();
            // A height inside the header row of track 0; adding trackHeight moves it to track 1.
            float header = Configuration.heightPositionBar + Configuration.partTopSpace + 5;

            // a click in the position bar sets the position
            Mouse(tb, "Down", MouseButtons.Left, 75, 2);
            Mouse(tb, "Up", MouseButtons.Left, 75, 2);
            Assert.Equal(1.5f, tb.CurrentPosition, 3);

            // dragging the header by 1.45 s: the start lands near the position and snaps to it; to track 1
            Mouse(tb, "Down", MouseButtons.Left, 50, header);
            Mouse(tb, "Move", MouseButtons.Left, 50 + 1.45f * 50, header + Configuration.trackHeight);
            Mouse(tb, "Up", MouseButtons.Left, 50 + 1.45f * 50, header + Configuration.trackHeight);
            Assert.Equal(1.5f, a.Start, 3);
            Assert.Equal(1, a.Track);
            Assert.Same(a, tb.SelectedPart);

            // dragging the right edge near the other part's start snaps the end to it
            tb.Refresh();
            // Part a now spans 1.5 to 3.5, so x 175 is its right edge. Releasing at 7.9 s snaps
            // the end to b's start at 8, giving a length of 6.5.
            Mouse(tb, "Down", MouseButtons.Left, 3.5f * 50, header + Configuration.trackHeight);
            Mouse(tb, "Move", MouseButtons.Left, 7.9f * 50, header + Configuration.trackHeight);
            Mouse(tb, "Up", MouseButtons.Left, 7.9f * 50, header + Configuration.trackHeight);
            Assert.Equal(6.5f, a.Length, 3);

            // and near a recorded tick to the tick
            Rig.Editor.MySound.ticks.Add(5);
            tb.Refresh();
            // Just inside a's right edge at 8 s. Released at 5.05 s, the end snaps to the tick at
            // 5, so the length is 5 - 1.5 = 3.5.
            Mouse(tb, "Down", MouseButtons.Left, 8 * 50 - 1, header + Configuration.trackHeight);
            Mouse(tb, "Move", MouseButtons.Left, 5.05f * 50, header + Configuration.trackHeight);
            Mouse(tb, "Up", MouseButtons.Left, 5.05f * 50, header + Configuration.trackHeight);
            Assert.Equal(3.5f, a.Length, 3);
            Rig.Editor.MySound.ticks.Clear();

            // Delete removes the selected part a and leaves only b.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(tb, new object[] { new KeyEventArgs(Keys.Delete) });
            Assert.Equal(new[] { b }, tb.Parts);
        }

        // the editor's hint window over the timeline
        static bool HintShown()
        {
            ToolTip tip = (ToolTip)Rig.Private(Rig.Editor, "toolTip");
            // Reads the visibility of the tooltip's window through its non-public field.
            return ((Control)typeof(ToolTip).GetField("tooltip_window", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tip)).Visible;
        }

        [Fact]
        public void HintsGoWhenThePointerIsOverNothingThatHasOne()
        {
            TrackBar tb = Rig.Fresh();
            tb.Zoom = 50;
            Part a = Rig.AddPart(tb, "a", 0, 2, 0);
            tb.Refresh();
            float header = Configuration.heightPositionBar + Configuration.partTopSpace + 5;
            // over the part's header its hint shows; over no part, off the timeline or after a delete it goes
            Mouse(tb, "Move", MouseButtons.None, 50, header);
            Assert.True(HintShown());
            // x 300 is 6 s, past the end of part a at 2 s, so there is nothing under the pointer
            // that has a hint.
            Mouse(tb, "Move", MouseButtons.None, 300, header);
            Assert.False(HintShown());
            Mouse(tb, "Move", MouseButtons.None, 50, header);
            typeof(Control).GetMethod("OnMouseLeave", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tb, new object[] { System.EventArgs.Empty });
            Assert.False(HintShown());
            Mouse(tb, "Move", MouseButtons.None, 50, header);
            tb.deletePart(a);
            Assert.False(HintShown());
        }
    }
}
