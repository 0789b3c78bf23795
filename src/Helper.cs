/*
 * Static services shared across the editor: the Direct3D device, a name-keyed cache of loaded
 * effects, window and logging flags, a unique ID counter and a seeded random generator, plus small
 * math, time, path and parsing helpers. setDevice must run before effects load or coordinates are
 * mapped, since both read the stored device. All logging goes through verbose, which writes
 * demo.log, echoes to Form1.LogWindow when it is present and shows the text in the status bar.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Forms;
using DemoEditor._3DS;

namespace DemoEditor {
    internal class Helper {

        // Variables for 3D Device handling
        private static Microsoft.DirectX.Direct3D.Device device = null;
        private static List<MyEffect> effects = new List<MyEffect>();

        // logging
        private static int logCounter = 0;
        private static bool verboseFlag = true;
        private static bool startOfNewLine = true;

        // device properties
        private static float aspectRatio = 1.3333f;
        private static MultiSampleType aaType = MultiSampleType.None;

        // misc
        private static bool synced = true;
        private static bool blockClosingEvent = false;
        private static bool isClosing = false;

        public static bool AlphaEnable {
            get { return Helper.alphaEnable; }
            set { Helper.alphaEnable = value; }
        }
        private static bool alphaEnable = true;

        // unique ID generator
        private static int id = 0;
        public static int ID {
            // Returns the current value, then advances it: with id at 5 a read yields 5 and leaves
            // 6 for the next read; assigning sets what the next read returns.
            get { id++; return id-1;  }
            set { id=value; }
        }

        //for the timeline clock
        private static Stopwatch localStopwatch = new Stopwatch();
        // texture management
        public static TextureManager textureManager = new TextureManager();

        public static int LogCounter {
            get { return Helper.logCounter; }
        }

        public static bool VerboseFlag {
            get { return Helper.verboseFlag; }
            set { Helper.verboseFlag = value; }
        }

        public static float AspectRatio {
            get { return Helper.aspectRatio; }
            set { Helper.aspectRatio = value; }
        }

        public static MultiSampleType AAType {
            get { return Helper.aaType; }
            set { Helper.aaType = value; }
        }

        public static bool Synced {
            get { return Helper.synced; }
            set { Helper.synced = value; }
        }

        public static bool BlockClosingEvent {
            get { return Helper.blockClosingEvent; }
            set { Helper.blockClosingEvent = value; }
        }

        public static bool IsClosing {
            get { return Helper.isClosing; }
            set { Helper.isClosing = value; }
        }

        /// <summary>
        /// Also hands the device to textureManager, whose device MyTexture.init builds render
        /// targets on, and starts the stopwatch behind log timestamps, which read 0.000 until this
        /// runs.
        /// </summary>
        public static void setDevice(Microsoft.DirectX.Direct3D.Device deviceIn) {
            device = deviceIn;
            textureManager.Device = deviceIn;
            localStopwatch.Start();
        }

        // Helpfull functions

        public static float degToRad(float deg) {
            return (deg / 180) * (float)Math.PI;
        }

        public static float radToDeg(float rad) {
            return (rad / (float)Math.PI) * 180;
        }

        /// <summary>
        /// Application.Exit only queues the shutdown and returns, so code after an errorExit call
        /// still runs.
        /// </summary>
        public static void errorExit(string msg) {
            verboseLine("errorExit: " + msg);
            MessageBox.Show(msg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            Application.Exit();
        }

        /// <summary>
        /// Truncates rather than rounds: 75.25 with 2 digits gives 1:15.25 (7525 % 100 = 25), and
        /// 60.0625 gives 1:00.06 since 6006.25 % 100 truncates to 6, padded to 06. Minutes are
        /// never wrapped into hours.
        /// </summary>
        public static string getTimeString(float time, int digits) {
            string fractionString;
            if (digits > 0) {
                double factor = Math.Pow(10, digits);
                fractionString = "" + Math.Truncate((time * factor) % factor);
                return "" + Math.Truncate(time / 60) + ":" + Math.Truncate(((time % 60) / 10)) + "" + Math.Truncate(((time % 60) % 10)) + "." + fractionString.PadLeft(digits, '0');
            } else {
                return "" + Math.Truncate(time / 60) + ":" + Math.Truncate(((time % 60) / 10)) + "" + Math.Truncate(((time % 60) % 10));
            }
        }

        public static void verbose(string msg) {
            if (verboseFlag) {
                char[] crlf = { '\r', '\n' };
                // CRLF becomes LF, then every LF becomes CRLF, so a lone \n and an existing \r\n
                // both end as one \r\n rather than \r\r\n.
                msg = msg.Replace(new string(crlf), new string('\n', 1));
                msg = msg.Replace(new string('\n', 1), new string(crlf));
                float elapsedSeconds = (float)localStopwatch.ElapsedMilliseconds / 1000.0f;
                // Only text that starts a log line gets the timestamp; pieces without a trailing
                // CRLF continue the same line, and the flag is raised again once a message ends
                // with CRLF.
                if (startOfNewLine) {
                    msg = "" + elapsedSeconds.ToString("F3") + " " + msg;
                    startOfNewLine = false;
                }
                FileStream fs;
                // The first logged message of the run recreates demo.log empty and later ones
                // append; opening and closing the file per message leaves it complete after each
                // call.
                if (Helper.LogCounter == 0) {
                    fs = new FileStream("demo.log", FileMode.Create);
                } else {
                    fs = new FileStream("demo.log", FileMode.Append);
                }
                StreamWriter sw = new StreamWriter(fs);
                sw.Write(msg);
                sw.Flush();
                sw.Close();
                fs.Close(); 
                if (Form1.LogWindow != null) {
                    Form1.LogWindow.verbose(msg);
                }
                if (msg.EndsWith("\r\n")) {
                    startOfNewLine = true;
                }
                Form1.setStatus(msg.Replace("\r\n",""));
                logCounter++;
            }
        }

        public static void verbose(Vector3 vec3) {
            string s = vec3.X + " / " + vec3.Y + " / " + vec3.Z;
            verboseLine(s);
        }

        public static void verboseLine(string msg) {
            verbose(msg + "\r\n");
        }

        /// <summary>
        /// Case-insensitive cache lookup first; a miss loads the file on the stored device and
        /// caches it only on success. The logged number is the cache index the new effect would
        /// take.
        /// </summary>
        public static MyEffect getEffectByName(string fileName) {
            if (fileName == null || fileName == "") {
                return null;
            }
            for (int i = 0 ; i < effects.Count ; i++) {
                if (effects[i].Name.ToLower() == fileName.ToLower()) {
                    return effects[i];
                }
            }
            Helper.verboseLine("Loading effect " + fileName + " as " + effects.Count);
            MyEffect effect = new MyEffect();
            if (effect.load(device, fileName)) {
                effects.Add(effect);
                Helper.verboseLine("   success");
                return effect;
            } else {
                // With logging off a failed load ends the application; either way null comes back,
                // and because failures are not cached the next call tries to load again.
                if (!VerboseFlag) {
                    errorExit("Couldn't compile shaders.\nMaybe your graphics card sucks");
                }
            }
            return null;
        }

        public static List<MyEffect> getEffectsByName(string fileName) {
            List<MyEffect> list = new List<MyEffect>();
            for (int i = 0 ; i < effects.Count ; i++) {
                // Substring match over cached effects only; nothing is loaded here, so the list
                // stays empty until matching effects were fetched through getEffectByName.
                if (effects[i].Name.ToLower().Contains(fileName.ToLower())) {
                    list.Add(effects[i]);
                }
            }
            return list;
        }

        public static void resetEffectCache() {
            effects.Clear();
        }

        /// <summary>
        /// Maps -1..1 onto viewport pixels: -1 gives 0, 0 gives half the width and 1 the full
        /// width; the Y version uses the height the same way, without flipping.
        /// </summary>
        public static float getScreenXFromUni(float uniX) {
            return ((uniX * .5f) + .5f) * device.Viewport.Width;
        }

        public static float getScreenYFromUni(float uniY) {
            return ((uniY * .5f) + .5f) * device.Viewport.Height;
        }

        public static string getFileName(string fullPath) {
            int last = fullPath.LastIndexOf("\\");
            if (last != -1) {
                return fullPath.Substring(last + 1);
            } else {
                return fullPath;
            }
        }

        public static string getProjectLocalPath(string fullPath) {
            string appPath = Application.StartupPath;
            // With a startup path of C:\Demo, C:\Demo\fx\glow.fx becomes fx\glow.fx; the extra
            // skipped character is the separator. Other paths come back unchanged.
            if (fullPath.StartsWith(appPath)) {
                return fullPath.Substring(appPath.Length + 1);
            } else {
                return fullPath;
            }
        }

        private static Random localRandom = null;
        /// <summary>
        /// All getRandom overloads read this generator, so one seed replays one sequence; the
        /// bounded overloads exclude their upper bound.
        /// </summary>
        public static void setRandomSeed(int seed) {
            localRandom = new Random(seed);
        }
        public static int getRandom() {
            return localRandom.Next();
        }
        public static int getRandom(int maxNum) {
            return localRandom.Next(maxNum);
        }
        public static int getRandom(int minNum, int maxNum) {
            return localRandom.Next(minNum, maxNum);
        }
        public static float getRandomFloat() {
            return ((float)localRandom.Next()) / ((float)int.MaxValue);
        }
        public static bool parseFloat(string s, out float f) {
            // Both '.' and ',' become the culture's decimal separator, so 1.5 and 1,5 parse alike
            // under any culture; 1,000.5 ends up with two separators and the method returns false.
            s = s.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
            s = s.Replace(",", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
            return float.TryParse(s, NumberStyles.Float, NumberFormatInfo.CurrentInfo, out f);
        }
        public static void verboseCallStack(Part p) {
        }
    }
}
