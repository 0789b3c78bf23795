/*
 * Animates a 3D position by keeping one value list per axis, all sharing one frame list, and
 * evaluating each axis as its own spline through Parameter.
 */
namespace DemoEditor._3DS
{
    using System.Collections.Generic;
    using Microsoft.DirectX;

    public class PositionAnimation
    {
        public void addKey(float frame, Vector3 pos)
        {
            frames.Add(frame);
            x.Add(pos.X);
            y.Add(pos.Y);
            z.Add(pos.Z);
        }

        public void evaluate(float frame, ref Vector3 output)
        {
            // Without keys, the output vector is left as passed in.
            if (frames.Count > 0)
            {
                // Each axis is splined separately, so its curve depends only on that axis' keys.
                output = new Vector3(
                Parameter.splineValue(frames.ToArray(), x.ToArray(), frame),
                Parameter.splineValue(frames.ToArray(), y.ToArray(), frame),
                Parameter.splineValue(frames.ToArray(), z.ToArray(), frame));
            }
        }

        public void dump()
        {
            for (int i = 0; i < frames.Count; i++)
            {
                Helper.verbose("Frame " + frames[i] + ":");
                Helper.verboseLine("  " + x[i] + " / " + y[i] + " / " + z[i]);
            }
        }

        List<float> frames = new List<float>();
        List<float> x = new List<float>();
        List<float> y = new List<float>();
        List<float> z = new List<float>();
    }
}
