/*
 * Holds one timeline part: a named time span on a track with an ordered list of functions, and it
 * passes most editor actions on to those functions. The owning trackbar calls render(time,
 * deltaTime) to play the functions at the part's local time fraction, and render(Graphics, ...) to
 * draw the header and, when unfolded, the functions stacked below it. That drawing call stores the
 * bounds that the hit tests and the mouse handlers use afterwards, so those answer for the last
 * drawn layout. The part shares its owner, selection and drag state with its functions through
 * addFunction and the property setters. saveToFile and loadFromFile mirror each other: each
 * function is rebuilt on load as a clone of the library entry named by its key, and then reads its
 * own data.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace DemoEditor
{
    //a part of the timeline: a time span on a track holding functions that run in order
    public class Part
    {
        private string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        //start and length in seconds
        private float start;
        public float Start
        {
            get { return start; }
            set { start = value; }
        }
        private float length;
        public float Length
        {
            get { return length; }
            set { length = value; }
        }

        //the track is kept here but written by the trackbar, not by saveToFile
        private int track = 0;
        public int Track
        {
            get { return track; }
            set { track = value; }
        }

        /// <summary>
        /// List order is the order functions run in and are drawn in. The getter hands out the list
        /// itself, so a function added to it directly does not get its OwnerPart and Owner set as
        /// it would through addFunction.
        /// </summary>
        private List<Function> functions = new List<Function>();
        public List<Function> Functions
        {
            get { return functions; }
        }

        //the trackbar this part lives in; its functions share it
        private TrackBar owner;
        public TrackBar Owner
        {
            get { return owner; }
            set
            {
                // Only functions already in the list get the new owner here; functions added later
                // get it from addFunction.
                owner = value;
                foreach (Function f in functions)
                    f.Owner = value;
            }
        }

        //the function selected by a click (for deletion); it is drawn highlighted
        private Function selectedFunction = null;
        public Function SelectedFunction
        {
            get { return selectedFunction; }
            set
            {
                // The old function loses its mark before the new one gets it, so at most one
                // function is highlighted through this setter; assigning null only clears the old
                // mark.
                if (selectedFunction != null)
                    selectedFunction.ShowHighlighted = false;
                selectedFunction = value;
                if (selectedFunction != null)
                    selectedFunction.ShowHighlighted = true;
            }
        }

        //stuff for drawing
        private bool unfolded = false;
        public bool Unfolded
        {
            get { return unfolded; }
            set { unfolded = value; }
        }
        /// <summary>
        /// Bounds of the last render(Graphics, ...) call; they stay zero until the first draw, so
        /// until then the hit tests only match the point (0, 0).
        /// </summary>
        private float left, top, width, height;

        //the function a drag inside the part started on
        private Function dragFunction = null;

        //constructor
        public Part(string name, float start, float length)
        {
            this.name = name;
            this.start = start;
            this.length = length;
        }

        public void addFunction(Function f)
        {
            // The function learns its part and this part's current owner before it joins the list.
            f.OwnerPart = this;
            f.Owner = owner;
            functions.Add(f);
        }

        public void removeFunction(Function f)
        {
            f.clearAll();
            functions.Remove(f);
            // The selection and drag references are dropped so a later click or drag movement
            // cannot reach a function that is no longer in the part.
            if (selectedFunction == f)
                selectedFunction = null;
            if (dragFunction == f)
                dragFunction = null;
        }

        //clone the part with all functions; references among its own parameters point to the clones
        public Part clone()
        {
            Part p = new Part(name, start, length);
            // The constructor takes no track, so it is copied here. Owner is set while the list is
            // still empty, so addFunction passes it to each clone.
            p.Track = track;
            p.Owner = owner;
            p.Unfolded = unfolded;
            // Each Function.clone records its original and copied parameters in this map.
            // References are translated in a second loop, after every function is cloned, so a
            // reference to a parameter of a later function also finds its copy.
            Dictionary<Parameter, Parameter> translation = new Dictionary<Parameter, Parameter>();
            foreach (Function f in functions)
                p.addFunction(f.clone(translation));
            foreach (Function f in p.functions)
            {
                f.translateReferences(translation);
                // The copy starts with no highlight, and its selectedFunction is null.
                f.ShowHighlighted = false;
            }
            return p;
        }

        //run all functions (but load3DS, which TrackBar.loadScenes runs once) at the given time
        public void render(double time, float deltaTime)
        {
            // Local fraction of the part: with start 10, length 4 and time 11, timefrac is (11 -
            // 10) / 4 = 0.25, which is 0 at the start and 1 at the end. A length of 0 gives an
            // infinite or NaN fraction rather than an exception, because the division is in
            // floating point.
            double timefrac = (time - start) / length;
            foreach (Function f in functions)
            {
                // Functions are matched by name alone, so any function named load3DS is skipped
                // here whatever its scene.
                if (f.Name == "load3DS")
                    continue;
                try
                {
                    f.render(timefrac, owner, deltaTime);
                    // A clean run clears an error mark but keeps the selection mark.
                    f.ShowHighlighted = (f == selectedFunction);
                }
                catch (Exception)
                {
                    // Function.render has logged it; mark the function and go on with the others.
                    f.ShowHighlighted = true;
                }
            }
        }

        //draw the header and, when unfolded, the functions below it; returns the height drawn
        public float render(Graphics g, float left, float top, float width, bool isShowingUnbound, bool selected)
        {
            this.left = left;
            this.top = top;
            this.width = width;
            // The top space sits above the header but counts towards the part's height.
            float headerTop = top + Configuration.partTopSpace;
            Color c = selected ? Color.Orange : Color.SteelBlue;
            using (Brush b = Configuration.getBrushForColor(c))
                g.FillRectangle(b, left, headerTop, width, Configuration.partHeight);
            g.DrawRectangle(Pens.Black, left, headerTop, width, Configuration.partHeight);
            using (Font font = new Font(Configuration.fontName, Configuration.fontHeightPart, FontStyle.Bold, GraphicsUnit.Pixel))
            {
                // The layout rectangle clips the name to the header.
                g.DrawString(name, font, Configuration.getTextBrushForColor(c),
                    new RectangleF(left, headerTop, width, Configuration.partHeight));
            }
            // Each unfolded function is drawn at top + h and adds its own height. For example,
            // with a top space of 4 and a header of 20, the first function starts at top + 24.
            float h = Configuration.partTopSpace + Configuration.partHeight;
            if (unfolded)
            {
                foreach (Function f in functions)
                    h += f.render(g, left, top + h, width, isShowingUnbound);
            }
            // Kept for inside(), so the hit area covers the unfolded functions as they were last
            // drawn.
            height = h;
            return h;
        }

        //height as render would draw it
        public float getHeight(bool isShowingUnbound)
        {
            // Adds up the same terms as render(Graphics, ...) without drawing, and the two must
            // stay in step for layout and hit tests to agree.
            float h = Configuration.partTopSpace + Configuration.partHeight;
            if (unfolded)
            {
                foreach (Function f in functions)
                    h += f.getHeight(isShowingUnbound);
            }
            return h;
        }

        //hit tests against the bounds of the last render
        public bool inside(float x, float y)
        {
            // Edges are inclusive on all four sides.
            return (x >= left) && (x <= left + width) && (y >= top) && (y <= top + height);
        }

        public bool insideHeader(float x, float y)
        {
            return inside(x, y) && (y <= top + Configuration.partTopSpace + Configuration.partHeight);
        }

        //true near the right edge of the header (resizing)
        public bool onRightEdge(float x, float y)
        {
            // Horizontally, the point must be within clickEpsilon of the right edge on either
            // side. Vertically, only the top space and header count, so the functions below the
            // header never start a resize.
            return (Math.Abs(x - (left + width)) <= Configuration.clickEpsilon) &&
                (y >= top) && (y <= top + Configuration.partTopSpace + Configuration.partHeight);
        }

        private Function getFunctionAtPoint(float x, float y)
        {
            // A folded part has no function hits, and a point in the header never selects one.
            // Otherwise the first function in list order whose bounds contain the point wins.
            if (!unfolded || insideHeader(x, y))
                return null;
            foreach (Function f in functions)
            {
                if (f.inside(x, y))
                    return f;
            }
            return null;
        }

        //a click below the header: select the function there and let it handle the click
        public void click(float x, float y, Point screenCord, MouseButtons buttons, Keys modifiers)
        {
            Function f = getFunctionAtPoint(x, y);
            // A click on the header or outside every function changes nothing here, including the
            // selection.
            if (f == null)
                return;
            SelectedFunction = f;
            f.click(x, y, screenCord, buttons, modifiers);
        }

        public void moveInsidePart(float x, float y)
        {
            // Starting a drag remembers the function under the point, or null. Later movements go
            // to that same function even after the pointer leaves it.
            dragFunction = getFunctionAtPoint(x, y);
            if (dragFunction != null)
                dragFunction.moveInsidePart(x, y);
        }

        public bool moveInsidePartMovement(float x, float y)
        {
            // False when the drag did not start on a function.
            if (dragFunction == null)
                return false;
            return dragFunction.moveInsidePartMovement(x, y);
        }

        public void showHint(float x, float y)
        {
            // A function's hint takes precedence over the header summary; a point on neither shows
            // nothing.
            Function f = getFunctionAtPoint(x, y);
            if (f != null)
                f.showHint(x, y);
            else if (insideHeader(x, y))
                Form1.showTooltip(name + " (" + Helper.getTimeString(start, 2) + " - " +
                    Helper.getTimeString(start + length, 2) + ", " + functions.Count + " functions)", (int)x, (int)y);
        }

        //returns true if a function set the cursor
        public bool setCursor(float x, float y)
        {
            Function f = getFunctionAtPoint(x, y);
            if (f == null)
                return false;
            return f.setCursor(x, y);
        }

        public void toggleBound(float x, float y)
        {
            Function f = getFunctionAtPoint(x, y);
            if (f != null)
                f.toggleBound(x, y);
        }

        public void toggleHidden(float x, float y)
        {
            Function f = getFunctionAtPoint(x, y);
            if (f != null)
                f.toggleHidden(x, y);
        }

        public void deselectAll()
        {
            foreach (Function f in functions)
                f.deselectAll();
        }

        //cleanup
        public void clearAll()
        {
            foreach (Function f in functions)
                f.clearAll();
        }

        public Parameter getParameterForID(int id)
        {
            // A negative ID gives null without a search; otherwise the first function holding the
            // ID answers.
            if (id < 0)
                return null;
            foreach (Function f in functions)
            {
                Parameter par = f.getParameterForID(id);
                if (par != null)
                    return par;
            }
            return null;
        }

        public void promoteMIDIValue(int channel, float value)
        {
            foreach (Function f in functions)
                f.promoteMIDIValue(channel, value);
        }

        public void removeMidiConnection(int channel)
        {
            foreach (Function f in functions)
                f.removeMidiConnection(channel);
        }

        public void generateIDs()
        {
            foreach (Function f in functions)
                f.generateIDs();
        }

        public void setParamReferences(TemplateLibrary tl)
        {
            foreach (Function f in functions)
                f.setParamReferences(tl);
        }

        public void setParamReferences(TrackBar tb)
        {
            foreach (Function f in functions)
                f.setParamReferences(tb);
        }

        public void addUsedFiles(List<string> usedFiles)
        {
            foreach (Function f in functions)
                f.addUsedFiles(usedFiles);
        }

        public void dump()
        {
            Helper.verboseLine(" Part \"" + name + "\" track " + track + " at " + Helper.getTimeString(start, 2) +
                " length " + Helper.getTimeString(length, 2));
            foreach (Function f in functions)
                f.dump();
        }

        //serialization: name, start, length, function count, functions
        public void saveToFile(BinaryWriter bw)
        {
            // Track and Unfolded are not written. The reader must take name, start, length and
            // count in exactly this order before the functions.
            bw.Write(name);
            bw.Write(start);
            bw.Write(length);
            bw.Write(functions.Count);
            foreach (Function f in functions)
                f.saveToFile(bw);
        }

        //unserialization: each function is a clone of its library function, then reads its data
        public void loadFromFile(BinaryReader br, List<Function> library)
        {
            // Read functions are appended to the current list, which is not cleared first.
            name = br.ReadString();
            start = br.ReadSingle();
            length = br.ReadSingle();
            int count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                // Function.saveToFile writes "scene.function" first; Function.loadFromFile reads
                // the rest.
                string key = br.ReadString();
                // The key is compared with "SceneName.Name" of each library entry, and the first
                // match is used. An unknown key throws, leaving the functions read so far in the
                // part and the stream partly read.
                Function libFunction = library.Find(delegate(Function f) { return f.SceneName + "." + f.Name == key; });
                if (libFunction == null)
                    throw new InvalidDataException("Part \"" + name + "\": function \"" + key + "\" is not in the function library");
                // Each loaded function gets its own empty translation map.
                Function newFunction = libFunction.clone(new Dictionary<Parameter, Parameter>());
                // The function is added before it reads its data, so it already has its part and
                // owner while it reads.
                addFunction(newFunction);
                newFunction.loadFromFile(br);
            }
        }
    }
}
