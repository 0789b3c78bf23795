/*
 * Draws 2D overlays with Direct3D: a textured quad placed by its corner, a textured quad placed by
 * centre, radius and rotation, and a flat colour wash. fx picks the drawing method by name. Each
 * method reads its settings from the parameter list, using a default where a parameter is unbound
 * and evaluating bound ones at the current time. Every method draws pre-transformed vertices as a
 * two-triangle fan and sets the device states it relies on first. The textured methods reset the
 * blend factors afterwards so the next draw starts from standard alpha blending.
 */
using System;
using System.Collections.Generic;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using DemoEditor._3DS;

namespace DemoEditor
{
    public class Scene2D : Scene
    {
        private Microsoft.DirectX.Direct3D.Device device;
        private TrackBar owner;

        public Scene2D(Microsoft.DirectX.Direct3D.Device deviceIn, TrackBar owner)
        {
            name = "Scene2D";
            device = deviceIn;
            this.owner = owner;
        }

        /// <summary>
        /// An unknown name is only logged, and nothing is drawn.
        /// </summary>
        public override void fx(string fxName, List<Parameter> parameters, double time, float deltaTime)
        {
            switch (fxName)
            {
                case "drawBitmap":
                    drawBitmap(parameters, time, deltaTime);
                    return;
                case "drawBitmapZoomRotate":
                    drawBitmapZoomRotate(parameters, time, deltaTime);
                    return;
                case "blendColor":
                    blendColor(parameters, time, deltaTime);
                    return;
            }
            Helper.verboseLine("Function " + fxName + " doesn't exist in " + GetType().Name);
        }

