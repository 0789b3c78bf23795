/*
 * Renders Scene2D functions through the timeline and reads back what reached the device: the last
 * vertex array, the primitive type, the bound texture, the texture and render states, and the draw
 * count. Parts are placed one second apart, and each render time falls inside a single part, so
 * every check sees the draw of one function. Textures come from PNGs written into data\ under
 * Rig.Dir, which the texture manager loads by file name.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using DemoEditor._3DS;
using Microsoft.DirectX.Direct3D;
using Xunit;
using Quad = Microsoft.DirectX.Direct3D.CustomVertex.TransformedColoredTextured;

namespace DemoEditor.Tests
{
    public class Scene2DTests
    {
        // a PNG in data\, where the texture manager reads textures
        internal static MyTexture Png(string name, int w = 8, int h = 8)
        {
            // A blank bitmap of w×h pixels is saved there, then looked up by file name alone.
            string path = Path.Combine(Rig.Dir, "data", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (Bitmap b = new Bitmap(w, h))
                b.Save(path, ImageFormat.Png);
            return Helper.textureManager.getTextureByName(name);
        }

        /// <summary>
        /// A Scene2D function whose slots are bound from alternating slot and value arguments
        /// through Rig.Set, e.g. F("blendColor", 1, colour, 2, 0.5f).
        /// </summary>
        static Function F(string fn, params object[] slots)
        {
            return Rig.Set(Rig.Fn("Scene2D." + fn), slots);
        }

        /// <summary>
        /// The alpha byte of a packed ARGB vertex colour.
        /// </summary>
        static int Alpha(int argb)
        {
            return Color.FromArgb(argb).A;
        }

        [Fact]
        public void DrawBitmapDrawsTheTextureInItsRectangle()
        {
            TrackBar tb = Rig.Fresh();
            MyTexture tex = Png("bitmap.png", 16, 8);
            Device d = Rig.Device;
            float w = d.Viewport.Width, h = d.Viewport.Height;
            // left -0.5, top 0.5, width 1, height 0.5, opacity 0.5, additive
            Rig.AddPart(tb, "a", 0, 1, 0, F("drawBitmap", 1, "bitmap.png", 3, -0.5f, 4, 0.5f, 5, 1f, 6, 0.5f, 7, 0.5f, 8, 1f));
            // unbound slots: the whole screen, opaque, alpha blend
            Rig.AddPart(tb, "b", 1, 1, 0, F("drawBitmap", 1, "bitmap.png"));
            // a texture not in data\: nothing drawn, no error
            Function none = F("drawBitmap", 1, "missing.png");
            Rig.AddPart(tb, "c", 2, 1, 0, none);
            // Time 0.5 falls only inside part a.
            tb.render(0.5, 0.1f);
            Quad[] v = (Quad[])d.LastVertices;
            Assert.Equal(PrimitiveType.TriangleFan, d.LastPrimitiveType);
            // Left −0.5 lands at a quarter of the width, and width 1 spans half of it, reaching
            // 0.75 w.
            Assert.Equal(0.25f * w, v[0].X);
            Assert.Equal(0.5f * h, v[0].Y);
            Assert.Equal(0.75f * w, v[2].X);
            Assert.Equal(0.75f * h, v[2].Y);
            // The far corner's texture u is 1, so the whole texture is mapped across the quad.
            Assert.Equal(1f, v[2].Tu);
            // Opacity 0.5 gives alpha 127: 0.5 × 255 = 127.5, truncated.
            Assert.Equal(127, Alpha(v[0].Color));
            Assert.Same(tex.Texture, d.GetTexture(0));
            // mode 1 takes the vertex colour; the blend goes back to the plain alpha blend
            Assert.Equal(TextureOperation.SelectArg1, d.TextureState[0].ColorOperation);
            Assert.Equal(Blend.InvSourceAlpha, d.RenderState.DestinationBlend);
            tb.render(1.5, 0.1f);
            v = (Quad[])d.LastVertices;
            // With the position slots unbound, the quad covers the viewport from 0,0 to w,h.
            Assert.Equal(0f, v[0].X);
            Assert.Equal(0f, v[0].Y);
            Assert.Equal(w, v[2].X);
            Assert.Equal(h, v[2].Y);
            Assert.Equal(255, Alpha(v[2].Color));
            // Without additive mode, the texture is modulated by the vertex colour.
            Assert.Equal(TextureOperation.Modulate, d.TextureState[0].ColorOperation);
            int n = d.DrawCount;
            tb.render(2.5, 0.1f);
            // A missing texture draws nothing and does not mark the function ShowHighlighted.
            Assert.Equal(n, d.DrawCount);
            Assert.False(none.ShowHighlighted);
            // an opacity past 1 draws opaque
            Function over = F("drawBitmap", 1, "bitmap.png", 7, 1.2f);
            Rig.AddPart(tb, "d", 3, 1, 0, over);
            tb.render(3.5, 0.1f);
            Assert.False(over.ShowHighlighted);
            Assert.Equal(255, Alpha(((Quad[])d.LastVertices)[0].Color));
        }

        [Fact]
        public void DrawBitmapZoomRotateDrawsATurnedSquare()
        {
            TrackBar tb = Rig.Fresh();
            MyTexture tex = Png("zoom.png");
            Device d = Rig.Device;
            float w = d.Viewport.Width, h = d.Viewport.Height;
            // centre 0,0, radius 1, turned 45 degrees (corners on the axes), aspect 1, opacity 0.2
            Rig.AddPart(tb, "a", 0, 1, 0, F("drawBitmapZoomRotate", 1, "zoom.png", 6, 45f, 7, 1f, 8, 0.2f));
            // AlphaEnable is switched off only around this render and back on after it.
            Helper.AlphaEnable = false;
            tb.render(0.5, 0.1f);
            Helper.AlphaEnable = true;
            Quad[] v = (Quad[])d.LastVertices;
            // The left corner is drawn in by Helper.AspectRatio, e.g. 0.5 − 0.5 / (4/3) = 0.125 of
            // the width at 4:3, while the top and bottom corners reach the screen edges.
            Assert.Equal((0.5f - 0.5f / Helper.AspectRatio) * w, v[0].X, 3);
            Assert.Equal(0.5f * h, v[0].Y, 3);
            Assert.Equal(0.5f * w, v[1].X, 3);
            Assert.Equal(0f, v[1].Y, 3);
            Assert.Equal(h, v[3].Y, 3);
            // Opacity 0.2: 0.2 × 255 = 51.
            Assert.Equal(51, Alpha(v[0].Color));
            Assert.Same(tex.Texture, d.GetTexture(0));
            // blends whatever setAlphaFlag said
            Assert.True(d.RenderState.AlphaBlendEnable);
            // an opacity below 0 draws transparent
            Rig.AddPart(tb, "b", 1, 1, 0, F("drawBitmapZoomRotate", 1, "zoom.png", 8, -0.1f));
            tb.render(1.5, 0.1f);
            Assert.Equal(0, Alpha(((Quad[])d.LastVertices)[0].Color));
        }

        [Fact]
        public void BlendColorCoversTheScreenWithTheColour()
        {
            TrackBar tb = Rig.Fresh();
            Device d = Rig.Device;
            // The colour 10, 20, 30 at alpha 0.5.
            Function f = F("blendColor", 1, Color.FromArgb(10, 20, 30), 2, 0.5f);
            Rig.AddPart(tb, "a", 0, 1, 0, f);
            tb.render(0.5, 0.1f);
            CustomVertex.TransformedColored[] v = (CustomVertex.TransformedColored[])d.LastVertices;
            Assert.Equal(0f, v[0].X);
            Assert.Equal(0f, v[0].Y);
            Assert.Equal(d.Viewport.Width, v[2].X);
            Assert.Equal(d.Viewport.Height, v[2].Y);
            // 0.5 × 255 truncates to 127, which becomes the colour's alpha byte.
            Assert.Equal(Color.FromArgb(127, 10, 20, 30).ToArgb(), v[0].Color);
            // depth test back on
            Assert.True(d.RenderState.ZBufferEnable);
            // alpha above 1 is clamped, 0 draws nothing
            Rig.Slot(f, 2).ValFloat = 3;
            tb.render(0.5, 0.1f);
            // The last vertex is checked: 3 is clamped to 1, which gives alpha 255.
            Assert.Equal(255, Alpha(((CustomVertex.TransformedColored[])d.LastVertices)[3].Color));
            int n = d.DrawCount;
            Rig.Slot(f, 2).ValFloat = 0;
            tb.render(0.5, 0.1f);
            // With alpha 0 there is no draw, so the count is unchanged.
            Assert.Equal(n, d.DrawCount);
        }
    }
}
