/*
 * Holds the timeline's parts and scenes, plays them through the DirectX engine and, as a WinForms
 * control, draws them and lets the user edit them with mouse and keys. startUpDX must run before
 * render or loadScenes, because both use the engine it creates. After that, loadScenes runs each
 * load3DS function once, and each frame advanceTimer moves currentPosition by deltaTime times
 * speed before render runs the parts active at that time. Painting maps seconds to pixels through
 * zoom and the scroll offset. OnMouseDown picks a drag mode, OnMouseMove applies it and OnMouseUp
 * ends it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace DemoEditor
{
    //the timeline: parts on tracks and the scenes they run in; in the editor also the control
    //that shows and edits them
    public class TrackBar : UserControl
    {
        /// <summary>
        /// Stays null until startUpDX; render dereferences it without a check, while clear skips
        /// the restart when it is null.
        /// </summary>
        private DXEngine dxEngine = null;
        public DXEngine DxEngine
        {
            get { return dxEngine; }
        }

        //the window owning the timeline: StartupDialog (player) or Form1 (editor)
        private Form owner = null;
        public Form Owner
        {
            get { return owner; }
            set { owner = value; }
        }

        /// <summary>
        /// When true, render skips the statistics overlay before presenting the frame.
        /// </summary>
        private bool fullscreen = false;
        public bool Fullscreen
        {
            get { return fullscreen; }
            set { fullscreen = value; }
        }

        //time in seconds
        private float currentPosition = 0;
        public float CurrentPosition
        {
            get { return currentPosition; }
            set { currentPosition = value; }
        }

        //the end of the last part
        public float LoopPosition
        {
            // Starts at 0, so an empty timeline loops at 0; parts at 2 s lasting 3 s and at 4 s
            // lasting 0.5 s give max(5, 4.5) = 5.
            get
            {
                float loop = 0;
                foreach (Part p in parts)
                    loop = Math.Max(loop, p.Start + p.Length);
                return loop;
            }
        }

        /// <summary>
        /// Multiplies deltaTime in advanceTimer: 2 plays twice as fast, 0 freezes the position.
        /// </summary>
        private float speed = 1;
        public float Speed
        {
            get { return speed; }
            set { speed = value; }
        }

        private List<Part> parts = new List<Part>();
        public List<Part> Parts
        {
            get { return parts; }
        }

        private List<Scene> scenes = new List<Scene>();
        public List<Scene> Scenes
        {
            get { return scenes; }
        }

        /// <summary>
        /// The setter repaints; the mouse handlers assign the field directly and call Invalidate
        /// themselves once they are done.
        /// </summary>
        private Part selectedPart = null;
        public Part SelectedPart
        {
            get { return selectedPart; }
            set { selectedPart = value; Invalidate(); }
        }

        /// <summary>
        /// Passed to Part.getHeight and Part.render, so toggling it changes the track heights as
        /// well as what each part shows.
        /// </summary>
        private bool isShowingUnbound = true;
        public bool IsShowingUnbound
        {
            get { return isShowingUnbound; }
            set { isShowingUnbound = value; Invalidate(); }
        }

        //horizontal zoom in pixels per second
        private float zoom = 50;
        public float Zoom
        {
            get { return zoom; }
            set
            {
                // Zero or negative values are ignored but still repaint; this keeps xToTime and
                // snap from dividing by zero.
                if (value > 0)
                    zoom = value;
                Invalidate();
            }
        }

        //the music of the owning window (null without one)
        public Sound MySound
        {
            get
            {
                // Only these two owner types carry a sound; any other owner, or none, disables
                // ticks, snapping to ticks and the sound length in the scroll area.
                if (owner is StartupDialog)
                    return ((StartupDialog)owner).MySound;
                if (owner is Form1)
                    return ((Form1)owner).MySound;
                return null;
            }
        }

        //the load3DS functions loadScenes has run
        private HashSet<Function> loadedFunctions = new HashSet<Function>();

        //mouse dragging
        private enum Drag { None, Position, Move, Resize, Inside }
        /// <summary>
        /// Set by OnMouseDown, used by OnMouseMove and reset to None by OnMouseUp or by a move with
        /// no button held.
        /// </summary>
        private Drag drag = Drag.None;
        /// <summary>
        /// Seconds between the grab point and the part's start, so the part does not jump to the
        /// cursor: grabbing at 7.5 s a part that starts at 6 gives 1.5, and the mouse at 10 s then
        /// puts the start at 8.5.
        /// </summary>
        private float dragOffset;

        //constructor
        public TrackBar(string[] args)
        {
            // Packed files are read once, here; nothing else calls FileSystem.init.
            FileSystem.init();
            // Double buffering keeps the full repaints on every mouse move from flickering.
            DoubleBuffered = true;
            ResizeRedraw = true;
            // The scrollable size comes from AutoScrollMinSize, which OnPaint recomputes on every
            // paint.
            AutoScroll = true;
            TabStop = true;
            // Together with TabStop this lets the Focus call in OnMouseDown take the focus, so the
            // Delete key reaches OnKeyDown.
            SetStyle(ControlStyles.Selectable, true);
            BackColor = Color.White;
        }

        //make the dx engine (on the panel, or full screen) and the three base scenes
        public void startUpDX(Panel panel)
        {
            dxEngine = new DXEngine(panel, this);
            dxEngine.startUp();
        }

        public void advanceTimer(float deltaTime)
        {
            // Not bounded by LoopPosition here: deltaTime 0.02 at speed 2 adds 0.04 s whatever the
            // timeline length.
            currentPosition += deltaTime * speed;
        }

        //parts by track, then start (stable for equal keys)
        private List<Part> inTimelineOrder(IEnumerable<Part> list)
        {
            // LINQ OrderBy and ThenBy are stable, so parts with the same track and start keep
            // their list order.
            return list.OrderBy(p => p.Track).ThenBy(p => p.Start).ToList();
        }

        //run the parts active at the given time and show the frame
        public void render(double time, float deltaTime)
        {
            // The interval is half open: a part starting at 2 with length 3 runs while 2 <= time <
            // 5, so a part starting at exactly 5 takes over without the two running in the same
            // frame.
            foreach (Part p in inTimelineOrder(parts.Where(p => (p.Start <= time) && (time < p.Start + p.Length))))
                p.render(time, deltaTime);
            if (!fullscreen)
                dxEngine.showStatistics();
            try
            {
                dxEngine.Device.Present();
            }
            catch (Microsoft.DirectX.DirectXException e)
            {
                // canRender checks the device before the next frame.
                Helper.verboseLine("Present failed: " + e.Message);
                // The frame is dropped rather than rethrown; the flag lets the next frame check
                // the device first.
                dxEngine.DeviceLost = true;
            }
        }

        //run every load3DS function once, at time 0, in timeline order; a load3DS fills the
        //empty Scene3D and appends a new one, so running it every frame would load again and again
        public void loadScenes()
        {
            foreach (Part p in inTimelineOrder(parts))
            {
                foreach (Function f in p.Functions)
                {
                    // loadedFunctions is keyed by the Function object, so calling loadScenes again
                    // runs only load3DS functions added since the last call.
                    if ((f.Name != "load3DS") || loadedFunctions.Contains(f))
                        continue;
                    // Recorded before running, so a function that throws is not retried until
                    // clear empties the set.
                    loadedFunctions.Add(f);
                    try
                    {
                        // Runs at time 0 with a zero deltaTime, whatever the current position is.
                        f.render(0, this, 0);
                    }
                    catch (Exception)
                    {
                        // Function.render has logged it.
                        f.ShowHighlighted = true;
                    }
                }
            }
        }

        //scenes
        public void addScene(Scene s)
        {
            scenes.Add(s);
        }

        public Scene getSceneByName(string name)
        {
            // Returns the first scene with that name, or null; names can repeat (getSceneNames
            // removes duplicates), so the earliest added scene wins.
            return scenes.Find(delegate(Scene s) { return s.Name == name; });
        }

        public Scene getSceneForFunction(string name)
        {
            return getSceneByName(name);
        }

        public List<string> getSceneNames()
        {
            // Distinct keeps the first occurrence of each name in scene order.
            return scenes.Select(s => s.Name).Distinct().ToList();
        }

        //parts
        public void addPart(Part p)
        {
            // Owner is set before the part joins the list, so it is in place for drawing and
            // rendering.
            p.Owner = this;
            parts.Add(p);
            Invalidate();
        }

        public void deletePart(Part p)
        {
            // The part releases its contents before leaving the list, and the tooltip is hidden
            // because it may belong to this part.
            p.clearAll();
            parts.Remove(p);
            if (selectedPart == p)
                selectedPart = null;
            Form1.hideTooltip();
            Invalidate();
        }

        //remove all parts, forget the loaded scenes and start again with the three base scenes
        public void clear()
        {
            foreach (Part p in parts)
                p.clearAll();
            parts.Clear();
            selectedPart = null;
            // Both loadedFunctions and scenes are emptied before startUp rebuilds the base scenes,
            // so the next loadScenes runs every load3DS function again on fresh scenes.
            loadedFunctions.Clear();
            scenes.Clear();
            if (dxEngine != null)
                dxEngine.startUp();
            Invalidate();
        }

        //whole-timeline operations
        public Parameter getParameterForID(int id)
        {
            // Searches the parts in list order and returns the first parameter found; null when no
            // part knows the id.
            foreach (Part p in parts)
            {
                Parameter par = p.getParameterForID(id);
                if (par != null)
                    return par;
            }
            return null;
        }

        public void promoteMIDIValue(int channel, float value)
        {
            foreach (Part p in parts)
                p.promoteMIDIValue(channel, value);
        }

        public void removeMidiConnection(int channel)
        {
            foreach (Part p in parts)
                p.removeMidiConnection(channel);
        }

        public void generateIDs()
        {
            foreach (Part p in parts)
                p.generateIDs();
        }

        public void setParamReferences()
        {
            foreach (Part p in parts)
                p.setParamReferences(this);
        }

        //the files the parts and the loaded 3D scenes use
        public void addUsedFiles(List<string> usedFiles)
        {
            foreach (Part p in parts)
                p.addUsedFiles(usedFiles);
            foreach (Scene s in scenes)
            {
                if (s is Scene3D)
                    ((Scene3D)s).addUsedFiles(usedFiles);
            }
        }

        public void dump()
        {
            Helper.verboseLine("Timeline: " + parts.Count + " parts, " + scenes.Count + " scenes");
            foreach (Part p in inTimelineOrder(parts))
                p.dump();
            foreach (Scene s in scenes)
            {
                Helper.verboseLine("Scene " + s.Name);
                if (s is Scene3D)
                    ((Scene3D)s).dump();
            }
        }

        public void deselectAll()
        {
            foreach (Part p in parts)
                p.deselectAll();
            Invalidate();
        }

        //serialization: part count, then per part its track and its data
        public void saveToFile(BinaryWriter bw)
        {
            // Format: an Int32 part count, then for each part its Int32 track followed by the
            // part's own data; loadFromFile reads the same order, so the two must change together.
            // Scenes are not written; loadScenes rebuilds them.
            bw.Write(parts.Count);
            foreach (Part p in parts)
            {
                bw.Write(p.Track);
                p.saveToFile(bw);
            }
        }

        public void loadFromFile(BinaryReader br, List<Function> library)
        {
            int count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                // The empty part is filled by Part.loadFromFile; the track is read here because
                // saveToFile writes it outside Part.saveToFile.
                Part p = new Part("", 0, 0);
                p.Track = br.ReadInt32();
                p.loadFromFile(br, library);
                // addPart sets the owner and appends, so the loaded parts join any parts already
                // present.
                addPart(p);
            }
        }

        #region drawing

        private float timeToX(float time)
        {
            // With zoom 50 and the view scrolled 100 px to the right (AutoScrollPosition.X is
            // -100), 3 s maps to 3 * 50 - 100 = 50 px.
            return time * zoom + AutoScrollPosition.X;
        }

        private float xToTime(float x)
        {
            // The inverse of timeToX: 50 px gives (50 + 100) / 50 = 3 s in the same example.
            return (x - AutoScrollPosition.X) / zoom;
        }

        //heights of the tracks: each fits its highest part; one empty track at the bottom
        private List<float> getTrackHeights()
        {
            List<float> heights = new List<float>();
            // Track 0 always exists, even with no parts.
            heights.Add(Configuration.trackHeight);
            foreach (Part p in parts)
            {
                // The list grows to Track + 1 so one empty track remains below the lowest part;
                // parts on tracks 0 and 2 give four heights, with tracks 1 and 3 at the default
                // height.
                while (heights.Count <= p.Track + 1)
                    heights.Add(Configuration.trackHeight);
                heights[p.Track] = Math.Max(heights[p.Track], p.getHeight(isShowingUnbound) + Configuration.partTopSpace);
            }
            return heights;
        }

        private int getTrackAt(float y)
        {
            List<float> heights = getTrackHeights();
            // Tops start below the position bar and shift with the vertical scroll; a y below
            // every track falls into the last, empty track.
            float top = Configuration.heightPositionBar + AutoScrollPosition.Y;
            for (int i = 0; i < heights.Count; i++)
            {
                top += heights[i];
                if (y < top)
                    return i;
            }
            return heights.Count - 1;
        }

        //the part under the point (as last drawn), the topmost first
        private Part getPartAt(float x, float y)
        {
            if (y < Configuration.heightPositionBar)
                return null;
            // Searches from the end of the list, so where parts overlap a later part in the list
            // wins over an earlier one.
            for (int i = parts.Count - 1; i >= 0; i--)
            {
                if (parts[i].onRightEdge(x, y) || parts[i].inside(x, y))
                    return parts[i];
            }
            return null;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            Sound sound = MySound;
            List<float> heights = getTrackHeights();

            //scroll area: the timeline plus 10 seconds
            float end = Math.Max(LoopPosition, currentPosition);
            if (sound != null)
                end = Math.Max(end, sound.getLength());
            // The width adds 10 s past the furthest of loop end, position and sound; an end of 20
            // s at zoom 50 gives (20 + 10) * 50 = 1500 px.
            Size min = new Size((int)((end + 10) * zoom), (int)(Configuration.heightPositionBar + heights.Sum()));
            // Assigned only when the size differs, so an unchanged size is not set again on every
            // paint.
            if (AutoScrollMinSize != min)
                AutoScrollMinSize = min;

            //tracks
            float[] tops = new float[heights.Count];
            float y = Configuration.heightPositionBar + AutoScrollPosition.Y;
            for (int i = 0; i < heights.Count; i++)
            {
                tops[i] = y;
                // Alternating colours tell the tracks apart; tops keeps each track's y for placing
                // parts.
                g.FillRectangle(i % 2 == 0 ? Brushes.WhiteSmoke : Brushes.Gainsboro, 0, y, ClientSize.Width, heights[i]);
                y += heights[i];
            }
            if (sound != null)
            {
                foreach (float tick in sound.ticks)
                    g.DrawLine(Pens.LightSteelBlue, timeToX(tick), 0, timeToX(tick), ClientSize.Height);
            }

            //parts, the selected one on top
            foreach (Part p in parts)
            {
                // Every part's track has an entry in tops, because getTrackHeights extends the
                // list to cover the highest track.
                if (p != selectedPart)
                    p.render(g, timeToX(p.Start), tops[p.Track], p.Length * zoom, isShowingUnbound, false);
            }
            // Drawn last so it lies on top; the Contains check skips a selected part that is no
            // longer in the list.
            if ((selectedPart != null) && parts.Contains(selectedPart))
                selectedPart.render(g, timeToX(selectedPart.Start), tops[selectedPart.Track], selectedPart.Length * zoom, isShowingUnbound, true);

            drawPositionBar(g, sound);

            //current position
            float x = timeToX(currentPosition);
            g.DrawLine(Pens.Red, x, 0, x, ClientSize.Height);
        }

        //time marks, ticks and the loop position
        private void drawPositionBar(Graphics g, Sound sound)
        {
            float barHeight = Configuration.heightPositionBar;
            g.FillRectangle(Brushes.LightGray, 0, 0, ClientSize.Width, barHeight);

            //a time mark at least every 50 pixels
            float[] steps = { 0.1f, 0.5f, 1, 5, 10, 30, 60, 300 };
            // The largest step is the fallback when even 300 s spans under 50 px, that is at a
            // zoom below 1/6 px per second.
            float step = steps[steps.Length - 1];
            foreach (float s in steps)
            {
                // At zoom 50, 0.1 s is 5 px and 0.5 s is 25 px, so the first step reaching 50 px
                // is 1 s; at zoom 200 it is 0.5 s (100 px).
                if (s * zoom >= 50)
                {
                    step = s;
                    break;
                }
            }
            using (Font font = new Font(Configuration.fontName, Configuration.fontTimeMark, FontStyle.Regular, GraphicsUnit.Pixel))
            {
                // Starts at the last mark at or before the left edge and stops past the right
                // edge; with the left edge at 12.3 s and a 5 s step, i starts at 2, so the marks
                // begin at 10 s.
                for (int i = (int)Math.Floor(Math.Max(0, xToTime(0)) / step); timeToX(i * step) < ClientSize.Width; i++)
                {
                    float x = timeToX(i * step);
                    g.DrawLine(Pens.Gray, x, 0, x, barHeight);
                    // Steps under a second need one decimal to tell the marks apart.
                    g.DrawString(Helper.getTimeString(i * step, step < 1 ? 1 : 0), font, Brushes.Black, x + 1, -2);
                }
            }
            if (sound != null)
            {
                foreach (float tick in sound.ticks)
                    g.DrawLine(Pens.Blue, timeToX(tick), 0, timeToX(tick), barHeight);
            }
            float loopX = timeToX(LoopPosition);
            // A 3 px bar centred on the loop position.
            g.FillRectangle(Brushes.Green, loopX - 1, 0, 3, barHeight);
        }

        protected override void OnScroll(ScrollEventArgs se)
        {
            base.OnScroll(se);
            // Everything is drawn relative to AutoScrollPosition, so a scroll needs a full
            // repaint.
            Invalidate();
        }

        #endregion

        #region mouse and keys

        //nearest of ticks, other parts' edges and the position within snapPixel, else the time itself
        private float snap(float time, Part except)
        {
            List<float> candidates = new List<float>();
            // The current position comes first; because the comparison below is strict, it wins a
            // tie against later candidates.
            candidates.Add(currentPosition);
            Sound sound = MySound;
            // Only the tick closest to the time is added, and only when the sound has ticks.
            if (sound != null && sound.ticks.Count > 0)
                candidates.Add(sound.getClosestTick(time));
            foreach (Part p in parts)
            {
                if (p == except)
                    continue;
                candidates.Add(p.Start);
                candidates.Add(p.Start + p.Length);
            }
            float best = time;
            // The reach is snapPixel on screen converted to seconds, so it shrinks as zoom grows;
            // an 8 px reach at zoom 50 is 0.16 s.
            float bestDistance = Configuration.snapPixel / zoom;
            foreach (float c in candidates)
            {
                if (Math.Abs(c - time) < bestDistance)
                {
                    best = c;
                    bestDistance = Math.Abs(c - time);
                }
            }
            return best;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            //position bar: set the position, right click removes the tick there
            if (e.Y < Configuration.heightPositionBar)
            {
                Sound sound = MySound;
                if (e.Button == MouseButtons.Left)
                {
                    // Clamped so a click left of time 0 does not give a negative position.
                    currentPosition = Math.Max(0, xToTime(e.X));
                    drag = Drag.Position;
                }
                else if ((e.Button == MouseButtons.Right) && (sound != null) && (sound.ticks.Count > 0))
                {
                    float tick = sound.getClosestTick(xToTime(e.X));
                    // A tick is removed only when the closest one lies within snapPixel of the
                    // click on screen.
                    if (Math.Abs(timeToX(tick) - e.X) <= Configuration.snapPixel)
                        sound.ticks.Remove(tick);
                }
                Invalidate();
                return;
            }

            Part p = getPartAt(e.X, e.Y);
            if (p == null)
            {
                // The property repaints; deselectAll then clears the selections inside the parts.
                SelectedPart = null;
                deselectAll();
                return;
            }
            if (e.Button == MouseButtons.Middle)
            {
                //middle click on a parameter: bound, with shift: hidden
                if ((ModifierKeys & Keys.Shift) != 0)
                    p.toggleHidden(e.X, e.Y);
                else
                    p.toggleBound(e.X, e.Y);
            }
            else if (p.onRightEdge(e.X, e.Y))
            {
                selectedPart = p;
                if (e.Button == MouseButtons.Left)
                    drag = Drag.Resize;
            }
            else if (p.insideHeader(e.X, e.Y))
            {
                selectedPart = p;
                // The first click of a double click has already started a Move drag; the second
                // only toggles the fold.
                if (e.Clicks == 2)
                    p.Unfolded = !p.Unfolded;
                else if (e.Button == MouseButtons.Left)
                {
                    drag = Drag.Move;
                    dragOffset = xToTime(e.X) - p.Start;
                }
            }
            else
            {
                selectedPart = p;
                p.click(e.X, e.Y, PointToScreen(e.Location), e.Button, ModifierKeys);
                if (e.Button == MouseButtons.Left)
                {
                    // Starts the drag inside the part that moveInsidePartMovement continues on
                    // each move.
                    p.moveInsidePart(e.X, e.Y);
                    drag = Drag.Inside;
                }
            }
            Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // A dialog opened by a click may have taken the button release.
            if (e.Button == MouseButtons.None)
                drag = Drag.None;
            // Ends a part drag when the selected part has left the list, so the cases below never
            // use a deleted part.
            if ((drag != Drag.None) && (drag != Drag.Position) && !parts.Contains(selectedPart))
                drag = Drag.None;
            switch (drag)
            {
                case Drag.Position:
                    currentPosition = Math.Max(0, xToTime(e.X));
                    break;
                case Drag.Move:
                    //snap the start, else the end
                    float start = xToTime(e.X) - dragOffset;
                    // Snaps the start first; if nothing caught it, snaps the end and shifts back:
                    // length 2 and start 4.93 put the end at 6.93, which snaps to a part starting
                    // at 7, so the start becomes 5.
                    float snapped = snap(start, selectedPart);
                    if (snapped == start)
                        snapped = snap(start + selectedPart.Length, selectedPart) - selectedPart.Length;
                    selectedPart.Start = Math.Max(0, snapped);
                    //at most one track below the others
                    int maxTrack = -1;
                    foreach (Part p in parts)
                    {
                        if (p != selectedPart)
                            maxTrack = Math.Max(maxTrack, p.Track);
                    }
                    selectedPart.Track = Math.Min(getTrackAt(e.Y), maxTrack + 1);
                    break;
                case Drag.Resize:
                    // The length is at least one pixel's worth of time: 0.02 s at zoom 50.
                    selectedPart.Length = Math.Max(snap(xToTime(e.X), selectedPart) - selectedPart.Start, 1 / zoom);
                    break;
                case Drag.Inside:
                    // A false result means nothing changed, so the repaint is skipped.
                    if (!selectedPart.moveInsidePartMovement(e.X, e.Y))
                        return;
                    break;
                default:
                    // With no drag, a move only updates the hint and the cursor, without
                    // repainting.
                    showHintAndCursor(e.X, e.Y);
                    return;
            }
            Invalidate();
        }

        private void showHintAndCursor(float x, float y)
        {
            // The right edge takes priority for the resize cursor; otherwise the part may set its
            // own, and the default is restored only when it does not.
            Part p = getPartAt(x, y);
            if (p != null)
            {
                p.showHint(x, y);
                if (p.onRightEdge(x, y))
                {
                    Cursor = Cursors.SizeWE;
                    return;
                }
                if (p.setCursor(x, y))
                    return;
            }
            else
                Form1.hideTooltip();
            Cursor = Cursors.Default;
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            Form1.hideTooltip();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Any button release ends the drag, whichever button started it.
            drag = Drag.None;
            Invalidate();
        }

        //wheel scrolls; with ctrl it zooms horizontally, with shift vertically
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            // The two factors are inverses (1.25 * 0.8 = 1), so zooming in and back out returns to
            // the same zoom.
            float factor = (e.Delta > 0) ? 1.25f : 0.8f;
            if ((ModifierKeys & Keys.Control) != 0)
                Zoom = zoom * factor;
            else if ((ModifierKeys & Keys.Shift) != 0)
                Configuration.yZoomFactor *= factor;
            else
                base.OnMouseWheel(e);
            Invalidate();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Deletes through deletePart, which also clears the selection and hides the tooltip.
            if ((e.KeyCode == Keys.Delete) && (selectedPart != null))
                deletePart(selectedPart);
        }

        #endregion
    }
}
