/*
 * Holds keyframes of one float as parallel frame and value lists and evaluates them with the
 * spline in Parameter; keys are used in the order they were added.
 */
using System.Collections.Generic;

namespace DemoEditor._3DS
{
    public class FloatAnimation
    {
        public void addKey(float frame, float value)
        {
            frames.Add(frame);
            values.Add(value);
        }

        public void evaluate(float frame, ref float output)
        {
            // With no keys, output keeps the value the caller passed in.
            if (frames.Count > 0)
            {
                output = Parameter.splineValue(frames.ToArray(), values.ToArray(), frame);
            }
        }

        public void dump()
        {
            for (int i = 0; i < frames.Count; i++)
            {
                Helper.verboseLine("Frame " + frames[i] + ": " + values[i]);
            }
        }

        List<float> frames = new List<float>();
        List<float> values = new List<float>();
    }
}
