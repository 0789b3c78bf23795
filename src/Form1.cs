using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DemoEditor.Dialogs;
using DemoEditor.Properties;
using Microsoft.VisualBasic;

namespace DemoEditor
{
    /// <summary>
    /// The demo editor: the timeline, the DX preview, the function, template and texture lists and
    /// the transport. A timer plays the timeline, keeps the music in step and renders.
    /// </summary>
    public partial class Form1 : Form
    {
        private const string projectFilter = "Project (*.sqp)|*.sqp";
        private const float newPartLength = 10;

        private static LogWindow logWindow = null;

        private TrackBar trackBar;
        private Sound mySound;
        private MIDI midi;
        private List<Function> library = new List<Function>();
        private TemplateLibrary templates;
        // the project's full path (null until saved or opened) and its music, relative to the exe
        private string projectFile = null;
        private string musicFile = "";

        private bool playing = false;
        private bool soundOn = true;
        private float lastPosition = 0;
        private Stopwatch frameWatch = new Stopwatch();

        public static LogWindow LogWindow
        {
            get { return logWindow; }
        }

        public Sound MySound
        {
            get { return mySound; }
        }

        public Form1(string[] args)
        {
            logWindow = new LogWindow();
            logWindow.Show();
            InitializeComponent();

            // the timeline fills the lower half; its constructor reads the packed files
            trackBar = new TrackBar(args);
            trackBar.Dock = DockStyle.Fill;
            splitMain.Panel2.Controls.Add(trackBar);
            mySound = new Sound("");

            // the texture manager fills the texture list with its thumbnails
            Helper.textureManager.ImageList = imageListTextures;
            Helper.textureManager.ListView = listViewTextures;

            trackBar.Owner = this;
            trackBar.startUpDX(panelDX);
            showUnboundMenuItem.Checked = trackBar.IsShowingUnbound;

            FunctionLibrary.load(library);
            foreach (Function f in library)
            {
                listBoxFunctions.Items.Add(f.SceneName + "." + f.Name);
            }
            templates = new TemplateLibrary(this, library, listBoxTemplates);
            templates.loadFromFile();

            midi = new MIDI(this);
            midi.startMIDI();

            updateTitle();
            frameWatch.Start();
            timer.Enabled = true;
        }

        #region Static members (also used by the player and the log)

        /// <summary>
        /// Shows a log line in the status bar. Does nothing without an editor; calls from other
        /// threads (MIDI) are handed to the UI thread.
        /// </summary>
        public static void setStatus(string text)
        {
            Form1 form = Program.MyForm;
            if (form == null || form.IsDisposed || !form.IsHandleCreated)
            {
                return;
            }
            if (form.InvokeRequired)
            {
                try
                {
                    form.BeginInvoke(new Action<string>(setStatus), text);
                }
                catch (InvalidOperationException)
                {
                    // the window closed in between
                }
                return;
            }
            form.statusLabel.Text = text;
        }

        /// <summary>
        /// Shows a hint over the timeline; x and y are in the timeline's client coordinates.
        /// </summary>
        public static void showTooltip(string text, int x, int y)
        {
            Form1 form = Program.MyForm;
            if (form != null)
            {
                // a little below the pointer, so the tip does not cover it
                form.toolTip.Show(text, form.trackBar, x + 16, y + 16);
            }
        }

        /// <summary>
        /// Takes the hint away: the pointer is over nothing that has one, or left the timeline.
        /// </summary>
        public static void hideTooltip()
        {
            Form1 form = Program.MyForm;
            if (form != null)
            {
                form.toolTip.Hide(form.trackBar);
            }
        }

        /// <summary>
        /// Project layout: music file name, the music's ticks, then the timeline.
        /// </summary>
        public static bool openProject(string file, TrackBar tb, List<Function> library, ref string musicFile)
        {
            if (library.Count == 0)
            {
                FunctionLibrary.load(library);
            }
            Stream str = FileSystem.getStreamForFilename(file);
            if (str == null)
            {
                Helper.verboseLine("Project " + file + " not found");
                return false;
            }
            Helper.verboseLine("Loading project " + file);
            BinaryReader br = new BinaryReader(str);
            musicFile = br.ReadString();
            // without a music window the ticks are read into a throwaway sound
            Sound sound = tb.MySound;
            if (sound == null)
            {
                sound = new Sound("");
            }
            sound.loadFromFile(br);
            tb.loadFromFile(br, library);
            br.Close();
            tb.setParamReferences();
            tb.loadScenes();
            return true;
        }

