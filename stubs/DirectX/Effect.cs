// A stand-in for Managed DirectX, no rasterising: an effect read from HLSL text. Its top-level
// float, vector, matrix and texture variables (with semantic and initial value) become
// parameters whose values can be set and read back; its techniques and passes are counted.
// No shader is compiled or run.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.DirectX.Direct3D
{
    // Names a parameter or technique; a string converts to it, as in Managed DirectX.
    public class EffectHandle
    {
        internal string Name;
        internal EffectHandle(string name) { Name = name; }
        public static implicit operator EffectHandle(string name) { return name == null ? null : new EffectHandle(name); }
        public override string ToString() { return Name; }
    }

    public struct ParameterDescription
    {
        public string Name, Semantic;
        public ParameterType Type;
        public int Rows, Columns;
    }

    public struct EffectDescription
    {
        public int Parameters;
    }

    public class Effect
    {
        private class Param
        {
            public ParameterDescription Desc;
            public float[] Values;
        }

        private List<Param> parameters = new List<Param>();
        private List<KeyValuePair<string, int>> techniques = new List<KeyValuePair<string, int>>();
        private int technique;

        private static readonly Regex comments = new Regex(@"//[^\n]*|/\*.*?\*/|^\s*#[^\n]*", RegexOptions.Singleline | RegexOptions.Multiline);
        private static readonly Regex variable = new Regex(
            @"^(?:(?:uniform|shared|extern|const|volatile)\s+)*(float|half|int|bool|texture\w*)([1-4])?(?:x([1-4]))?\s+(\w+)\s*(?::\s*(\w+))?\s*(?:<.*>)?\s*(?:=(.*))?$",
            RegexOptions.Singleline | RegexOptions.IgnoreCase);
        private static readonly Regex techniqueHead = new Regex(@"^technique\w*\s*(\w*)", RegexOptions.IgnoreCase);
        private static readonly Regex pass = new Regex(@"\bpass\b");
        private static readonly Regex number = new Regex(@"(?<![\w.])[-+]?(?:\d+\.?\d*|\.\d+)(?:[eE][-+]?\d+)?");

        private Effect() { }

        // A missing stream throws; text that does not parse or has no technique gives
        // compilation errors and throws.
        public static Effect FromStream(Device device, Stream stream, object includeFile, string skipConstants, ShaderFlags flags, object pool, out string compilationErrors)
        {
            // The device, include handler, skipped constants, flags and pool are ignored, and
            // preprocessor lines are blanked out along with comments, so an #include or #define
            // has no effect, unlike the Direct3D effect compiler.
            compilationErrors = null;
            if (stream == null)
                throw new ArgumentNullException("stream");
            string text = new StreamReader(stream).ReadToEnd();
            Effect e = new Effect();
            compilationErrors = e.parse(comments.Replace(text, " "));
            if (compilationErrors != null)
                throw new DirectXException("Effect compilation failed: " + compilationErrors, (int)ResultCode.InvalidCall);
            return e;
        }

        // Splits the text into top-level statements: ';' ends one outside braces and
        // annotations, a closing brace ends a function or technique.
        private string parse(string text)
        {
            StringBuilder st = new StringBuilder();
            int depth = 0, angle = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '"')
                {
                    int end = text.IndexOf('"', i + 1);
                    if (end < 0)
                        return "error: unterminated string";
                    st.Append(text, i, end - i + 1);
                    i = end;
                    continue;
                }
                if (depth == 0 && c == '<') angle++;
                if (depth == 0 && c == '>' && angle > 0) angle--;
                if (c == '{') depth++;
                if (c == '}' && --depth < 0)
                    return "error: unexpected '}'";
                if (depth == 0 && c == ';' && angle == 0)
                {
                    statement(st.ToString().Trim());
                    st.Length = 0;
                    continue;
                }
                st.Append(c);
                if (c == '}' && depth == 0)
                {
                    string s = st.ToString().Trim();
                    string head = s.Substring(0, s.IndexOf('{'));
                    if (head.Contains("(") || techniqueHead.IsMatch(s))
                    {
                        statement(s);
                        st.Length = 0;
                    }
                }
            }
            if (depth != 0)
                return "error: missing '}'";
            if (techniques.Count == 0)
                return "error: the effect has no technique";
            return null;
        }

        private void statement(string s)
        {
            Match m = techniqueHead.Match(s);
            if (m.Success)
            {
                techniques.Add(new KeyValuePair<string, int>(m.Groups[1].Value, pass.Matches(s).Count));
                return;
            }
            m = variable.Match(s);
            if (!m.Success)
                return;
            string type = m.Groups[1].Value.ToLowerInvariant();
            ParameterType t = ParameterType.Float;
            if (type == "int") t = ParameterType.Integer;
            else if (type == "bool") t = ParameterType.Boolean;
            else if (type.StartsWith("texture") && !Enum.TryParse(type, true, out t))
                return;
            Param p = new Param();
            p.Desc.Name = m.Groups[4].Value;
            p.Desc.Semantic = m.Groups[5].Value;
            p.Desc.Type = t;
            if (t != ParameterType.Float && t != ParameterType.Integer && t != ParameterType.Boolean)
                p.Values = new float[0];
            else
            {
                p.Desc.Columns = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 1;
                p.Desc.Rows = 1;
                if (m.Groups[3].Success)
                {
                    p.Desc.Rows = p.Desc.Columns;
                    p.Desc.Columns = int.Parse(m.Groups[3].Value);
                }
                p.Values = new float[p.Desc.Rows * p.Desc.Columns];
                MatchCollection init = number.Matches(m.Groups[6].Value);
                for (int i = 0; i < init.Count && i < p.Values.Length; i++)
                    p.Values[i] = float.Parse(init[i].Value, CultureInfo.InvariantCulture);
            }
            parameters.Add(p);
        }

        private Param find(EffectHandle h)
        {
            if (h != null)
                foreach (Param p in parameters)
                    if (p.Desc.Name == h.Name)
                        return p;
            throw new DirectXException("No parameter " + h, (int)ResultCode.InvalidCall);
        }

        public EffectDescription Description
        {
            get { return new EffectDescription { Parameters = parameters.Count }; }
        }

        // parent is for nested parameters, which this stand-in has none of.
        public EffectHandle GetParameter(EffectHandle parent, int index)
        {
            return index >= 0 && index < parameters.Count ? new EffectHandle(parameters[index].Desc.Name) : null;
        }

        public EffectHandle GetParameter(EffectHandle parent, string name)
        {
            foreach (Param p in parameters)
                if (p.Desc.Name == name)
                    return new EffectHandle(name);
            return null;
        }

        public ParameterDescription GetParameterDescription(EffectHandle parameter) { return find(parameter).Desc; }

        // count values from the start; those beyond the parameter's size read as 0.
        public float[] GetValueFloatArray(EffectHandle parameter, int count)
        {
            float[] v = new float[count];
            float[] values = find(parameter).Values;
            Array.Copy(values, v, Math.Min(count, values.Length));
            return v;
        }

        private void set(EffectHandle parameter, params float[] v)
        {
            float[] values = find(parameter).Values;
            Array.Copy(v, values, Math.Min(v.Length, values.Length));
        }

        public void SetValue(EffectHandle parameter, float value) { set(parameter, value); }
        public void SetValue(EffectHandle parameter, Vector4 value) { set(parameter, value.X, value.Y, value.Z, value.W); }
        public void SetValue(EffectHandle parameter, ColorValue value) { set(parameter, value.Red, value.Green, value.Blue, value.Alpha); }
        public void SetValue(EffectHandle parameter, Matrix value) { set(parameter, value.ToArray()); }
        /// <summary>
        /// The texture is not kept: only the parameter's existence is checked, so nothing can be
        /// read back.
        /// </summary>
        public void SetValue(EffectHandle parameter, BaseTexture value) { find(parameter); }

        // An unknown technique throws, as Direct3D refuses it.
        public EffectHandle Technique
        {
            get { return new EffectHandle(techniques[technique].Key); }
            set
            {
                int i = techniques.FindIndex(t => value != null && t.Key == value.Name);
                if (i < 0)
                    throw new DirectXException("No technique " + value, (int)ResultCode.InvalidCall);
                technique = i;
            }
        }

        // Returns the number of passes of the current technique.
        public int Begin(FX flags) { return techniques[technique].Value; }
        /// <summary>
        /// Passes set no states or shaders on the device, unlike Direct3D, where BeginPass applies
        /// the pass; Begin also ignores its flags.
        /// </summary>
        public void BeginPass(int pass) { }
        public void EndPass() { }
        public void End() { }
    }
}