        /// <summary>
        /// Parameters: 1 is the texture name, 2 an optional effect name, 3 to 6 are x, y, width and
        /// height in the units Helper converts to screen pixels, 7 is opacity and 8 is blend mode.
        /// Unbound geometry defaults to x -1, y 1, width 2 and height 2, which spans -1..1 on both
        /// axes.
        /// </summary>
        void drawBitmap(List<Parameter> parameters, double time, float deltaTime)
        {
            // x, y == upper left
            CustomVertex.TransformedColoredTextured[] v = new CustomVertex.TransformedColoredTextured[4];
            string filename = parameters[1].ValString;
            string effectname = parameters[2].ValString;
            float x = -1, y = 1, width = 2, height = 2, opacity = 1;
            int mode = 0;

            if (!parameters[3].Unbound) x = parameters[3].getFloatValue((float)time, deltaTime);
            if (!parameters[4].Unbound) y = parameters[4].getFloatValue((float)time, deltaTime);
            if (!parameters[5].Unbound) width = parameters[5].getFloatValue((float)time, deltaTime);
            if (!parameters[6].Unbound) height = parameters[6].getFloatValue((float)time, deltaTime);
            if (!parameters[7].Unbound) opacity = parameters[7].getFloatValue((float)time, deltaTime);
            opacity = Math.Max(0, Math.Min(1, opacity));
            // The mode is truncated to an int, so 1.7 becomes mode 1.
            if (!parameters[8].Unbound) mode = (int)parameters[8].getFloatValue((float)time, deltaTime);

            // If the manager does not resolve the texture name, nothing is drawn and device state
            // is left untouched.
            MyTexture tex = Helper.textureManager.getTextureByName(filename);
            if (tex == null) return;

            // Texture coordinates stop at the part of the texture the viewport uses. For example,
            // a 640-pixel viewport in a 1024-pixel-wide texture gives u up to 0.625, so the unused
            // area is not stretched onto the quad. Without viewport sizes, the full range 1.0 is
            // used.
            float screenWidth = 1, screenHeight = 1;
            if (tex.ViewPortHeight > 0)
                screenHeight = (float)tex.ViewPortHeight / (float)tex.Height;
            if (tex.ViewPortWidth > 0)
                screenWidth = (float)tex.ViewPortWidth / (float)tex.Width;

            // y is the top edge, so the bottom row sits at y - height. Opacity was clamped to 0..1
            // above, since FromArgb rejects an alpha outside 0..255.
            v[0] = new CustomVertex.TransformedColoredTextured(Helper.getScreenXFromUni(x), Helper.getScreenYFromUni(y - height), 0, 1, System.Drawing.Color.FromArgb((int)(opacity * 255), 255, 255, 255).ToArgb(), 0, 0);
            // The vertices run bottom-left, bottom-right, top-right, top-left so the fan covers
            // the rectangle. The vertex colour is white with opacity as alpha, which the stage
            // later multiplies into the texture.
            v[1] = new CustomVertex.TransformedColoredTextured(Helper.getScreenXFromUni(x + width), Helper.getScreenYFromUni(y - height), 0, 1, System.Drawing.Color.FromArgb((int)(opacity * 255), 255, 255, 255).ToArgb(), screenWidth, 0);
            v[2] = new CustomVertex.TransformedColoredTextured(Helper.getScreenXFromUni(x + width), Helper.getScreenYFromUni(y), 0, 1, System.Drawing.Color.FromArgb((int)(opacity * 255), 255, 255, 255).ToArgb(), screenWidth, screenHeight);
            v[3] = new CustomVertex.TransformedColoredTextured(Helper.getScreenXFromUni(x), Helper.getScreenYFromUni(y), 0, 1, System.Drawing.Color.FromArgb((int)(opacity * 255), 255, 255, 255).ToArgb(), 0, screenHeight);

            device.SetTexture(0, tex.Texture);
            device.RenderState.SourceBlend = Blend.SourceAlpha;
            device.RenderState.DestinationBlend = Blend.InvSourceAlpha;
            // no second texture
            device.TextureState[1].ColorOperation = TextureOperation.Disable;
            device.TextureState[1].AlphaOperation = TextureOperation.Disable;
            // texture0 without effect
            device.TextureState[0].ColorOperation = TextureOperation.Modulate;
            // The net effect once the settings after the switch apply: the default mode multiplies
            // the texture by the white vertex colour and opacity and alpha-blends normally. Mode 1
            // keeps SelectArg1, but ColorArgument1 is set back to TextureColor below, so it
            // outputs the plain texture colour with texture alpha times opacity, added onto the
            // target (destination factor One). Mode 2 writes destination times (1 minus source
            // colour), so bright texels darken the image and black ones leave it unchanged.
            switch (mode)
            {
                // only modulate colors
                default:
                    break;
                case 1:
                    device.TextureState[0].ColorOperation = TextureOperation.Add;
                    device.TextureState[0].ColorOperation = TextureOperation.SelectArg1;
                    device.TextureState[0].ColorArgument1 = TextureArgument.Diffuse;
                    device.TextureState[0].AlphaOperation = TextureOperation.SelectArg1;
                    device.TextureState[0].AlphaArgument1 = TextureArgument.Diffuse;
                    device.RenderState.SourceBlend = Blend.SourceAlpha;
                    device.RenderState.DestinationBlend = Blend.One;
                    break;
                case 2:
                    device.TextureState[0].ColorOperation = TextureOperation.Modulate;
                    device.RenderState.SourceBlend = Blend.Zero;
                    device.RenderState.DestinationBlend = Blend.InvSourceColor;
                    break;
            }
            device.TextureState[0].ColorArgument1 = TextureArgument.TextureColor;
            device.TextureState[0].ColorArgument2 = TextureArgument.Diffuse;
            device.TextureState[0].AlphaOperation = TextureOperation.Modulate;
            device.TextureState[0].AlphaArgument1 = TextureArgument.TextureColor;
            device.TextureState[0].AlphaArgument2 = TextureArgument.Diffuse;
            device.RenderState.Lighting = false;
            // Whether blending is on at all comes from Helper.AlphaEnable, unlike
            // drawBitmapZoomRotate, which always turns it on.
            device.RenderState.AlphaBlendEnable = Helper.AlphaEnable;
            device.RenderState.ColorWriteEnable = ColorWriteEnable.RedGreenBlueAlpha;
            device.TextureState[0].TextureCoordinateIndex = 0;
            device.RenderState.CullMode = Cull.None;
            device.VertexFormat = VertexFormats.Texture1 | VertexFormats.Diffuse | VertexFormats.Transformed;

            // An effect is used only when a name is given and Helper finds it. Otherwise the quad
            // is drawn with the fixed-function states above.
            Effect effect = null;
            if (effectname != "")
            {
                MyEffect e = Helper.getEffectByName(effectname);
                if (e != null)
                {
                    effect = e.Effect;
                }
            }
            if (effect != null) // draw with effect
            {
                // The effect receives time, deltaTime and the texture as texture0, and it must
                // contain a technique named "tester". The quad is drawn once for each pass that
                // Begin reports.
                effect.SetValue("time", (float)time);
                effect.SetValue("deltaTime", deltaTime);
                effect.SetValue("texture0", tex.Texture);
                effect.Technique = "tester";
                int passes = effect.Begin(0);
                for (int i = 0; i < passes; i++)
                {
                    effect.BeginPass(i);
                    device.DrawUserPrimitives(Microsoft.DirectX.Direct3D.PrimitiveType.TriangleFan, 2, v);
                    effect.EndPass();
                }
                effect.End();
            }
            else
            {
                device.DrawUserPrimitives(Microsoft.DirectX.Direct3D.PrimitiveType.TriangleFan, 2, v);
            }

            // Restores the blend factors that modes 1 and 2 change, so the next draw starts from
            // standard alpha blending. Texture stage settings stay as set here.
            device.RenderState.DestinationBlend = Blend.InvSourceAlpha;
            device.RenderState.SourceBlend = Blend.SourceAlpha;
        }

