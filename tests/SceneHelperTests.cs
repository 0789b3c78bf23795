/*
 * Drives SceneHelper functions through a fresh timeline and checks what they leave on the
 * recording device: clear flags and values, scene framing, render target and viewport, effect
 * parameters and alpha blending. Each test puts configured functions into parts, then renders at a
 * time inside them. A time of 0.5 runs parts starting at 0 with length 1, and 1.5 runs those
 * starting at 1. Within one part the functions run in the order given, so a clear placed after
 * beginRTS lands on the texture.
 */
using System.Drawing;
using System.Drawing.Imaging;
using DemoEditor._3DS;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace DemoEditor.Tests
{
    public class SceneHelperTests
    {
        /// <summary>
        /// Slots come as pairs of slot number and value. For example, ("clearBuffers", 1, 7f, 2,
        /// Color.Blue) sets slot 1 to 7 and slot 2 to blue.
        /// </summary>
        static Function F(string fn, params object[] slots)
        {
            return Rig.Set(Rig.Fn("SceneHelper." + fn), slots);
        }

        [Fact]
        public void ClearBuffersClearsWhatTheFlagsSay()
        {
            TrackBar tb = Rig.Fresh();
            Device d = Rig.Device;
            // Slot 1 holds the flags as a number. With stencil on, 7 yields target, z-buffer and
            // stencil together, as the second assertion shows. The colour comes from slot 2 and
            // the stencil value 5 from slot 3, while the depth is always cleared to 1.
            Rig.AddPart(tb, "p", 0, 1, 0, F("clearBuffers", 1, 7f, 2, Color.Blue, 3, 5f));
            // stencil disabled: its flag is dropped
            d.RenderState.StencilEnable = false;
            tb.render(0.5, 0.1f);
            Assert.Equal(ClearFlags.Target | ClearFlags.ZBuffer, d.LastClearFlags);
            Assert.Equal(Color.Blue.ToArgb(), d.LastClearColor.ToArgb());
            Assert.Equal(1f, d.LastClearZ);
            Assert.Equal(5, d.LastClearStencil);
            // Stencil is on only for this render; the assertion reads the flags recorded at clear
            // time, so turning it off first does not change them.
            d.RenderState.StencilEnable = true;
            tb.render(0.5, 0.1f);
            d.RenderState.StencilEnable = false;
            Assert.Equal(ClearFlags.Target | ClearFlags.ZBuffer | ClearFlags.Stencil, d.LastClearFlags);
        }

        [Fact]
        public void BeginAndEndSceneFrameTheDrawing()
        {
            TrackBar tb = Rig.Fresh();
            // Part a covers 0 to 1 and part b covers 1 to 2, so 0.5 only begins the scene and 1.5
            // only ends it.
            Rig.AddPart(tb, "a", 0, 1, 0, F("beginScene"));
            Rig.AddPart(tb, "b", 1, 1, 0, F("endScene"));
            tb.render(0.5, 0.1f);
            Assert.True(Rig.Device.InScene);
            tb.render(1.5, 0.1f);
            Assert.False(Rig.Device.InScene);
        }

        [Fact]
        public void BeginRTSRendersIntoTheTextureUntilEndRTS()
        {
            TrackBar tb = Rig.Fresh();
            Device d = Rig.Device;
            // as DXEngine makes them (the editor's texture list reads RTS_Dummy.jpg for its icon)
            using (Bitmap b = new Bitmap(4, 4))
                b.Save("RTS_Dummy.jpg", ImageFormat.Jpeg);
            // Registers a 128 by 64 target under this name; beginRTS finds it by the name in its
            // slot 1, and the viewport takes its size.
            MyTexture rt = Helper.textureManager.addRTSTexture(128, 64, "RTS_test.jpg");
            // Captured before any target is set, so the restore by endRTS can be compared against
            // it.
            Viewport screen = d.Viewport;
            Function end = F("endRTS");
            Rig.AddPart(tb, "a", 0, 1, 0, F("beginRTS", 1, "RTS_test.jpg"), F("clearBuffers", 2, Color.Red));
            Rig.AddPart(tb, "b", 1, 1, 0, end);
            tb.render(0.5, 0.1f);
            Assert.Equal(128, d.Viewport.Width);
            Assert.Equal(64, d.Viewport.Height);
            Assert.Same(rt.RenderSurface, d.GetRenderTarget(0));
            Assert.Equal(Color.Red, rt.RenderSurface.LastClearColor);
            tb.render(1.5, 0.1f);
            Assert.Equal(screen, d.Viewport);
            Assert.NotSame(rt.RenderSurface, d.GetRenderTarget(0));
            // endRTS again, with no beginRTS: harmless
            tb.render(1.5, 0.1f);
            Assert.False(end.ShowHighlighted);
            Assert.Equal(screen, d.Viewport);
            // a target the texture manager does not know is refused like one that is no target
            Function[] unknown = { F("beginRTS", 1, "RTS_none.jpg"), F("beginRTSScreen", 1, "RTS_none.jpg") };
            Rig.AddPart(tb, "c", 2, 1, 0, unknown);
            tb.render(2.5, 0.1f);
            Assert.False(unknown[0].ShowHighlighted || unknown[1].ShowHighlighted);
            Assert.Equal(screen, d.Viewport);
        }

        [Fact]
        public void SetHLSLValueSetsTheFloatOfEveryEffectNamedLikeIt()
        {
            TrackBar tb = Rig.Fresh();
            // A minimal effect with one float parameter, written twice under different names.
            string fx = "float level = 0.1;\ntechnique tester { pass p0 { } }\n";
            Rig.Write("hlslA.fx", fx);
            Rig.Write("hlslB.fx", fx);
            Effect a = Helper.getEffectByName("hlslA.fx").Effect, b = Helper.getEffectByName("hlslB.fx").Effect;
            Function bad = F("setHLSLValue", 1, "hlslA", 2, "nope", 3, 1f);
            // The name "HLSL" is expected to reach both hlslA.fx and hlslB.fx, so the match is on
            // part of the name, regardless of case.
            Rig.AddPart(tb, "p", 0, 1, 0, F("setHLSLValue", 1, "HLSL", 2, "level", 3, 0.6f), bad);
            tb.render(0.5, 0.1f);
            Assert.Equal(0.6f, a.GetValueFloatArray("level", 1)[0]);
            Assert.Equal(0.6f, b.GetValueFloatArray("level", 1)[0]);
            // a parameter the effect lacks is only logged
            Assert.False(bad.ShowHighlighted);
        }

        [Fact]
        public void SetAlphaFlagSwitchesBlendingOfDrawBitmap()
        {
            TrackBar tb = Rig.Fresh();
            Scene2DTests.Png("alpha.png");
            Function flag = F("setAlphaFlag", 1, 0.5f);
            Rig.AddPart(tb, "p", 0, 1, 0, flag, Rig.Set(Rig.Fn("Scene2D.drawBitmap"), 1, "alpha.png"));
            tb.render(0.5, 0.1f);
            // Read after the first render with slot 1 at 0.5, before the slot is raised to 1.
            bool off = Rig.Device.RenderState.AlphaBlendEnable;
            // only exactly 1 turns it on
            Rig.Slot(flag, 1).ValFloat = 1;
            tb.render(0.5, 0.1f);
            Assert.False(off);
            Assert.True(Rig.Device.RenderState.AlphaBlendEnable);
        }
    }
}