        public static void saveProject(string file, TrackBar tb, string musicFile)
        {
            // references are saved as IDs, so every parameter gets a fresh one first
            Helper.ID = 0;
            tb.generateIDs();
            BinaryWriter bw = new BinaryWriter(new FileStream(file, FileMode.Create));
            bw.Write(musicFile);
            Sound sound = tb.MySound;
            if (sound == null)
            {
                sound = new Sound("");
            }
            sound.saveToFile(bw);
            tb.saveToFile(bw);
            bw.Close();
        }

        /// <summary>
        /// Saves the project, then writes a copy of the running exe with the project, the function
        /// library, the music and every used file appended in the format FileSystem.init reads.
        /// Each file is stored under the name the player asks for.
        /// </summary>
        public static void packDemo(string target, string projectFile, TrackBar tb, string musicFile)
        {
            saveProject(projectFile, tb, musicFile);
            List<string> names = new List<string>();
            List<byte[]> data = new List<byte[]>();
            // stored under its file name, so the player's "*.sqp" finds it
            addPackedFile(names, data, Path.GetFileName(projectFile), new FileStream(projectFile, FileMode.Open, FileAccess.Read));
            addPackedFile(names, data, "FunctionLibrary.txt", FileSystem.getStreamForFilename("FunctionLibrary.txt"));
            if (musicFile != "")
            {
                addPackedFile(names, data, musicFile, FileSystem.getStreamForFilename(musicFile));
            }
            List<string> usedFiles = new List<string>();
            tb.addUsedFiles(usedFiles);
            foreach (string name in usedFiles)
            {
                // other files are read as their parameter names them, textures from the data folder
                string packedName = name;
                Stream str = FileSystem.getStreamForFilename(name);
                if (str == null)
                {
                    packedName = "data\\" + name;
                    str = FileSystem.getStreamForFilename(packedName);
                }
                addPackedFile(names, data, packedName, str);
            }

            BinaryWriter bw = new BinaryWriter(new FileStream(target, FileMode.Create));
            bw.Write(File.ReadAllBytes(typeof(Form1).Assembly.Location));
            uint start = (uint)bw.BaseStream.Position;
            // the index is as long with any offsets, so it is measured with zeros first
            BinaryWriter measure = new BinaryWriter(new MemoryStream());
            foreach (string name in names)
            {
                measure.Write(0u);
                measure.Write(0u);
                measure.Write(name);
            }
            uint offset = start + (uint)measure.BaseStream.Length;
            for (int i = 0; i < names.Count; i++)
            {
                bw.Write(offset);
                bw.Write((uint)data[i].Length);
                bw.Write(names[i]);
                offset += (uint)data[i].Length;
            }
            foreach (byte[] bytes in data)
            {
                bw.Write(bytes);
            }
            bw.Write(start);
            bw.Write((uint)names.Count);
            bw.Write(1347507028u); // pack signature
            bw.Close();
            Helper.verboseLine("Packed " + names.Count + " files into " + target);
        }

        private static void addPackedFile(List<string> names, List<byte[]> data, string name, Stream str)
        {
            if (str == null)
            {
                Helper.verboseLine("Not packed, file missing: " + name);
                return;
            }
            if (!names.Contains(name))
            {
                MemoryStream bytes = new MemoryStream();
                str.CopyTo(bytes);
                names.Add(name);
                data.Add(bytes.ToArray());
            }
            str.Close();
        }

        #endregion

        #region Helpers

        private void updateTitle()
        {
            Text = "DemoEditor - " + (projectFile == null ? "untitled" : Path.GetFileName(projectFile));
        }

        /// <summary>
        /// Stops playing and drops the music and its ticks (before a new or opened project).
        /// </summary>
        private void resetSound()
        {
            playing = false;
            mySound.pause(true);
            mySound = new Sound("");
            musicFile = "";
        }

        private void loadMusic(string name)
        {
            if (name == "")
            {
                return;
            }
            // Sound.load reads through FileSystem, which looks next to the exe
            Stream str = FileSystem.getStreamForFilename(name);
            if (str == null)
            {
                Helper.verboseLine("Music " + name + " not found next to the program");
                return;
            }
            str.Close();
            mySound.load(name);
        }

        private bool save(bool askName)
        {
            if (askName || projectFile == null)
            {
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.Filter = projectFilter;
                dlg.InitialDirectory = Application.StartupPath;
                if (dlg.ShowDialog(this) != DialogResult.OK)
                {
                    return false;
                }
                projectFile = dlg.FileName;
                updateTitle();
            }
            saveProject(projectFile, trackBar, musicFile);
            Helper.verboseLine("Saved " + projectFile);
            return true;
        }

