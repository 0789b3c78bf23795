using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;

namespace DemoEditor.Tests
{
    // The editor as the program starts it (one for all tests, since the program's statics are
    // shared), its timeline and device, the real function library, and files the tests write
    // next to the exe, where the program reads them.
    static class Rig
    {
        static Form1 editor;
        static List<Function> library;

        public static Form1 Editor
        {
            get
            {
                if (editor == null)
                {
                    editor = new Form1(new[] { "editmyass" });
                    typeof(Program).GetField("myForm", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, editor);
                    editor.Show();
                    Application.DoEvents();
                }
                return editor;
            }
        }

        public static TrackBar Timeline
        {
            get { return (TrackBar)Private(Editor, "trackBar"); }
        }

        public static Device Device
        {
            get { return Timeline.DxEngine.Device; }
        }

        public static string Dir
        {
            get { return Application.StartupPath; }
        }

        public static List<Function> Library
        {
            get
            {
                if (library == null)
                {
                    library = new List<Function>();
                    FunctionLibrary.load(library);
                }
                return library;
            }
        }

        public static object Private(object o, string field)
        {
            return o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        // an empty timeline with only the three base scenes, at position 0
        public static TrackBar Fresh()
        {
            TrackBar tb = Timeline;
            tb.clear();
            tb.CurrentPosition = 0;
            return tb;
        }

        // a library function as the editor adds it to a part
        public static Function Fn(string key)
        {
            Function f = Library.Find(x => x.SceneName + "." + x.Name == key);
            return f.clone(new Dictionary<Parameter, Parameter>());
        }

        // the parameter in slot i (IDs are handed out in slot order)
        public static Parameter Slot(Function f, int i)
        {
            Helper.ID = 0;
            f.generateIDs();
            return f.getParameterForID(i);
        }

        // sets slots: floats, strings, colours; a set slot is bound
        public static Function Set(Function f, params object[] slotsAndValues)
        {
            for (int i = 0; i < slotsAndValues.Length; i += 2)
            {
                Parameter p = Slot(f, (int)slotsAndValues[i]);
                object v = slotsAndValues[i + 1];
                if (v is string)
                    p.ValString = (string)v;
                else if (v is System.Drawing.Color)
                    p.Color = (System.Drawing.Color)v;
                else
                    p.ValFloat = Convert.ToSingle(v);
                p.Unbound = false;
            }
            return f;
        }

        public static Part AddPart(TrackBar tb, string name, float start, float length, int track, params Function[] functions)
        {
            Part p = new Part(name, start, length);
            p.Track = track;
            foreach (Function f in functions)
                p.addFunction(f);
            tb.addPart(p);
            return p;
        }

        // a mono 16 bit PCM WAV of a sine (frequency 0: silence)
        public static void WriteWav(string name, float seconds, float frequency, float amplitude, int rate = 22050)
        {
            int n = (int)(seconds * rate);
            using (BinaryWriter w = new BinaryWriter(File.Create(Path.Combine(Dir, name))))
            {
                w.Write(new[] { 'R', 'I', 'F', 'F' }); w.Write(36 + n * 2);
                w.Write(new[] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' }); w.Write(16);
                w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2);
                w.Write((short)2); w.Write((short)16);
                w.Write(new[] { 'd', 'a', 't', 'a' }); w.Write(n * 2);
                for (int i = 0; i < n; i++)
                    w.Write((short)(amplitude * 32767 * Math.Sin(2 * Math.PI * frequency * i / rate)));
            }
        }

        public static string Write(string name, string text)
        {
            string path = Path.Combine(Dir, name.Replace('\\', '/'));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }
    }
}