        /// <summary>
        /// Parameters: 1 is the texture, 2 the effect, 3 and 4 the centre x and y (default 0, 0), 5
        /// the radius from centre to corner (default 1), 6 the rotation in degrees, 7 the vertical
        /// aspect divisor, 8 opacity and 9 the mode. The modes give the same blend setups as in
        /// drawBitmap.
        /// </summary>
        void drawBitmapZoomRotate(List<Parameter> parameters, double time, float deltaTime)
        {
            CustomVertex.TransformedColoredTextured[] v = new CustomVertex.TransformedColoredTextured[4];
            string filename = parameters[1].ValString;
            string effectname = parameters[2].ValString;
            float x = 0, y = 0, radius = 1, rotation = 0, aspectRatio = 1, opacity = 1;
            int mode = 0;

            if (!parameters[3].Unbound) x = parameters[3].getFloatValue((float)time, deltaTime);
            if (!parameters[4].Unbound) y = parameters[4].getFloatValue((float)time, deltaTime);
            if (!parameters[5].Unbound) radius = parameters[5].getFloatValue((float)time, deltaTime);
            if (!parameters[6].Unbound) rotation = parameters[6].getFloatValue((float)time, deltaTime);
            if (!parameters[7].Unbound) aspectRatio = parameters[7].getFloatValue((float)time, deltaTime);
            if (!parameters[8].Unbound) opacity = parameters[8].getFloatValue((float)time, deltaTime);
            opacity = Math.Max(0, Math.Min(1, opacity));
            if (!parameters[9].Unbound) mode = (int)parameters[9].getFloatValue((float)time, deltaTime);

            MyTexture tex = Helper.textureManager.getTextureByName(filename);
            if (tex == null) return;

            // Converts degrees to radians after subtracting 45, so rotation 0 puts the corners on
            // the diagonals. At -45 degrees, cos is 0.707 and sin is -0.707, giving corners at x ±
            // 0.707·r and y ± 0.707·r: an upright square.
            rotation = (rotation - 45f) / 180f * (float)Math.PI;

            // Each corner is offset by the radius along a direction 90 degrees from the previous
            // corner, in the order bottom-left, bottom-right, top-right, top-left at rotation 0.
            // Horizontal offsets are divided by Helper.AspectRatio and vertical ones by the
            // aspectRatio parameter. The whole texture (0..1) is mapped, without drawBitmap's
            // viewport scaling.
            v[0] = new CustomVertex.TransformedColoredTextured(Helper.getScreenXFromUni(x - (float)Math.Cos(rotation) * radius / Helper.AspectRatio), Helper.getScreenYFromUni(y + (float)Math.Sin(rotation) * radius / aspectRatio), 0, 1, System.Drawing.Color.FromArgb((int)(opacity * 255), 255, 255, 255).ToArgb(), 0, 0);
            v[1] = new CustomVertex.TransformedColoredTextured(Helper.getScreenXFromUni(x - (float)Math.Sin(rotation) * radius / Helper.AspectRatio), Helper.getScreenYFromUni(y - (float)Math.Cos(rotation) * radius / aspectRatio), 0, 1, System.Drawing.Color.FromArgb((int)(opacity * 255), 255, 255, 255).ToArgb(), 1, 0);
            v[2] = new CustomVertex.TransformedColoredTextured(Helper.getScreenXFromUni(x + (float)Math.Cos(rotation) * radius / Helper.AspectRatio), Helper.getScreenYFromUni(y - (float)Math.Sin(rotation) * radius / aspectRatio), 0, 1, System.Drawing.Color.FromArgb((int)(opacity * 255), 255, 255, 255).ToArgb(), 1, 1);
            v[3] = new CustomVertex.TransformedColoredTextured(Helper.getScreenXFromUni(x + (float)Math.Sin(rotation) * radius / Helper.AspectRatio), Helper.getScreenYFromUni(y + (float)Math.Cos(rotation) * radius / aspectRatio), 0, 1, System.Drawing.Color.FromArgb((int)(opacity * 255), 255, 255, 255).ToArgb(), 0, 1);

            device.SetTexture(0, tex.Texture);
            device.RenderState.SourceBlend = Blend.SourceAlpha;
            device.RenderState.DestinationBlend = Blend.InvSourceAlpha;
            // no second texture
            device.TextureState[1].ColorOperation = TextureOperation.Disable;
            device.TextureState[1].AlphaOperation = TextureOperation.Disable;
            // texture0 without effect
            device.TextureState[0].ColorOperation = TextureOperation.Modulate;
            switch (mode)
            {
                // only modulate colors
                default:
                    break;
                case 1:
                    device.TextureState[0].ColorOperation = TextureOperation.Add;
                    device.TextureState[0].ColorOperation = TextureOperation.SelectArg1;
                    device.TextureState[0].ColorArgument1 = TextureArgument.Diffuse;
                    device.TextureState[0].AlphaOperation = TextureOperation.SelectArg1;
                    device.TextureState[0].AlphaArgument1 = TextureArgument.Diffuse;
                    device.RenderState.SourceBlend = Blend.SourceAlpha;
                    device.RenderState.DestinationBlend = Blend.One;
                    break;
                case 2:
                    device.TextureState[0].ColorOperation = TextureOperation.Modulate;
                    device.RenderState.SourceBlend = Blend.Zero;
                    device.RenderState.DestinationBlend = Blend.InvSourceColor;
                    break;
            }
            device.TextureState[0].ColorArgument1 = TextureArgument.TextureColor;
            device.TextureState[0].ColorArgument2 = TextureArgument.Diffuse;
            device.TextureState[0].AlphaOperation = TextureOperation.Modulate;
            device.TextureState[0].AlphaArgument1 = TextureArgument.TextureColor;
            device.TextureState[0].AlphaArgument2 = TextureArgument.Diffuse;
            // Blending is always turned on here.
            device.RenderState.AlphaBlendEnable = true;
            device.RenderState.Lighting = false;
            device.TextureState[0].TextureCoordinateIndex = 0;
            device.RenderState.CullMode = Cull.None;
            device.VertexFormat = VertexFormats.Texture1 | VertexFormats.Diffuse | VertexFormats.Transformed;

            Effect effect = null;
            if (effectname != "")
            {
                MyEffect e = Helper.getEffectByName(effectname);
                if (e != null)
                {
                    effect = e.Effect;
                }
            }
            if (effect != null) // draw with effect
            {
                effect.SetValue("time", (float)time);
                effect.SetValue("deltaTime", deltaTime);
                effect.SetValue("texture0", tex.Texture);
                effect.Technique = "tester";
                int passes = effect.Begin(0);
                for (int i = 0; i < passes; i++)
                {
                    effect.BeginPass(i);
                    device.DrawUserPrimitives(Microsoft.DirectX.Direct3D.PrimitiveType.TriangleFan, 2, v);
                    effect.EndPass();
                }
                effect.End();
            }
            else
            {
                device.DrawUserPrimitives(Microsoft.DirectX.Direct3D.PrimitiveType.TriangleFan, 2, v);
            }

            device.RenderState.DestinationBlend = Blend.InvSourceAlpha;
            device.RenderState.SourceBlend = Blend.SourceAlpha;
        }