        private Part selectedPart()
        {
            if (trackBar.SelectedPart == null)
            {
                Helper.verboseLine("No part selected");
            }
            return trackBar.SelectedPart;
        }

        private List<Scene3D> scenes3D()
        {
            return trackBar.Scenes.OfType<Scene3D>().ToList();
        }

        private void toStart()
        {
            trackBar.CurrentPosition = 0;
            foreach (Scene3D scene in scenes3D())
            {
                scene.resetCustomAnimation();
            }
        }

        #endregion

        #region File menu

        private void newMenuItem_Click(object sender, EventArgs e)
        {
            resetSound();
            trackBar.clear();
            projectFile = null;
            toStart();
            updateTitle();
        }

        private void openMenuItem_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = projectFilter;
            dlg.InitialDirectory = Application.StartupPath;
            if (dlg.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }
            resetSound();
            trackBar.clear();
            // FileSystem reads relative to the exe; a project that did not open is not saved over
            projectFile = openProject(Helper.getProjectLocalPath(dlg.FileName), trackBar, library, ref musicFile) ? dlg.FileName : null;
            loadMusic(musicFile);
            toStart();
            updateTitle();
        }

        private void saveMenuItem_Click(object sender, EventArgs e)
        {
            save(false);
        }

        private void saveAsMenuItem_Click(object sender, EventArgs e)
        {
            save(true);
        }

