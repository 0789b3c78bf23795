/*
 * Wraps a Direct3D effect that is loaded from a stream obtained through FileSystem, sets its
 * parameters by name, and lists them either to the log or as Parameter objects. load compiles the
 * stream and logs exception text and compiler errors. After any failure, a static counter shared
 * by every instance makes the next 100 load calls return false without trying. The SetValue
 * overloads and the listing methods use the effect field, so a successful load must come first.
 */
using System;
using System.Collections.Generic;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;
using System.Drawing;

namespace DemoEditor._3DS
{
    public class MyEffect
    {
        private string name = "";
        private Effect effect;
        /// <summary>
        /// Counts load calls still to skip after a failure. It is set to 100 on error and decreased
        /// by one per skipped call.
        /// </summary>
        private static int reloadWaiter = 0;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public Microsoft.DirectX.Direct3D.Effect Effect
        {
            get { return effect; }
        }
        public bool load(Device device, string fileName)
        {
            bool ok = true;
            if (fileName == null || fileName == "")
                return false;
            if (device == null) return false;
            if (reloadWaiter > 0)
            {
                reloadWaiter--;
                Helper.verboseLine("   deferred");
                return false;
            }
            System.IO.Stream fileStream = FileSystem.getStreamForFilename(fileName);
            string compilationErrors = null;
            try
            {
                // If this throws, effect keeps whatever it held before, while name below still
                // takes the new file name.
                effect = Microsoft.DirectX.Direct3D.Effect.FromStream(device, fileStream, null, null, ShaderFlags.NoPreshader | ShaderFlags.NotCloneable, null, out compilationErrors);
            }
            catch (Exception ex)
            {
                Helper.verboseLine("Errors when loading effect " + fileName + ":\r\n" + ex.ToString());
                if (compilationErrors != null && compilationErrors!="")
                    Helper.verboseLine("DX error:\r\n" + compilationErrors);
                else
                    Helper.verboseLine("Most probably the FX file doesn't exist");
                ok = false;
            }
            if (fileStream != null)
                fileStream.Close();
            if (compilationErrors != null && compilationErrors != "")
            {
                Helper.verboseLine("DX error:\r\n" + compilationErrors);
                ok = false;
            }
            name = fileName;
            if (!ok)
                reloadWaiter = 100;//reload only after 100 frames if error occures
            return ok;
        }
        public void SetValue(string name, float value)
        {
            // Setting a value only when the effect declares a parameter of that name lets callers
            // pass names that a given shader lacks without error.
            if (effect.GetParameter(null, name) != null)
                effect.SetValue(name, value);
        }
        public void SetValue(string name, BaseTexture value)
        {
            // A null texture is ignored, leaving the effect's current value in place.
            if (value == null) return;
            if (effect.GetParameter(null, name) != null)
                effect.SetValue(name, value);
        }
        public void SetValue(string name, ColorValue value)
        {
            if (effect.GetParameter(null, name) != null)
                effect.SetValue(name, value);
        }
        public void SetValue(string name, Color value)
        {
            // The Color's byte channels are passed to ColorValue in R, G, B, A order.
            if (effect.GetParameter(null, name) != null)
                effect.SetValue(name, new ColorValue(value.R, value.G, value.B, value.A));
        }
        public void SetValue(string name, Matrix value)
        {
            if (effect.GetParameter(null, name) != null)
                effect.SetValue(name, value);
        }
        public void SetValue(string name, Vector4 value)
        {
            if (effect.GetParameter(null, name) != null)
                effect.SetValue(name, value);
        }

        public void log()
        {
            int i = 0;
            // Walks the parameters by index and, for float types, reads as many values as the
            // description has columns.
            while (i < effect.Description.Parameters)
            {
                EffectHandle e = effect.GetParameter(null, i);
                ParameterDescription pd = effect.GetParameterDescription(e);
                Helper.verboseLine("effect "+name+" par " + i + " " + pd.Name + " type " + pd.Type + " cols " + pd.Columns + " semantics " + pd.Semantic);
                if (pd.Type == ParameterType.Float)
                {
                    float[] values= effect.GetValueFloatArray(e, pd.Columns);
                    for (int k = 0; k < values.Length; k++)
                        Helper.verboseLine("   " + k + ": " + values[k]);
                }
                i++;
            }
        }

        public List<Parameter> getParameters()
        {
            List<Parameter> paras = new List<Parameter>();
            for(int i=0;i<effect.Description.Parameters;i++)
            {
                Parameter p=null;
                EffectHandle e = effect.GetParameter(null, i);
                ParameterDescription pd = effect.GetParameterDescription(e);
                // Only parameters with the semantic "color" or "single" become Parameter objects;
                // all others are skipped. A color float of 0.5 becomes (byte)127.5, which is 127.
                if (pd.Semantic == "color")
                {
                    float[] v = effect.GetValueFloatArray(e, pd.Columns);
                    p = new Parameter(pd.Name, (byte)(v[0] * 255), (byte)(v[1] * 255), (byte)(v[2] * 255), (byte)(v[3] * 255));
                }
                if (pd.Semantic == "single")
                {
                    float[] v = effect.GetValueFloatArray(e, pd.Columns);
                    // A single-value parameter takes only the first float read.
                    p = new Parameter(pd.Name, v[0]);
                }
                if (p != null)
                {
                    p.Unbound = true;
                    p.Dynamic = true;
                    paras.Add(p);
                }
            }
            // When no parameter matches, the method returns null rather than an empty list, so
            // callers must check for null.
            if (paras.Count == 0) return null;
            return paras;
        }
    }
}
