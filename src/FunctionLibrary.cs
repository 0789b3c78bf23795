/*
 * Parses the text function library into Function objects and their Parameters. An unindented line
 * opens a new function named "Scene.function", and each indented line adds a parameter to the most
 * recent function. Text after a '|' becomes the hint of that function or parameter. Blank lines
 * and lines starting with '#' are skipped. A malformed line is logged with its line number and
 * dropped, and the load goes on.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DemoEditor
{
    //reads the function library (FunctionLibrary.txt next to the exe or packed with the demo; the
    //format is described at the top of that file)
    static class FunctionLibrary
    {
        private const string fileName = "FunctionLibrary.txt";

        //append the library's functions, each with its parameters, to the list
        public static void load(List<Function> library)
        {
            // FileSystem decides where the file comes from; a null stream means there is no
            // library, and the list is left as it was.
            Stream str = FileSystem.getStreamForFilename(fileName);
            if (str == null)
            {
                Helper.verboseLine("Function library " + fileName + " not found");
                return;
            }
            // Indented parameter lines attach to this function. It is reset to null on every
            // unindented line, so the parameters under a bad function header are ignored rather
            // than added to the previous function.
            Function function = null;
            int lineNumber = 0;
            using (StreamReader reader = new StreamReader(str))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    lineNumber++;
                    string text = line.Trim();
                    if (text == "" || text[0] == '#')
                        continue;
                    string hint = "";
                    int bar = text.IndexOf('|');
                    if (bar >= 0)
                    {
                        hint = text.Substring(bar + 1).Trim();
                        text = text.Substring(0, bar).Trim();
                    }
                    // Indentation is tested on the untrimmed line; text is already known to be
                    // non-empty, so line[0] exists.
                    if (!char.IsWhiteSpace(line[0]))
                    {
                        //"Scene.function"
                        int dot = text.IndexOf('.');
                        function = null;
                        // Rejects a missing, leading or trailing dot. Only the first dot splits,
                        // so "A.b.c" becomes scene "A" and function "b.c".
                        if (dot <= 0 || dot == text.Length - 1)
                        {
                            Helper.verboseLine(fileName + " line " + lineNumber + ": expected Scene.function");
                            continue;
                        }
                        function = new Function(text.Substring(0, dot), text.Substring(dot + 1));
                        function.Hint = hint;
                        library.Add(function);
                    }
                    else if (function != null)
                    {
                        // Splitting on spaces and tabs with empty entries removed makes several
                        // blanks between fields count as one.
                        Parameter p = parseParameter(text.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
                        if (p == null)
                        {
                            Helper.verboseLine(fileName + " line " + lineNumber + ": bad parameter \"" + text + "\"");
                            continue;
                        }
                        p.Hint = hint;
                        function.addParameter(p);
                    }
                }
            }
        }

        //"name kind default [min max]"; null when the line is wrong
        private static Parameter parseParameter(string[] tokens)
        {
            if (tokens.Length < 2)
                return null;
            string kind = tokens[1];
            // A trailing '?' on the kind, as in "float?", makes the parameter start unbound.
            bool startsUnbound = kind.EndsWith("?");
            if (startsUnbound)
                kind = kind.Substring(0, kind.Length - 1);
            Parameter p;
            switch (kind)
            {
                case "float":
                    // A float keeps the range 0..1 unless both min and max are given; "speed float
                    // 2 0" has four tokens, so its lone min is ignored.
                    float value = 0, min = 0, max = 1;
                    if (tokens.Length > 2 && !Helper.parseFloat(tokens[2], out value))
                        return null;
                    if (tokens.Length > 4 && (!Helper.parseFloat(tokens[3], out min) || !Helper.parseFloat(tokens[4], out max)))
                        return null;
                    p = new Parameter(tokens[0], value);
                    p.Min = min;
                    p.Max = max;
                    break;
                case "color":
                    // Missing colour components keep the opaque black defaults. Tokens fill r, g,
                    // b, a in order, so "tint color 255 0" gives 255, 0, 0, 255.
                    byte[] c = { 0, 0, 0, 255 };
                    for (int i = 0; i < 4 && i + 2 < tokens.Length; i++)
                        if (!byte.TryParse(tokens[i + 2], out c[i]))
                            return null;
                    p = new Parameter(tokens[0], c[0], c[1], c[2], c[3]);
                    break;
                case "texture":
                case "string":
                case "file":
                case "scene":
                case "mesh":
                case "light":
                case "camera":
                    // A token of two quote characters stands for an empty default, because an
                    // empty value can't be written as a token.
                    string s = (tokens.Length > 2 && tokens[2] != "\"\"") ? tokens[2] : "";
                    p = new Parameter(tokens[0], kind, s);
                    break;
                default:
                    return null;
            }
            p.Unbound = startsUnbound;
            return p;
        }
    }
}