        private void loadMusicMenuItem_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "WAV (*.wav)|*.wav";
            dlg.InitialDirectory = Application.StartupPath;
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                musicFile = Helper.getProjectLocalPath(dlg.FileName);
                loadMusic(musicFile);
            }
        }

        private void packMenuItem_Click(object sender, EventArgs e)
        {
            if (projectFile == null && !save(true))
            {
                return;
            }
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "Program (*.exe)|*.exe";
            dlg.InitialDirectory = Application.StartupPath;
            dlg.FileName = "demo.exe";
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                // the copy goes next to DemoEditor.exe, where its stand-in libraries are
                packDemo(Path.Combine(Application.StartupPath, Path.GetFileName(dlg.FileName)), projectFile, trackBar, musicFile);
            }
        }

        private void exitMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// A close by the user asks whether to save; a close by Application.Exit (errorExit) does
        /// not.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                int answer = MyMessageBox.show(this, "Save?", new List<string> { "Save", "Don't save", "Cancel" });
                if (answer == 2 || answer == -1 || (answer == 0 && !save(false)))
                {
                    e.Cancel = true;
                    return;
                }
            }
            timer.Enabled = false;
            Helper.IsClosing = true;
        }

        #endregion

        #region Part menu

        private void newPartMenuItem_Click(object sender, EventArgs e)
        {
            string name = Interaction.InputBox("Name of the new part", "New part", "part", -1, -1);
            if (name == "")
            {
                return;
            }
            Part part = new Part(name, trackBar.CurrentPosition, newPartLength);
            // the first track where it overlaps no other part
            int track = 0;
            while (trackBar.Parts.Exists(p => p.Track == track && p.Start < part.Start + part.Length && part.Start < p.Start + p.Length))
            {
                track++;
            }
            part.Track = track;
            trackBar.addPart(part);
            trackBar.SelectedPart = part;
        }

        private void renamePartMenuItem_Click(object sender, EventArgs e)
        {
            Part part = selectedPart();
            if (part == null)
            {
                return;
            }
            string name = Interaction.InputBox("New name of the part", "Rename part", part.Name, -1, -1);
            if (name != "")
            {
                part.Name = name;
            }
        }

        private void deletePartMenuItem_Click(object sender, EventArgs e)
        {
            Part part = selectedPart();
            if (part != null)
            {
                trackBar.deletePart(part);
            }
        }

        private void addFunctionMenuItem_Click(object sender, EventArgs e)
        {
            Part part = selectedPart();
            if (part != null && listBoxFunctions.SelectedIndex >= 0)
            {
                part.addFunction(library[listBoxFunctions.SelectedIndex].clone(new Dictionary<Parameter, Parameter>()));
            }
        }

        private void deleteFunctionMenuItem_Click(object sender, EventArgs e)
        {
            Part part = selectedPart();
            if (part != null && part.SelectedFunction != null)
            {
                part.removeFunction(part.SelectedFunction);
            }
        }

        private void addTemplateMenuItem_Click(object sender, EventArgs e)
        {
            Part part = selectedPart();
            if (part != null)
            {
                templates.add(part);
            }
        }

        private void applyTemplateMenuItem_Click(object sender, EventArgs e)
        {
            Part part = selectedPart();
            if (part != null && listBoxTemplates.SelectedIndex >= 0)
            {
                templates.copyToPart(part, listBoxTemplates.SelectedIndex);
            }
        }

        #endregion

        #region View and tools menus

        private void showUnboundMenuItem_Click(object sender, EventArgs e)
        {
            trackBar.IsShowingUnbound = showUnboundMenuItem.Checked;
        }

        private void zoomInMenuItem_Click(object sender, EventArgs e)
        {
            trackBar.Zoom *= 1.5f;
        }

        private void zoomOutMenuItem_Click(object sender, EventArgs e)
        {
            trackBar.Zoom /= 1.5f;
        }

        private void logWindowMenuItem_Click(object sender, EventArgs e)
        {
            logWindow.toggleActive();
        }

        private void clearLogMenuItem_Click(object sender, EventArgs e)
        {
            logWindow.clear();
        }

        private void reloadMenuItem_Click(object sender, EventArgs e)
        {
            foreach (Scene3D scene in scenes3D())
            {
                scene.reload();
            }
            Helper.textureManager.reloadTextures();
            Helper.resetEffectCache();
            // load3DS functions added since the last load
            trackBar.loadScenes();
        }

        private void dumpMenuItem_Click(object sender, EventArgs e)
        {
            trackBar.dump();
        }

        #endregion

        #region Transport

        private void toStartButton_Click(object sender, EventArgs e)
        {
            toStart();
        }

        private void playButton_Click(object sender, EventArgs e)
        {
            playing = true;
        }

        private void pauseButton_Click(object sender, EventArgs e)
        {
            playing = false;
        }

        private void speedDownButton_Click(object sender, EventArgs e)
        {
            trackBar.Speed /= 2;
            Helper.verboseLine("Speed " + trackBar.Speed);
        }

        private void speedUpButton_Click(object sender, EventArgs e)
        {
            trackBar.Speed *= 2;
            Helper.verboseLine("Speed " + trackBar.Speed);
        }

        private void soundButton_Click(object sender, EventArgs e)
        {
            soundOn = !soundOn;
            buttonSound.Image = soundOn ? Resources.soundon : Resources.soundoff;
        }

        /// <summary>
        /// While recording and playing, Enter adds a tick at the position to the music's ticks.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Enter && playing && buttonRecord.Checked)
            {
                mySound.ticks.Add(trackBar.CurrentPosition);
                Helper.verboseLine("Tick at " + Helper.getTimeString(trackBar.CurrentPosition, 2));
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void panelDX_Resize(object sender, EventArgs e)
        {
            if (trackBar == null || trackBar.DxEngine == null)
            {
                return;
            }
            trackBar.DxEngine.resetDevice();
            foreach (Scene3D scene in scenes3D())
            {
                scene.resetDevice();
            }
        }

        /// <summary>
        /// The main loop: advances the timeline while playing, keeps the music in step, passes
        /// MIDI values on, renders the preview and repaints the timeline.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            // paused, nothing that runs on the frame time moves
            float deltaTime = playing ? (float)frameWatch.Elapsed.TotalSeconds : 0;
            frameWatch.Reset();
            frameWatch.Start();

            if (playing)
            {
                // synced: the music is the clock up to its end, unless the position was moved by hand
                if (buttonSynced.Checked && soundOn && trackBar.CurrentPosition < mySound.getLength() && trackBar.CurrentPosition == lastPosition)
                {
                    trackBar.CurrentPosition = mySound.getPosition();
                }
                else
                {
                    trackBar.advanceTimer(deltaTime);
                }
                if (trackBar.CurrentPosition > trackBar.LoopPosition)
                {
                    toStart();
                }
            }
            lastPosition = trackBar.CurrentPosition;

            // the music follows the position and plays only while playing with sound on
            mySound.syncToTime(trackBar.CurrentPosition);
            mySound.pause(!playing || !soundOn);
            mySound.getSpectrum();

            float value;
            for (int channel = 0; channel < 16; channel++)
            {
                if (midi.getMIDIValue(channel, out value))
                {
                    trackBar.promoteMIDIValue(channel, value);
                }
            }

            if (trackBar.DxEngine.canRender())
            {
                trackBar.DxEngine.syncToTime(trackBar.CurrentPosition);
                trackBar.DxEngine.render(deltaTime);
            }
            trackBar.Invalidate();
        }

        #endregion
    }
}