        /// <summary>
        /// Parameters: 1 is the colour (default black) and 2 is alpha (default 1). The colour is
        /// blended over a quad spanning -1..1 on both axes. Alpha of 0 or less draws nothing, and
        /// alpha above 1 is clamped; for example, 0.5 gives an alpha byte of 127.
        /// </summary>
        void blendColor(List<Parameter> parameters, double time, float deltaTime)
        {
            CustomVertex.TransformedColored[] v = new CustomVertex.TransformedColored[4];
            float alpha = 1;
            System.Drawing.Color col = System.Drawing.Color.Black;

            if (!parameters[1].Unbound) col = parameters[1].Color;
            if (!parameters[2].Unbound) alpha = parameters[2].getFloatValue((float)time, deltaTime);

            if (alpha <= 0)
                return;
            else if (alpha > 1)
                alpha = 1;

            int color = System.Drawing.Color.FromArgb((int)(alpha * 255), col.R, col.G, col.B).ToArgb();

            v[0] = new CustomVertex.TransformedColored(Helper.getScreenXFromUni(-1), Helper.getScreenYFromUni(-1), 0, 1, color);
            v[1] = new CustomVertex.TransformedColored(Helper.getScreenXFromUni(1), Helper.getScreenYFromUni(-1), 0, 1, color);
            v[2] = new CustomVertex.TransformedColored(Helper.getScreenXFromUni(1), Helper.getScreenYFromUni(1), 0, 1, color);
            v[3] = new CustomVertex.TransformedColored(Helper.getScreenXFromUni(-1), Helper.getScreenYFromUni(1), 0, 1, color);

            device.RenderState.AlphaBlendEnable = true;
            device.RenderState.SourceBlend = Blend.SourceAlpha;
            device.RenderState.DestinationBlend = Blend.InvSourceAlpha;
            device.RenderState.BlendOperation = BlendOperation.Add;
            device.RenderState.Lighting = false;
            // No texture is sampled: stage 0 passes the vertex colour and alpha straight through.
            device.TextureState[0].ColorOperation = TextureOperation.SelectArg1;
            device.TextureState[0].ColorArgument1 = TextureArgument.Diffuse;
            device.TextureState[0].AlphaOperation = TextureOperation.SelectArg1;
            device.TextureState[0].AlphaArgument1 = TextureArgument.Diffuse;
            device.TextureState[1].ColorOperation = TextureOperation.Disable;
            device.TextureState[1].AlphaOperation = TextureOperation.Disable;
            device.RenderState.CullMode = Cull.None;
            // Depth testing is off so the wash covers everything already drawn. Afterwards depth
            // testing and lighting are switched on rather than set back to their earlier values.
            device.RenderState.ZBufferEnable = false;
            device.VertexFormat = VertexFormats.Transformed | VertexFormats.Diffuse;
            device.DrawUserPrimitives(Microsoft.DirectX.Direct3D.PrimitiveType.TriangleFan, 2, v);

            device.RenderState.AlphaBlendEnable = true;
            device.RenderState.ZBufferEnable = true;
            device.RenderState.Lighting = true;
        }
    }
}
