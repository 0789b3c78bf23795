using System.Drawing;
using System.Windows.Forms;
using DemoEditor.Properties;

namespace DemoEditor
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;
        private MenuStrip menuStrip;
        private ToolStripMenuItem showUnboundMenuItem;
        private ToolStrip toolStrip;
        private ToolStripButton buttonSound;
        private ToolStripButton buttonSynced;
        private ToolStripButton buttonRecord;
        private SplitContainer splitMain;
        private SplitContainer splitTop;
        private Panel panelDX;
        private TabControl tabLists;
        private ListBox listBoxFunctions;
        private ListBox listBoxTemplates;
        private ListView listViewTextures;
        private ImageList imageListTextures;
        private StatusStrip statusStrip;
        private ToolStripStatusLabel statusLabel;
        private ToolTip toolTip;
        private Timer timer;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.menuStrip = new MenuStrip();
            this.showUnboundMenuItem = new ToolStripMenuItem("Show &unbound parameters", null, this.showUnboundMenuItem_Click);
            this.toolStrip = new ToolStrip();
            this.buttonSound = new ToolStripButton("Sound on/off", Resources.soundon, this.soundButton_Click);
            this.buttonSynced = new ToolStripButton("Synced to the music", Resources.synced);
            this.buttonRecord = new ToolStripButton("Record ticks (Enter)", Resources.record);
            this.splitMain = new SplitContainer();
            this.splitTop = new SplitContainer();
            this.panelDX = new Panel();
            this.tabLists = new TabControl();
            this.listBoxFunctions = new ListBox();
            this.listBoxTemplates = new ListBox();
            this.listViewTextures = new ListView();
            this.imageListTextures = new ImageList(this.components);
            this.statusStrip = new StatusStrip();
            this.statusLabel = new ToolStripStatusLabel();
            this.toolTip = new ToolTip(this.components);
            this.timer = new Timer(this.components);
            this.SuspendLayout();
            // 
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new ToolStripItem[] {
                new ToolStripMenuItem("&File", null,
                    new ToolStripMenuItem("&New", null, this.newMenuItem_Click, Keys.Control | Keys.N),
                    new ToolStripMenuItem("&Open...", null, this.openMenuItem_Click, Keys.Control | Keys.O),
                    new ToolStripMenuItem("&Save", null, this.saveMenuItem_Click, Keys.Control | Keys.S),
                    new ToolStripMenuItem("Save &as...", null, this.saveAsMenuItem_Click),
                    new ToolStripSeparator(),
                    new ToolStripMenuItem("Load &music...", null, this.loadMusicMenuItem_Click),
                    new ToolStripMenuItem("&Pack demo...", null, this.packMenuItem_Click),
                    new ToolStripSeparator(),
                    new ToolStripMenuItem("E&xit", null, this.exitMenuItem_Click)),
                new ToolStripMenuItem("&Part", null,
                    new ToolStripMenuItem("&New part at the position...", null, this.newPartMenuItem_Click),
                    new ToolStripMenuItem("&Rename part...", null, this.renamePartMenuItem_Click),
                    new ToolStripMenuItem("&Delete part", null, this.deletePartMenuItem_Click),
                    new ToolStripSeparator(),
                    new ToolStripMenuItem("Add selected &function", null, this.addFunctionMenuItem_Click),
                    new ToolStripMenuItem("Delete selected f&unction", null, this.deleteFunctionMenuItem_Click),
                    new ToolStripSeparator(),
                    new ToolStripMenuItem("Add part to &templates", null, this.addTemplateMenuItem_Click),
                    new ToolStripMenuItem("&Apply selected template", null, this.applyTemplateMenuItem_Click)),
                new ToolStripMenuItem("&View", null,
                    this.showUnboundMenuItem,
                    new ToolStripMenuItem("Zoom &in", null, this.zoomInMenuItem_Click, Keys.Control | Keys.Oemplus),
                    new ToolStripMenuItem("Zoom &out", null, this.zoomOutMenuItem_Click, Keys.Control | Keys.OemMinus),
                    new ToolStripSeparator(),
                    new ToolStripMenuItem("&Log window movable/click-through", null, this.logWindowMenuItem_Click),
                    new ToolStripMenuItem("&Clear log", null, this.clearLogMenuItem_Click)),
                new ToolStripMenuItem("&Tools", null,
                    new ToolStripMenuItem("&Reload resources", null, this.reloadMenuItem_Click, Keys.F5),
                    new ToolStripMenuItem("&Dump to log", null, this.dumpMenuItem_Click))});
            this.menuStrip.Name = "menuStrip";
            this.showUnboundMenuItem.CheckOnClick = true;
            // 
            // toolStrip
            // 
            this.toolStrip.Items.AddRange(new ToolStripItem[] {
                new ToolStripButton("To start", Resources.tostart, this.toStartButton_Click),
                new ToolStripButton("Play", Resources.play, this.playButton_Click),
                new ToolStripButton("Pause", Resources.pause, this.pauseButton_Click),
                new ToolStripButton("Speed down", Resources.speeddown, this.speedDownButton_Click),
                new ToolStripButton("Speed up", Resources.speedup, this.speedUpButton_Click),
                this.buttonSound,
                this.buttonSynced,
                this.buttonRecord});
            foreach (ToolStripItem item in this.toolStrip.Items)
            {
                item.DisplayStyle = ToolStripItemDisplayStyle.Image;
            }
            this.toolStrip.Name = "toolStrip";
            this.buttonSynced.CheckOnClick = true;
            this.buttonRecord.CheckOnClick = true;
            // 
            // splitMain: preview and lists above, the timeline (added by the constructor) below
            // 
            this.splitMain.Dock = DockStyle.Fill;
            this.splitMain.Name = "splitMain";
            this.splitMain.Orientation = Orientation.Horizontal;
            this.splitMain.Size = new Size(1200, 727);
            this.splitMain.SplitterDistance = 380;
            this.splitMain.Panel1.Controls.Add(this.splitTop);
            // 
            // splitTop
            // 
            this.splitTop.Dock = DockStyle.Fill;
            this.splitTop.Name = "splitTop";
            this.splitTop.Size = new Size(1200, 380);
            this.splitTop.SplitterDistance = 640;
            this.splitTop.Panel1.Controls.Add(this.panelDX);
            this.splitTop.Panel2.Controls.Add(this.tabLists);
            // 
            // panelDX
            // 
            this.panelDX.BackColor = Color.Black;
            this.panelDX.Dock = DockStyle.Fill;
            this.panelDX.Name = "panelDX";
            this.panelDX.Resize += new System.EventHandler(this.panelDX_Resize);
            // 
            // tabLists
            // 
            this.tabLists.Dock = DockStyle.Fill;
            this.tabLists.Name = "tabLists";
            this.tabLists.TabPages.Add(new TabPage("Functions"));
            this.tabLists.TabPages.Add(new TabPage("Templates"));
            this.tabLists.TabPages.Add(new TabPage("Textures"));
            this.tabLists.TabPages[0].Controls.Add(this.listBoxFunctions);
            this.tabLists.TabPages[1].Controls.Add(this.listBoxTemplates);
            this.tabLists.TabPages[2].Controls.Add(this.listViewTextures);
            this.listBoxFunctions.Dock = DockStyle.Fill;
            this.listBoxFunctions.Name = "listBoxFunctions";
            this.listBoxTemplates.Dock = DockStyle.Fill;
            this.listBoxTemplates.Name = "listBoxTemplates";
            this.listViewTextures.Dock = DockStyle.Fill;
            this.listViewTextures.Name = "listViewTextures";
            this.imageListTextures.ColorDepth = ColorDepth.Depth32Bit;
            // 
            // statusStrip
            // 
            this.statusStrip.Items.Add(this.statusLabel);
            this.statusStrip.Name = "statusStrip";
            this.statusLabel.Spring = true;
            this.statusLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // timer (enabled by the constructor once everything is set up)
            // 
            this.timer.Interval = 15;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // Form1
            // 
            this.ClientSize = new Size(1200, 800);
            this.Controls.Add(this.splitMain);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.toolStrip);
            this.Controls.Add(this.menuStrip);
            this.MainMenuStrip = this.menuStrip;
            this.Name = "Form1";
            this.Text = "DemoEditor";
            this.FormClosing += new FormClosingEventHandler(this.Form1_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
