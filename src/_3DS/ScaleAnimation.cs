/*
 * Stores scale keyframes and samples them. Each key's frame and X, Y and Z values go into parallel
 * lists in the order they were added, and evaluate interpolates each axis on its own through
 * Parameter.splineValue.
 */
using System.Collections.Generic;
using Microsoft.DirectX;

namespace DemoEditor._3DS
{
    public class ScaleAnimation
    {
        /// <summary>
        /// Index i in all four lists belongs to one key.
        /// </summary>
        List<float> frames = new List<float>();
        List<float> x = new List<float>();
        List<float> y = new List<float>();
        List<float> z = new List<float>();

        public void addKey(float frame, Vector3 scale)
        {
            frames.Add(frame);
            x.Add(scale.X);
            y.Add(scale.Y);
            z.Add(scale.Z);
        }

        /// <summary>
        /// With no keys, output keeps the value the caller passed in.
        /// </summary>
        public void evaluate(float frame, ref Vector3 output)
        {
            if (frames.Count > 0)
            {
                output = new Vector3(Parameter.splineValue(frames.ToArray(), x.ToArray(), frame), Parameter.splineValue(frames.ToArray(), y.ToArray(), frame), Parameter.splineValue(frames.ToArray(), z.ToArray(), frame));
            }
        }
    }
}
