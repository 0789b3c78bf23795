/*
 * Holds one function parameter, both its definition from the library and its editable value. It
 * computes float values frame by frame, saves and loads the value data, and draws and edits itself
 * on the timeline. A float takes its value first from a link, then from a spline, a sound level of
 * the timeline's music, or its constant; MIDI input overwrites the constant. render must run
 * before the mouse methods, because it stores the bounds they hit-test against. Texture parameters
 * hold a reference count on their texture, and lastSelected, shared by all instances, is the link
 * target.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using DemoEditor._3DS;

namespace DemoEditor
{
    //one parameter of a timeline function: a float (constant, spline, sound level, MIDI or link),
    //a colour, a texture or a string (plain text, file, scene, mesh, light or camera name)
    public class Parameter
    {
        public enum SuperType { FLOAT, COLOR, TEXTURE, STRING }
        //the parameter slots of Scene3D.changeMesh
        public enum VertexParam
        {
            /// <summary>
            /// Values run on from 2, so AMBIENT_COLOR is 3, TEXTURE0 is 12 and POSITION_Z is 22.
            /// </summary>
            EFFECT = 2, AMBIENT_COLOR, DIFFUSE_COLOR, SPECULAR_COLOR, GLOSSINESS, SHININESS, OPACITY,
            TWO_SIDED, BUMP_MAP, REFLECTION_MAP, TEXTURE0, TEXTURE1, TEXTURE2, TEXTURE3, TEXTURE4,
            TEXTURE5, TEXTURE6, TEXTURE7, POSITION_X, POSITION_Y, POSITION_Z
        }
        //where a float takes its value from
        public enum FloatMode { CONSTANT, SPLINE, AVERAGE, TRIGGERED, FILTERED }

        //definition (from the function library)
        private string name;
        private string kind;
        private string hint = "";
        /// <summary>
        /// This range scales sound levels and MIDI values and maps spline values onto the row
        /// height. min may exceed max, and yToValue's clamp allows for that.
        /// </summary>
        private float min = 0, max = 1;

        //value data
        private bool unbound, hidden, dynamic, selected;
        private float valFloat;
        private string valString = "";
        private Color color = Color.Black;
        private FloatMode mode = FloatMode.CONSTANT;
        /// <summary>
        /// Spline keys are kept as parallel lists. frames ascend within 0..1, and values[i] belongs
        /// to frames[i]. Adding, removing and dragging keys keep both lists the same length and in
        /// order.
        /// </summary>
        private List<float> frames = new List<float>();
        private List<float> values = new List<float>();
        /// <summary>
        /// -1 means no MIDI channel; the menu sets 0..15.
        /// </summary>
        private int midiChannel = -1;
        //sound level: band (spectrum indices), levels, trigger threshold, fall time and the state
        //the sound functions carry from frame to frame
        private int soundLeft = 0, soundRight = 10;
        /// <summary>
        /// soundState is the level the triggered and filtered modes carry between frames. It is
        /// reset whenever the sound settings change or a file is loaded.
        /// </summary>
        private float soundBottom = 0, soundTop = 1, threshold = 0.5f, fallTime = 0.5f, soundState;
        /// <summary>
        /// soundTime starts at NaN, which never equals any time, so the first read always computes
        /// a level.
        /// </summary>
        private float soundTime = float.NaN, soundLevel;

        //links
        private int id = -1;
        /// <summary>
        /// A live link. referencedParamID holds the ID read from a file until the link is resolved.
        /// </summary>
        private Parameter referencedParam;
        private int referencedParamID = -1;

        //owners
        private TrackBar owner;
        private Function ownerFunction;
        private Scene scene;

        //the texture this parameter holds a reference on (editor)
        private MyTexture texture;
        /// <summary>
        /// The name the held texture was looked up by. syncTexture compares it with valString to
        /// notice when the value has changed.
        /// </summary>
        private string textureName = "";

        //drawing bounds and the spline key being dragged
        private float left, top, width, height;
        /// <summary>
        /// -1 while no key is being dragged.
        /// </summary>
        private int dragKey = -1;

        //the parameter selected last (ctrl+click), the target for "link to the selected parameter"
        private static Parameter lastSelected;
        /// <summary>
        /// Created on the first render and shared by all parameters.
        /// </summary>
        private static Font font;

        public Parameter(string name, float value)
        {
            this.name = name;
            kind = "float";
            valFloat = value;
        }

        public Parameter(string name, byte r, byte g, byte b, byte a)
        {
            this.name = name;
            kind = "color";
            color = Color.FromArgb(a, r, g, b);
        }

        //the string kinds (string, file, scene, mesh, light, camera) and texture
        public Parameter(string name, string kind, string value)
        {
            this.name = name;
            this.kind = kind;
            // Set through the property, so a null value becomes an empty string.
            ValString = value;
        }

        #region properties
        public string Name { get { return name; } }
        public string Hint { get { return hint; } set { hint = value; } }
        public float Min { get { return min; } set { min = value; } }
        public float Max { get { return max; } set { max = value; } }
        public bool Unbound { get { return unbound; } set { unbound = value; } }
        public bool Hidden { get { return hidden; } }
        public bool Dynamic { get { return dynamic; } set { dynamic = value; } }
        public float ValFloat { get { return valFloat; } set { valFloat = value; } }
        public string ValString { get { return valString; } set { valString = (value == null) ? "" : value; } }
        public Color Color { get { return color; } set { color = value; } }
        public FloatMode Mode { get { return mode; } }
        public int MidiChannelBound { get { return midiChannel; } set { midiChannel = value; } }
        public int ID { get { return id; } }
        public Scene Scene { get { return scene; } set { scene = value; } }
        public Function OwnerFunction { get { return ownerFunction; } set { ownerFunction = value; } }

        public Parameter ReferencedParam
        {
            get { return referencedParam; }
            set
            {
                referencedParam = value;
                // Removing the link also clears the cached ID, so a stale ID from a file can't
                // outlive the link.
                referencedParamID = (value == null) ? -1 : value.ID;
            }
        }

        //the referenced parameter's ID when linked, else the ID loaded from file (-1: none) until
        //Function.setParamReferences resolves it
        public int ReferencedParamID
        {
            get { return (referencedParam != null) ? referencedParam.ID : referencedParamID; }
        }

        //the timeline; parameters added to a function reach it through their function
        public TrackBar Owner
        {
            get
            {
                // An owner set directly on this parameter wins over the one reached through its
                // function.
                if (owner != null)
                    return owner;
                return (ownerFunction != null) ? ownerFunction.Owner : null;
            }
            set { owner = value; }
        }

        public bool Selected
        {
            get { return selected; }
            set
            {
                selected = value;
                // Only the most recent selection is remembered; deselecting a different parameter
                // leaves lastSelected as it is.
                if (value)
                    lastSelected = this;
                else if (lastSelected == this)
                    lastSelected = null;
            }
        }
        #endregion

        /// <summary>
        /// Any kind other than float, color or texture, including an unknown one, counts as a
        /// string; the result is the SuperType value as an int.
        /// </summary>
        public int getSuperType()
        {
            switch (kind)
            {
                case "float": return (int)SuperType.FLOAT;
                case "color": return (int)SuperType.COLOR;
                case "texture": return (int)SuperType.TEXTURE;
                default: return (int)SuperType.STRING;
            }
        }

        #region values
        //the float value at the given part fraction
        public float getFloatValue(float time, float deltaTime)
        {
            //a link hands over the referenced parameter's value (canLinkTo keeps links from cycling)
            if (referencedParam != null)
                return referencedParam.getFloatValue(time, deltaTime);
            switch (mode)
            {
                case FloatMode.SPLINE:
                    // A spline without keys falls back to the constant. The key lists are copied
                    // to arrays on every call.
                    if (frames.Count > 0)
                        return splineValue(frames.ToArray(), values.ToArray(), time);
                    break;
                case FloatMode.AVERAGE:
                case FloatMode.TRIGGERED:
                case FloatMode.FILTERED:
                    //the level state moves once a frame, however often the scene reads the value
                    if (time != soundTime)
                    {
                        soundTime = time;
                        soundLevel = getSoundLevel(deltaTime);
                    }
                    // The 0..1 level is scaled onto Min..Max; for example, level 0.25 with range
                    // 10..20 gives 12.5.
                    return min + soundLevel * (max - min);
            }
            return valFloat;
        }

        //level 0..1 of the timeline's music; no music: 0
        private float getSoundLevel(float deltaTime)
        {
            TrackBar tb = Owner;
            Sound s = (tb != null) ? tb.MySound : null;
            if (s == null)
                return 0;
            //the spectrum has 256 bands
            int leftIndex = Math.Max(0, Math.Min(255, soundLeft));
            int rightIndex = Math.Max(leftIndex, Math.Min(255, soundRight));
            // A top level not above the bottom is replaced by bottom + 0.001, so the level range
            // passed on is never empty or inverted.
            float topLevel = (soundTop > soundBottom) ? soundTop : soundBottom + 0.001f;
            switch (mode)
            {
                case FloatMode.AVERAGE:
                    return s.getAverage(leftIndex, rightIndex, soundBottom, topLevel);
                case FloatMode.TRIGGERED:
                    // Threshold and fall time are floored at 0.001. soundState is passed by
                    // reference so the state carries into the next frame.
                    return s.getTriggeredLevel(Math.Max(threshold, 0.001f), leftIndex, rightIndex, Math.Max(fallTime, 0.001f), deltaTime, ref soundState);
                default:
                    return s.getFilteredLevel(leftIndex, rightIndex, soundBottom, topLevel, ref soundState);
            }
        }

        //Catmull-Rom curve through the keys (frames ascending); before the first key its value,
        //after the last key the last value
        public static float splineValue(float[] frames, float[] values, float frame)
        {
            int n = Math.Min(frames.Length, values.Length);
            if (n == 0)
                return 0;
            // Outside the keys the curve is flat: it holds values[0] at or before the first frame
            // and the last value at or after the last frame.
            if (n == 1 || frame <= frames[0])
                return values[0];
            if (frame >= frames[n - 1])
                return values[n - 1];
            //segment i: frames[i] <= frame < frames[i+1]
            int i = 0;
            // The search stops at segment n-2 at most, and frame is below the last key here, so
            // i+1 is always a valid key.
            while (i < n - 2 && frame >= frames[i + 1])
                i++;
            float f1 = frames[i], f2 = frames[i + 1], v1 = values[i], v2 = values[i + 1];
            float h = f2 - f1;
            // Two keys on the same frame give a zero-length segment; the later value is returned
            // instead of dividing by zero.
            if (h <= 0)
                return v2;
            //tangents from the neighbouring keys (non-uniform Catmull-Rom); the end keys use the
            //segment's slope, so two keys give a straight line
            float slope = (v2 - v1) / h;
            // m1 is the slope from the previous key to the segment end, and m2 the slope from the
            // segment start to the next key. The frame comparisons skip coincident keys so no
            // division is by zero.
            float m1 = (i > 0 && f2 > frames[i - 1]) ? (v2 - values[i - 1]) / (f2 - frames[i - 1]) : slope;
            float m2 = (i + 2 < n && frames[i + 2] > f1) ? (values[i + 2] - v1) / (frames[i + 2] - f1) : slope;
            // This is the cubic Hermite basis with t in 0..1. For keys (0,0) and (1,1) at frame
            // 0.5, both tangents are 1 and the sum is 0.5*0 + 0.125*1 + 0.5*1 - 0.125*1 = 0.5, on
            // the straight line.
            float t = (frame - f1) / h, t2 = t * t, t3 = t2 * t;
            return (2 * t3 - 3 * t2 + 1) * v1 + (t3 - 2 * t2 + t) * h * m1
                + (-2 * t3 + 3 * t2) * v2 + (t3 - t2) * h * m2;
        }

        //add a spline key (frame 0..1) in frame order; a key on the same frame gets the new value
        public int addKey(float frame, float value)
        {
            int i = 0;
            // Finds the first key at or after the frame. Adding 0.5 to the frames 0, 0.3, 1
            // inserts at index 2, and that index is returned.
            while (i < frames.Count && frames[i] < frame)
                i++;
            if (i < frames.Count && frames[i] == frame)
            {
                values[i] = value;
                return i;
            }
            frames.Insert(i, frame);
            values.Insert(i, value);
            return i;
        }

        //switch to a sound level with its band, levels, threshold and fall time
        public void setSound(FloatMode soundMode, int leftIndex, int rightIndex, float bottomLevel, float topLevel, float triggerThreshold, float fallDownTime)
        {
            // The band and levels are stored as given; getSoundLevel clamps them when it reads
            // them.
            mode = soundMode;
            soundLeft = leftIndex;
            soundRight = rightIndex;
            soundBottom = bottomLevel;
            soundTop = topLevel;
            threshold = triggerThreshold;
            fallTime = fallDownTime;
            // The carried level restarts, so state from the old settings doesn't flow into the new
            // mode.
            soundState = 0;
        }

        public void promoteMIDIValue(int channel, float value)
        {
            // value is taken as 0..1 and scaled into Min..Max, so 0.5 with range 0..4 gives 2.
            // Only valFloat changes, and getFloatValue returns it in constant mode or for a spline
            // without keys.
            if (midiChannel == channel)
                valFloat = min + value * (max - min);
        }

        public void removeMidiConnection(int channel)
        {
            if (midiChannel == channel)
                midiChannel = -1;
        }
        #endregion

        #region copies, IDs, files
        //deep copy; records old -> new for translateReferences
        public Parameter clone(Dictionary<Parameter, Parameter> translation)
        {
            // MemberwiseClone copies every field, including the link, the owners and the texture.
            // The key lists are then copied, so the clone and the original edit their splines
            // separately.
            Parameter p = (Parameter)MemberwiseClone();
            p.frames = new List<float>(frames);
            p.values = new List<float>(values);
            p.dragKey = -1;
            p.selected = false;
            //the clone holds its own reference on the texture
            if (p.texture != null)
                p.texture.incRefCount();
            // Callers can clone a whole set first and then call translateReferences on each clone.
            // Links inside the set then move to the clones, and links to parameters outside it
            // keep their target.
            translation[this] = p;
            return p;
        }

        public void translateReferences(Dictionary<Parameter, Parameter> translation)
        {
            if (referencedParam != null && translation.ContainsKey(referencedParam))
                ReferencedParam = translation[referencedParam];
        }

        public void generateIDs()
        {
            id = Helper.ID;
        }

        //value data only, in a fixed order; the definition comes from the library. Dynamic
        //parameters are not written (Function.loadFromFile reads only the library's parameters).
        public void saveToFile(BinaryWriter bw)
        {
            if (dynamic)
                return;
            bw.Write(id);
            // Writes the target's current ID when linked, otherwise the still unresolved file ID,
            // so a link that was never resolved survives a save.
            bw.Write(ReferencedParamID);
            bw.Write(unbound);
            bw.Write(hidden);
            // The field order here must match loadFromFile exactly, because this method writes no
            // version or length markers.
            bw.Write((int)mode);
            bw.Write(valFloat);
            bw.Write(valString);
            bw.Write(color.ToArgb());
            bw.Write(frames.Count);
            for (int i = 0; i < frames.Count; i++)
            {
                bw.Write(frames[i]);
                bw.Write(values[i]);
            }
            bw.Write(midiChannel);
            bw.Write(soundLeft);
            bw.Write(soundRight);
            bw.Write(soundBottom);
            bw.Write(soundTop);
            bw.Write(threshold);
            bw.Write(fallTime);
        }

        public void loadFromFile(BinaryReader br)
        {
            if (dynamic)
                return;
            id = br.ReadInt32();
            // Any live link is dropped, so the parameter reads its own value until the stored ID
            // is resolved.
            referencedParam = null;
            referencedParamID = br.ReadInt32();
            unbound = br.ReadBoolean();
            hidden = br.ReadBoolean();
            mode = (FloatMode)br.ReadInt32();
            valFloat = br.ReadSingle();
            valString = br.ReadString();
            color = Color.FromArgb(br.ReadInt32());
            // Each key is read as a frame followed by its value, in the same order saveToFile
            // writes them.
            int count = br.ReadInt32();
            frames.Clear();
            values.Clear();
            for (int i = 0; i < count; i++)
            {
                frames.Add(br.ReadSingle());
                values.Add(br.ReadSingle());
            }
            midiChannel = br.ReadInt32();
            soundLeft = br.ReadInt32();
            soundRight = br.ReadInt32();
            soundBottom = br.ReadSingle();
            soundTop = br.ReadSingle();
            threshold = br.ReadSingle();
            fallTime = br.ReadSingle();
            soundState = 0;
        }

        //texture names and file names, once each. Textures are listed by their name as is: the
        //texture manager reads them from "data\" + name, so the packer adds that prefix.
        public void addUsedFiles(List<string> usedFiles)
        {
            // Only the texture and file kinds name files. Empty values and exact duplicates are
            // skipped, and the comparison is case-sensitive, so one file spelled two ways is
            // listed twice.
            if ((kind == "texture" || kind == "file") && valString != "" && !usedFiles.Contains(valString))
                usedFiles.Add(valString);
        }

        //give back the texture reference
        public void clearAll()
        {
            if (texture != null)
            {
                texture.decRefCount();
                texture = null;
                Helper.textureManager.refresh();
            }
            // textureName is cleared too, so the next render takes a fresh reference through
            // syncTexture if the value still names a texture.
            textureName = "";
            if (lastSelected == this)
                lastSelected = null;
        }

        public void dump()
        {
            Helper.verboseLine("      " + name + " (" + kind + ") = " + getValueText()
                + (unbound ? " unbound" : "") + (hidden ? " hidden" : "") + " ID " + id);
        }
        #endregion

        #region drawing
        private bool isSpline()
        {
            return kind == "float" && mode == FloatMode.SPLINE;
        }

        private string getValueText()
        {
            switch (getSuperType())
            {
                case (int)SuperType.FLOAT:
                    string s;
                    switch (mode)
                    {
                        case FloatMode.SPLINE:
                            s = "spline, " + frames.Count + " keys";
                            break;
                        case FloatMode.CONSTANT:
                            // Up to three decimals, so 0.12345 shows as 0.123.
                            s = valFloat.ToString("0.###");
                            break;
                        default:
                            // Sound modes show their mode name in lower case with the band, for
                            // example "average level 0-10".
                            s = mode.ToString().ToLower() + " level " + soundLeft + "-" + soundRight;
                            break;
                    }
                    if (midiChannel >= 0)
                        s += " [MIDI " + midiChannel + "]";
                    if (referencedParam != null)
                        s += " -> " + referencedParam.Name
                            + (referencedParam.OwnerFunction != null ? " (" + referencedParam.OwnerFunction.Name + ")" : "");
                    return s;
                case (int)SuperType.COLOR:
                    return color.R + "," + color.G + "," + color.B + "," + color.A;
                default:
                    return valString;
            }
        }

        //the height render draws
        public float getHeight(bool isShowingUnbound)
        {
            // An unbound row collapses to zero height unless unbound rows are shown. A hidden row
            // keeps one text line even when it is a spline or a texture.
            if (unbound && !isShowingUnbound)
                return 0;
            if (hidden)
                return Configuration.parameterHeight;
            if (isSpline())
                return Configuration.parameterSplineHeight;
            if (kind == "texture")
                return Configuration.parameterTextureHeight;
            return Configuration.parameterHeight;
        }

        //draw the parameter and return the height drawn
        public float render(Graphics graphics, float left, float top, float width, bool isShowingUnbound)
        {
            // The bounds are stored even when nothing is drawn; a height of 0 then makes inside
            // and getKeyAt refuse every point.
            this.left = left;
            this.top = top;
            this.width = width;
            height = getHeight(isShowingUnbound);
            if (height <= 0 || width <= 0)
                return height;
            // Texture references are taken only while drawing, so a texture value set by loading
            // gets its reference on the first render.
            syncTexture();
            if (font == null)
                font = new Font(Configuration.fontName, Configuration.fontHeightParameter, FontStyle.Regular, GraphicsUnit.Pixel);

            // Saving the state and narrowing the clip keep all drawing inside this row; Restore
            // undoes both.
            GraphicsState state = graphics.Save();
            graphics.IntersectClip(new RectangleF(left, top, width, height));
            Color back = selected ? Color.Gold : (unbound ? Color.Gainsboro : Color.White);
            using (Brush b = Configuration.getBrushForColor(back))
                graphics.FillRectangle(b, left, top, width, height);
            Brush textBrush = unbound ? Brushes.Gray : Brushes.Black;
            float x = left + 2;
            float line = Configuration.parameterHeight;
            if (!hidden && kind == "texture")
            {
                //the thumbnail of the editor's texture list
                ImageList images = Helper.textureManager.ImageList;
                int index = Helper.textureManager.getIndexForName(valString);
                if (images != null && index >= 0 && index < images.Images.Count)
                    images.Draw(graphics, (int)x, (int)top + 1, (int)height - 2, (int)height - 2, index);
                // The text moves right by one row height to leave a square for the thumbnail,
                // whether or not a thumbnail was found.
                x += height;
            }
            if (kind == "color")
            {
                using (Brush b = Configuration.getBrushForColor(color))
                    graphics.FillRectangle(b, x, top + 2, line * 1.5f, line - 4);
                graphics.DrawRectangle(Pens.Black, x, top + 2, line * 1.5f, line - 4);
                x += line * 1.5f + 3;
            }
            if (!hidden && isSpline())
                drawSpline(graphics);
            graphics.DrawString(name + ": " + getValueText(), font, textBrush, x, top);
            graphics.DrawRectangle(Pens.Silver, left, top, width - 1, height - 1);
            graphics.Restore(state);
            return height;
        }

        //curve across the width (x = part fraction, y = Min..Max) and its keys
        private void drawSpline(Graphics graphics)
        {
            // Takes about one sample every 3 pixels, with at least 2 segments; a 300-pixel row
            // gets 100 segments and 101 points.
            int steps = Math.Max(2, (int)(width / 3));
            PointF[] points = new PointF[steps + 1];
            float[] f = frames.ToArray(), v = values.ToArray();
            for (int i = 0; i <= steps; i++)
            {
                float frac = (float)i / steps;
                // Without keys the curve is a flat line at the constant value.
                points[i] = new PointF(frameToX(frac), valueToY(f.Length > 0 ? splineValue(f, v, frac) : valFloat));
            }
            using (Pen p = new Pen(unbound ? Color.Gray : Color.Blue, 1))
                graphics.DrawLines(p, points);
            for (int i = 0; i < frames.Count; i++)
                graphics.FillRectangle(unbound ? Brushes.Gray : Brushes.Red, frameToX(frames[i]) - 2, valueToY(values[i]) - 2, 5, 5);
        }

        private float frameToX(float frame) { return left + frame * width; }
        private float valueToY(float value)
        {
            // A zero range counts as 1. Values map from 2 pixels above the bottom (min) to 2
            // pixels below the top (max); with range 0..1, top 0 and height 40, value 0.5 gives 38
            // - 18 = 20.
            float range = (max != min) ? max - min : 1;
            return top + height - 2 - (value - min) / range * (height - 4);
        }
        /// <summary>
        /// Clamped to 0..1, so keys can't be placed or dragged outside the part.
        /// </summary>
        private float xToFrame(float x) { return Math.Max(0, Math.Min(1, (x - left) / width)); }
        private float yToValue(float y)
        {
            // The inverse of valueToY, clamped into the range whichever way round min and max are.
            // The divisor is floored at 1 for very short rows.
            float v = min + (top + height - 2 - y) / Math.Max(1, height - 4) * (max - min);
            return Math.Max(Math.Min(min, max), Math.Min(Math.Max(min, max), v));
        }

        //index of the spline key near the point, -1: none
        private int getKeyAt(float x, float y)
        {
            if (!isSpline() || hidden || height <= 0)
                return -1;
            for (int i = 0; i < frames.Count; i++)
            {
                float dx = frameToX(frames[i]) - x, dy = valueToY(values[i]) - y;
                // A key is hit within Configuration.removePointEpsilon pixels of the point. When
                // several keys are that close, the first in frame order wins.
                if (Math.Sqrt(dx * dx + dy * dy) <= Configuration.removePointEpsilon)
                    return i;
            }
            return -1;
        }

        //hold a reference on the texture the value names (textures load with the device up)
        private void syncTexture()
        {
            // Runs only when the value has changed since the last sync. The new texture's count is
            // raised before the old one's is lowered, so if both are the same texture its count
            // never drops to zero in between.
            if (kind != "texture" || valString == textureName)
                return;
            textureName = valString;
            // An unknown name leaves no texture held but still records the name, so the lookup
            // isn't repeated until the value changes.
            MyTexture t = (valString == "") ? null : Helper.textureManager.getTextureByName(valString);
            if (t != null)
                t.incRefCount();
            if (texture != null)
                texture.decRefCount();
            texture = t;
            Helper.textureManager.refresh();
        }
        #endregion

        #region editing
        public bool inside(float x, float y)
        {
            // The bottom edge is exclusive, so two adjacent rows never both claim a point, and a
            // zero-height row never matches.
            return height > 0 && x >= left && x <= left + width && y >= top && y < top + height;
        }

        public void click(float x, float y, Point screen, MouseButtons buttons, Keys modifiers)
        {
            if (buttons == MouseButtons.Left)
            {
                // A ctrl+left click only toggles selection, which makes this parameter the link
                // target offered by other floats.
                if ((modifiers & Keys.Control) == Keys.Control)
                    Selected = !Selected;
                else
                    leftClick(x, y, screen);
            }
            else if (buttons == MouseButtons.Right)
            {
                // A right click on a spline key deletes the key. Elsewhere on a float it opens the
                // mode menu, and other kinds ignore it.
                int key = getKeyAt(x, y);
                if (key >= 0)
                {
                    frames.RemoveAt(key);
                    values.RemoveAt(key);
                    dragKey = -1;
                    unbound = false;
                }
                else if (kind == "float")
                    showFloatMenu(screen);
            }
        }

        private static string ask(string prompt, string title, string defaultValue, Point screen)
        {
            // The box opens at the mouse's screen position.
            return Microsoft.VisualBasic.Interaction.InputBox(prompt, title, defaultValue, screen.X, screen.Y);
        }

        //setting a value by click binds the parameter
        private void setString(string s)
        {
            valString = s;
            unbound = false;
        }

        private static string toLocalPath(string fullPath)
        {
            // Paths are stored with backslashes, whatever separator getProjectLocalPath returns.
            return Helper.getProjectLocalPath(fullPath).Replace('/', '\\');
        }

        private void leftClick(float x, float y, Point screen)
        {
            switch (kind)
            {
                case "float":
                    if (isSpline())
                    {
                        // A hidden spline row can't be edited by clicking.
                        if (!hidden)
                        {
                            //add a key unless there is one (moveInsidePart then drags it)
                            if (getKeyAt(x, y) < 0)
                                addKey(xToFrame(x), yToValue(y));
                            unbound = false;
                        }
                    }
                    else if (mode != FloatMode.CONSTANT)
                        askSoundSettings(mode, screen);
                    else
                    {
                        float f;
                        // An entry that doesn't parse, including a cancelled box, leaves the
                        // constant unchanged.
                        if (Helper.parseFloat(ask("Value of " + name + " (" + min + " .. " + max + ")", name, valFloat.ToString(), screen), out f))
                        {
                            valFloat = f;
                            unbound = false;
                        }
                    }
                    break;
                case "color":
                    ColorDialog cd = new ColorDialog();
                    cd.Color = color;
                    cd.FullOpen = true;
                    if (cd.ShowDialog() == DialogResult.OK)
                    {
                        float alpha;
                        // An alpha that doesn't parse keeps the old one. Other entries are
                        // truncated and clamped to 0..255, so 300 becomes 255 and 12.7 becomes 12.
                        if (!Helper.parseFloat(ask("Alpha of " + name + " (0 .. 255)", name, "" + color.A, screen), out alpha))
                            alpha = color.A;
                        color = Color.FromArgb(Math.Max(0, Math.Min(255, (int)alpha)), cd.Color);
                        unbound = false;
                    }
                    break;
                case "string":
                    //the input box answers "" for Cancel, so an empty answer changes nothing
                    string s = ask(name, name, valString, screen);
                    if (s != "")
                        setString(s);
                    break;
                case "file":
                    OpenFileDialog od = new OpenFileDialog();
                    od.InitialDirectory = Application.StartupPath;
                    od.Filter = "All files|*.*";
                    if (od.ShowDialog() == DialogResult.OK)
                        setString(toLocalPath(od.FileName));
                    break;
                case "scene":
                    // Scene names come from the timeline; without one the menu shows only
                    // "(none)".
                    showNameMenu((Owner != null) ? Owner.getSceneNames() : new List<string>(), screen, false);
                    break;
                case "mesh":
                case "light":
                case "camera":
                    // Names come only from a 3D scene; for any other scene the menu is empty apart
                    // from the mesh menu's free-text item.
                    Scene3D s3d = scene as Scene3D;
                    Dictionary<int, string> names = new Dictionary<int, string>();
                    if (s3d != null)
                        names = (kind == "mesh") ? s3d.getMeshEnum() : (kind == "light") ? s3d.getLightEnum() : s3d.getCameraEnum();
                    showNameMenu(names.Values, screen, kind == "mesh");
                    break;
                case "texture":
                    chooseTexture();
                    break;
            }
        }

        //menu of names; the mesh menu also takes a query (a+b-c, #material) as free text
        private void showNameMenu(IEnumerable<string> names, Point screen, bool freeText)
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            foreach (string n in names)
                menu.Items.Add(n, null, delegate(object sender, EventArgs e) { setString(((ToolStripItem)sender).Text); });
            if (menu.Items.Count == 0)
                menu.Items.Add("(none)").Enabled = false;
            if (freeText)
                menu.Items.Add("Enter names...", null, delegate
                {
                    string s = ask("Mesh names: parts of names joined by + and -, #material", name, valString, screen);
                    if (s != "")
                        setString(s);
                });
            menu.Show(screen);
        }

        //the texture selected in the editor's texture list, else an image from the data folder
        private void chooseTexture()
        {
            string texName = "";
            ListView list = Helper.textureManager.ListView;
            // A selection in the texture list wins over asking for a file.
            if (list != null && list.SelectedIndices.Count > 0)
                texName = Helper.textureManager.getNameForIndex(list.SelectedIndices[0]);
            else
            {
                OpenFileDialog od = new OpenFileDialog();
                od.InitialDirectory = Path.Combine(Application.StartupPath, "data");
                od.Filter = "Images|*.jpg;*.jpeg;*.png;*.bmp;*.dds;*.tga|All files|*.*";
                if (od.ShowDialog() != DialogResult.OK)
                    return;
                //texture names are relative to the data folder
                texName = toLocalPath(od.FileName);
                // Strips the five characters of the data folder prefix, so "data\\wall.png"
                // becomes "wall.png"; a file elsewhere is reduced to its file name.
                if (texName.ToLower().StartsWith("data\\"))
                    texName = texName.Substring(5);
                else
                    texName = Helper.getFileName(texName);
            }
            if (texName == "")
                return;
            // The value is set only if the texture manager finds the texture, so a bad pick leaves
            // the old texture in place.
            if (Helper.textureManager.getTextureByName(texName) == null)
            {
                Helper.verboseLine("Texture " + texName + " couldn't be loaded");
                return;
            }
            setString(texName);
            // Syncs at once, so the reference moves to the new texture without waiting for the
            // next render.
            syncTexture();
        }

        //right click menu of a float: mode, MIDI channel, link
        private void showFloatMenu(Point screen)
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            string[] modeNames = { "Constant", "Spline", "Sound: average level", "Sound: triggered level", "Sound: filtered level" };
            for (int i = 0; i < modeNames.Length; i++)
            {
                // Menu position i is the FloatMode with value i, so modeNames must follow the enum
                // order.
                FloatMode m = (FloatMode)i;
                ToolStripMenuItem item = new ToolStripMenuItem(modeNames[i]);
                item.Checked = (mode == m);
                item.Click += delegate { setMode(m, screen); };
                menu.Items.Add(item);
            }
            menu.Items.Add(new ToolStripSeparator());
            ToolStripMenuItem midi = new ToolStripMenuItem("MIDI channel");
            for (int c = 0; c < 16; c++)
            {
                // Copied on each pass, so each delegate captures its own channel number.
                int channel = c;
                ToolStripMenuItem item = new ToolStripMenuItem("" + c);
                item.Checked = (midiChannel == c);
                item.Click += delegate
                {
                    //one parameter per channel
                    if (Owner != null)
                        Owner.removeMidiConnection(channel);
                    midiChannel = channel;
                    unbound = false;
                };
                midi.DropDownItems.Add(item);
            }
            menu.Items.Add(midi);
            menu.Items.Add("Remove MIDI connection", null, delegate { midiChannel = -1; }).Enabled = (midiChannel >= 0);
            menu.Items.Add(new ToolStripSeparator());
            // The target is read when the menu opens, not when the item is clicked, so a selection
            // made in between doesn't change it.
            Parameter target = lastSelected;
            menu.Items.Add("Link to " + (target != null ? target.Name : "the selected parameter"), null, delegate
            {
                ReferencedParam = target;
                unbound = false;
            }).Enabled = canLinkTo(target);
            menu.Items.Add("Remove link", null, delegate { ReferencedParam = null; }).Enabled = (referencedParam != null);
            menu.Show(screen);
        }

        //a float may link to another float unless the links would lead back to it
        private bool canLinkTo(Parameter target)
        {
            // Only floats can be targets; with nothing selected the target is null and the menu
            // item is disabled.
            if (target == null || target.getSuperType() != (int)SuperType.FLOAT)
                return false;
            // Follows the target's chain of links. Meeting this parameter, including a target that
            // is this parameter itself, would close a cycle; if B links to A, A may not link to B.
            for (Parameter p = target; p != null; p = p.referencedParam)
                if (p == this)
                    return false;
            return true;
        }

        private void setMode(FloatMode m, Point screen)
        {
            // The sound modes are the last three enum values. They take effect only when the
            // settings box is filled in correctly; otherwise the mode and the bound state stay as
            // they were.
            if (m >= FloatMode.AVERAGE)
            {
                if (!askSoundSettings(m, screen))
                    return;
            }
            else
            {
                //a new spline starts flat at the current value
                if (m == FloatMode.SPLINE && frames.Count == 0)
                {
                    // Keys at frames 0 and 1 holding the current constant make the new curve a
                    // flat line across the part.
                    addKey(0, valFloat);
                    addKey(1, valFloat);
                }
                mode = m;
            }
            unbound = false;
        }

        //band, levels, threshold and fall time in one input box; a wrong entry changes nothing
        private bool askSoundSettings(FloatMode m, Point screen)
        {
            string s = ask("Sound level of " + name + ":\nband left right (0 .. 255), levels bottom top (0 .. 1),\nthreshold and fall time in seconds (triggered level)",
                name, soundLeft + " " + soundRight + " " + soundBottom + " " + soundTop + " " + threshold + " " + fallTime, screen);
            // Exactly six numbers are needed, separated by spaces, tabs or semicolons, and a
            // cancelled box gives none. For example, "0 10 0 1 0.5 0.5" sets band 0..10, levels
            // 0..1, threshold 0.5 and fall time 0.5.
            string[] entries = s.Split(new char[] { ' ', '\t', ';' }, StringSplitOptions.RemoveEmptyEntries);
            float[] numbers = new float[6];
            if (entries.Length != 6)
                return false;
            for (int i = 0; i < 6; i++)
                if (!Helper.parseFloat(entries[i], out numbers[i]))
                    return false;
            // The band indices are truncated toward zero, so 3.7 becomes 3.
            setSound(m, (int)numbers[0], (int)numbers[1], numbers[2], numbers[3], numbers[4], numbers[5]);
            unbound = false;
            return true;
        }

        //start dragging the spline key under the mouse
        public void moveInsidePart(float x, float y)
        {
            // Records the key under the point, or -1, in which case the following movements do
            // nothing.
            dragKey = getKeyAt(x, y);
        }

        public void moveInsidePartMovement(float x, float y)
        {
            // The index check also covers a key that was removed after dragging began.
            if (dragKey < 0 || dragKey >= frames.Count)
                return;
            //a key stays between its neighbours
            float f = xToFrame(x);
            // Dragging key 1 of the frames 0.2, 0.5, 0.8 to 0.9 stops it at 0.8, so the frames
            // stay ascending and the spline search stays valid.
            if (dragKey > 0 && f < frames[dragKey - 1])
                f = frames[dragKey - 1];
            if (dragKey < frames.Count - 1 && f > frames[dragKey + 1])
                f = frames[dragKey + 1];
            frames[dragKey] = f;
            values[dragKey] = yToValue(y);
            unbound = false;
        }

        /// <summary>
        /// The library hint, when there is one, goes on a line above the name and value.
        /// </summary>
        public void showHint(float x, float y)
        {
            string text = name + " = " + getValueText();
            if (hint != "")
                text = hint + "\n" + text;
            Form1.showTooltip(text, (int)x, (int)y);
        }

        //a hand over a spline key
        public bool setCursor(float x, float y)
        {
            // Returns false when the point isn't over a key, which leaves the cursor to the
            // caller.
            TrackBar tb = Owner;
            if (tb == null || getKeyAt(x, y) < 0)
                return false;
            tb.Cursor = Cursors.Hand;
            return true;
        }

        public void toggleBound(float x, float y)
        {
            // An unbound row is greyed, and while unbound rows aren't shown it collapses to zero
            // height.
            unbound = !unbound;
        }

        public void toggleHidden(float x, float y)
        {
            // A hidden row keeps one line of text and loses its spline curve and thumbnail, and
            // clicks no longer add keys.
            hidden = !hidden;
        }
        #endregion
    }
}
