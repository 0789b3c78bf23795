/*
 * Shows a borderless launcher whose red areas are see-through. It lists display modes from Windows
 * and multisample levels from Direct3D, and animates sine-driven bars behind the controls on a
 * timer. The constructor fills resolutions first, then the frequencies for the selected
 * resolution. Picking another resolution refills the frequencies and guesses the aspect ratio.
 * Start copies the choices into Helper, starts fullscreen rendering through the TrackBar, loads
 * the project and any music, and then runs a blocking frame loop until Esc or the end of the demo.
 * MyButton is the flat, owner-painted button type used for Start and Cancel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Runtime.InteropServices;

using System.Drawing;  

namespace DemoEditor
{
	public class StartupDialog : Form
	{
		#region Variable declaration

		private TrackBar tb;
		private Sound mySound;
		private ComboBox cbResolution;
		private ComboBox cbFrequency;
		bool playing;
		private Timer timer1;
		private IContainer components;
		private MyButton buttonStart;
		private MyButton buttonCancel;
		private ComboBox comboBoxAR;
		private ComboBox cbAA;
		private ComboBox cbSync;

		private bool stillRendering;
		private double angle;

		#endregion

		#region Startup dialog

		/// <summary>
		/// One resolution entry; its position in modes matches the position of its text in
		/// cbResolution.
		/// </summary>
		struct MyMode 
		{
			public int width;
			public int height;
			public MyMode(int w, int h) {width=w; height=h;}
		}

		//read property for Sound
		public Sound MySound
		{
			get
			{
				return mySound;
			}
		}

		// read property for width
		public int ResWidth
		{
			get
			{
				// Relies on modes staying parallel to cbResolution items; with no selection the
				// index is -1 and the list indexer throws.
				return modes[cbResolution.SelectedIndex].width;
			}
		}

		// read property for height
		public int ResHeight
		{
			get
			{
				return modes[cbResolution.SelectedIndex].height;
			}
		}

		// read property for frequency
		public int ResFreq
		{
			get
			{
				return freqs[cbFrequency.SelectedIndex];
			}
		}

		/// <summary>
		/// Parallel to the cbResolution and cbFrequency items, and rebuilt only by fillList.
		/// </summary>
		private List<MyMode> modes = new List<MyMode>();
		private List<int> freqs = new List<int>();

		/// <summary>
		/// With width 0 it rebuilds the resolution list from all modes; otherwise it rebuilds the
		/// frequency list for modes matching width and height. Every call also resets the AA and
		/// sync choices.
		/// </summary>
		private void fillList(int width, int height)
		{
			if (width == 0) {
				cbResolution.Items.Clear();
				modes.Clear();
			}
			else {
				cbFrequency.Items.Clear();
				freqs.Clear();
			}

			DEVMODE dm = new DEVMODE();
			dm.dmDeviceName = new string ( new char[32] );
			dm.dmFormName = new string ( new char[32] );
			// dmSize must hold the struct size before EnumDisplaySettings is called; the two name
			// fields are given 32 chars for marshalling.
			dm.dmSize = (short)Marshal.SizeOf( dm );

			int i = 0;
			int modeWidth = 0;
			int modeHeight = 0;
			SortedList<int,string> resList = new SortedList<int,string>();
			// Mode indexes count up from 0 until the call returns false; a null device name means
			// the current display.
			while (EnumDisplaySettings(null, i, ref dm)) {
				// Modes below 24 bits per pixel are skipped.
				if (dm.dmBitsPerPel >= 24) {
					if (width == 0 || width == dm.dmPelsWidth) {
						if (height == 0 || height == dm.dmPelsHeight) {
							Helper.verboseLine("Mode " + i + ": " + dm.dmPelsWidth + "x" + dm.dmPelsHeight + " x" + dm.dmBitsPerPel + " @" + dm.dmDisplayFrequency);
							if (width == 0) {
								modeWidth = dm.dmPelsWidth;
								modeHeight = dm.dmPelsHeight;
								// The same resolution is reported once per depth and frequency, so
								// repeats are dropped.
								if (!resList.ContainsValue("" + modeWidth + "x" + modeHeight)) 
									resList.Add(modeWidth<<12|modeHeight,"" + modeWidth + "x" + modeHeight);
							}
							else {
								// Freq
								cbFrequency.Items.Add("" + dm.dmDisplayFrequency + " Hz"); 
								freqs.Add(dm.dmDisplayFrequency);
							}
						}
					}
				}
	
				i++;
			}

			if (width == 0) {
				foreach (KeyValuePair<int, String> kvp in resList) {
					cbResolution.Items.Add(kvp.Value);
					// The key packs width above a 12-bit height, so the sorted list orders by
					// width, then height. For example, 1024x768 gives 1024*4096+768 = 4195072, and
					// decodes back as 4195072>>12 = 1024 and 4195072&0xFFF = 768.
					modes.Add(new MyMode(kvp.Key>>12,kvp.Key&0xFFF));
				}
				// Preselects the middle entry, e.g. index 3 of 7.
				cbResolution.SelectedIndex = cbResolution.Items.Count/2;
			}
			else cbFrequency.SelectedIndex = 0;

			cbAA.Items.Clear();
			cbAA.Items.Add("None");
			// Offers only levels that adapter 0 reports for the engine's color format in
			// fullscreen. The label text matters because buttonStart_Click matches these exact
			// strings.
			if (Microsoft.DirectX.Direct3D.Manager.CheckDeviceMultiSampleType(0,Microsoft.DirectX.Direct3D.DeviceType.Hardware,DXEngine.getColorBufferFormat(),false,MultiSampleType.TwoSamples))
				cbAA.Items.Add("2x AA");
			if (Microsoft.DirectX.Direct3D.Manager.CheckDeviceMultiSampleType(0,Microsoft.DirectX.Direct3D.DeviceType.Hardware,DXEngine.getColorBufferFormat(),false,MultiSampleType.FourSamples))
				cbAA.Items.Add("4x AA");
			if (Microsoft.DirectX.Direct3D.Manager.CheckDeviceMultiSampleType(0,Microsoft.DirectX.Direct3D.DeviceType.Hardware,DXEngine.getColorBufferFormat(),false,MultiSampleType.EightSamples))
				cbAA.Items.Add("8x AA");
			if (Microsoft.DirectX.Direct3D.Manager.CheckDeviceMultiSampleType(0,Microsoft.DirectX.Direct3D.DeviceType.Hardware,DXEngine.getColorBufferFormat(),false,MultiSampleType.SixteenSamples))
				cbAA.Items.Add("16x AA");
			// Resets AA to None on every call, so changing resolution drops an earlier AA choice.
			cbAA.SelectedIndex = 0;

			cbSync.SelectedIndex = 0;
		}
		public StartupDialog(string[] args)
		{
			// let's get really verbose in debug mode
			if ((args!=null && args.Length>0 && (args[0])!=null) && ((args[0]).ToLower().CompareTo("debug")==0))
				Helper.VerboseFlag = true;
			else
				Helper.VerboseFlag = false;
			Helper.verboseLine("Starting up in fullscreen");
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			Helper.verboseLine("Startup dialog initialized");
			//
			// Fill lists with available modes
			//
			fillList(0,0);
			// Must follow fillList(0,0), which fills modes and sets the selection read here.
			fillList(modes[cbResolution.SelectedIndex].width,modes[cbResolution.SelectedIndex].height);
			// Defaults the aspect ratio to 4:3 until a resolution is committed.
			comboBoxAR.SelectedIndex = 0;

			// Internal project load
			tb = new TrackBar(args);

		}

		[DllImport("user32.dll")]
		public static extern bool EnumDisplaySettings (string deviceName, int modeNum, ref DEVMODE devMode );

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			Close();
			Application.Exit();
		}

		/// <summary>
		/// Polled once per frame; nonzero means Esc is down or was pressed since the last query.
		/// </summary>
		[DllImport("user32.dll")]
		private static extern short GetAsyncKeyState(Keys vKey);

		private void buttonStart_Click(object sender, EventArgs e)
		{
			// What's the AR?
			switch(comboBoxAR.SelectedIndex) {
				case 0:
					// 640/480 gives 4:3, about 1.333.
					Helper.AspectRatio=(float)640/(float)480;break;
				case 1:
					Helper.AspectRatio=(float)16/(float)10;break;
				case 2:
					Helper.AspectRatio=(float)16/(float)9;break;
			}
			Helper.verboseLine("Starting with " + modes[cbResolution.SelectedIndex].width + "x" + modes[cbResolution.SelectedIndex].height + "@" + freqs[cbFrequency.SelectedIndex] + "Hz (AR " + Helper.AspectRatio+")");

			// Stops the background animation so it no longer draws on the form.
			timer1.Enabled=false;

			// What's the AA?
			if (((string)cbAA.SelectedItem).CompareTo("2x AA")==0) Helper.AAType = MultiSampleType.TwoSamples;
			// With "None" selected none of these match, and Helper.AAType keeps its previous
			// value.
			if (((string)cbAA.SelectedItem).CompareTo("4x AA")==0) Helper.AAType = MultiSampleType.FourSamples;
			if (((string)cbAA.SelectedItem).CompareTo("8x AA")==0) Helper.AAType = MultiSampleType.EightSamples;
			if (((string)cbAA.SelectedItem).CompareTo("16x AA")==0) Helper.AAType = MultiSampleType.SixteenSamples;

			// What's the Synch?
			if (cbSync.SelectedIndex==0) Helper.Synced = true; else Helper.Synced = false;

			tb.Owner = this;
			tb.Fullscreen = true;
			// The DirectX engine is started before the project is opened into the TrackBar.
			tb.startUpDX(null);

			// LoadProject()
			List<Function> library = new List<Function>();
			// openProject fills this through ref; it stays empty when there is no music.
			string musicFile = "";
			Form1.openProject("*.sqp",tb,library,ref musicFile);
			if (musicFile!="") 
			{
				mySound = new Sound("");
				mySound.load(musicFile);
				mySound.start();
			}


			Cursor.Hide();

			playing = true;
			// Reset stops and zeroes the watch, so the first frame gets a delta of 0.
			demoIncreaseWatch.Reset();



			// run main loop until the end of the demo or until Esc is pressed
			do {
				// Seconds since the previous frame; 16 ms elapsed gives 0.016.
				float fTimeDelta = (float)demoIncreaseWatch.Elapsed.TotalMilliseconds/1000.0f;
		
				// run timer 
				tb.advanceTimer(fTimeDelta);
				demoIncreaseWatch.Reset();
				demoIncreaseWatch.Start();

				// do sound
				if (mySound!=null) 
				{
					// Sound follows the timeline position, which advanceTimer has just moved.
					mySound.syncToTime(tb.CurrentPosition);
					mySound.getSpectrum();
				}

				// do dx
				tb.DxEngine.syncToTime(tb.CurrentPosition);
				tb.DxEngine.render(fTimeDelta);

				// get it all out (ESC pressed)
if (GetAsyncKeyState(Keys.Escape)!=0) playing=false;

				// record fps
				Helper.verboseLine(tb.DxEngine.getFPS().ToString("F0")+"fps @ "+Helper.getTimeString(tb.CurrentPosition,2)+"sec");

				// exit when done
				if (mySound!=null) {
					// With music the demo ends once the position passes the track length; without
					// it, at LoopPosition.
					if ((tb.CurrentPosition)>(mySound.getLength())) playing=false;
				}
				else {
					if ((tb.CurrentPosition)>=(tb.LoopPosition)) playing=false;
				}

			} while (playing);

			// The loop runs on the UI thread without returning to the message loop; the
			// application exits once it ends.
			Application.Exit();
		}

		#region cbResolution ComboBox event handlers

		/// <summary>
		/// Refills frequencies, then selects the aspect ratio nearest to width/height. For
		/// 1280x1024 = 1.25, the distances are 0.083, 0.35 and 0.53, so 4:3 wins. On a tie no
		/// branch runs and the selection stays.
		/// </summary>
		private void cbResolution_SelectionChangeCommitted(object sender, EventArgs e)
		{
			int cr_width = modes[cbResolution.SelectedIndex].width;
			int cr_height = modes[cbResolution.SelectedIndex].height;
			float cr_ar = (float)cr_width / (float)cr_height;
			float ar_4_3 = (float)640 / (float)480;
			float ar_16_10 = (float)16 / (float)10;
			float ar_16_9 = (float)16 / (float)9;
			fillList(cr_width,cr_height);

			if (Math.Abs(cr_ar-ar_4_3) < Math.Abs(cr_ar-ar_16_10) && Math.Abs(cr_ar-ar_4_3) < Math.Abs(cr_ar-ar_16_9)) comboBoxAR.SelectedIndex = 0;
			if (Math.Abs(cr_ar-ar_16_10) < Math.Abs(cr_ar-ar_4_3) && Math.Abs(cr_ar-ar_16_10) < Math.Abs(cr_ar-ar_16_9)) comboBoxAR.SelectedIndex = 1;
			if (Math.Abs(cr_ar-ar_16_9) < Math.Abs(cr_ar-ar_4_3) && Math.Abs(cr_ar-ar_16_9) < Math.Abs(cr_ar-ar_16_10)) comboBoxAR.SelectedIndex = 2;
			
		}

		#endregion

		private static Stopwatch demoIncreaseWatch = new Stopwatch();

		#endregion

		#region Draw effects

		/// <summary>
		/// Draws into an offscreen bitmap and copies it to the window in one step. The guard skips
		/// a call made while a previous one is still drawing.
		/// </summary>
		void renderBackground()
		{
			if (stillRendering) return;
			stillRendering=true;

			// object that holds the destination
			Graphics g = Graphics.FromHwnd(this.Handle);
        
			// create a bitmap object to draw intoin memory (back buffer basically)
			Bitmap buffer = new Bitmap(Width,Height);
			Graphics bufferg = Graphics.FromImage(buffer);

			// Red matches TransparencyKey, so unpainted areas show what is behind the form.
			bufferg.FillRectangle(Brushes.Red, this.ClientRectangle);

			{
				float voffset;
				for (int i=0;i<8;i++) {
					// Each of the 8 bars has its own phase (i*0.3) and moves between 0 and
					// Height-16; a sine of 1 gives (1+1)*0.5*(Height-16), the bottom.
					voffset = (float)((1.0+Math.Sin(angle*2.0+i*0.3))*0.5)*(Height-16);
					// Bar colors darken with i; for i=7 the gradient ends at red 16, green 128,
					// blue 72.
					using (System.Drawing.Drawing2D.LinearGradientBrush bar = new System.Drawing.Drawing2D.LinearGradientBrush(new Rectangle(0,(int)voffset,100,16),Color.White,
						Color.FromArgb(128-i*16,128,128-i*8),90.0f,false))
						bufferg.FillRectangle(bar,0,voffset,Width,15);
				}
			}

			// put the buffer into the original DC to draw it on screen
			g.DrawImage(buffer,0,0);
			bufferg.Dispose();
			buffer.Dispose();
			g.Dispose();

			stillRendering=false;
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// The designer sets a 20 ms interval, so the phase grows by 0.05 about 50 times a second.
		/// </summary>
		private void timer1_Tick(object sender, EventArgs e)
		{
			angle+=0.05;
			renderBackground();
		}

		#endregion

		#region Generated Stuff

		/// <summary>
		/// Shared by all combo boxes: black text for the highlighted item in an open list, dim gray
		/// otherwise.
		/// </summary>
		private void cbResolution_DrawItem(object sender, DrawItemEventArgs e)
		{
			e.Graphics.FillRectangle(Brushes.White, e.Bounds);

			// Index is -1 when there is no item to draw, so only the background is filled.
			if (e.Index < 0)
				return;

			if ((e.State & DrawItemState.Selected) > 0 && ((ComboBox)sender).DroppedDown == true)
				e.Graphics.DrawString(((ComboBox)sender).Items[e.Index].ToString(), e.Font, Brushes.Black, e.Bounds);
			else
				e.Graphics.DrawString(((ComboBox)sender).Items[e.Index].ToString(), e.Font, Brushes.DimGray, e.Bounds);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StartupDialog));
			this.cbResolution = new System.Windows.Forms.ComboBox();
			this.cbFrequency = new System.Windows.Forms.ComboBox();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.comboBoxAR = new System.Windows.Forms.ComboBox();
			this.buttonCancel = new MyButton();
			this.buttonStart = new MyButton();
			this.cbAA = new System.Windows.Forms.ComboBox();
			this.cbSync = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// cbResolution
			// 
			this.cbResolution.BackColor = System.Drawing.Color.LightGray;
			this.cbResolution.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.cbResolution.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbResolution.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.cbResolution.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cbResolution.ForeColor = System.Drawing.Color.DimGray;
			this.cbResolution.FormattingEnabled = true;
			this.cbResolution.Location = new System.Drawing.Point(11, 12);
			this.cbResolution.Name = "cbResolution";
			this.cbResolution.Size = new System.Drawing.Size(94, 21);
			this.cbResolution.TabIndex = 1;
			this.cbResolution.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.cbResolution_DrawItem);
			this.cbResolution.SelectionChangeCommitted += new System.EventHandler(this.cbResolution_SelectionChangeCommitted);
			// 
			// cbFrequency
			// 
			this.cbFrequency.BackColor = System.Drawing.Color.LightGray;
			this.cbFrequency.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.cbFrequency.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbFrequency.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.cbFrequency.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cbFrequency.ForeColor = System.Drawing.Color.DimGray;
			this.cbFrequency.FormattingEnabled = true;
			this.cbFrequency.Location = new System.Drawing.Point(175, 12);
			this.cbFrequency.Name = "cbFrequency";
			this.cbFrequency.Size = new System.Drawing.Size(93, 21);
			this.cbFrequency.TabIndex = 2;
			this.cbFrequency.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.cbResolution_DrawItem);
			// 
			// timer1
			// 
			this.timer1.Enabled = true;
			this.timer1.Interval = 20;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// comboBoxAR
			// 
			this.comboBoxAR.BackColor = System.Drawing.Color.LightGray;
			this.comboBoxAR.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.comboBoxAR.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxAR.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.comboBoxAR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.comboBoxAR.ForeColor = System.Drawing.Color.DimGray;
			this.comboBoxAR.FormattingEnabled = true;
			this.comboBoxAR.Items.AddRange(new object[] {
            "4:3",
            "16:10",
            "16:9"});
			this.comboBoxAR.Location = new System.Drawing.Point(111, 12);
			this.comboBoxAR.Name = "comboBoxAR";
			this.comboBoxAR.Size = new System.Drawing.Size(58, 21);
			this.comboBoxAR.TabIndex = 8;
			this.comboBoxAR.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.cbResolution_DrawItem);
			// 
			// buttonCancel
			// 
			this.buttonCancel.BackColor = System.Drawing.Color.White;
			this.buttonCancel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.buttonCancel.ForeColor = System.Drawing.Color.DimGray;
			this.buttonCancel.Location = new System.Drawing.Point(175, 67);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(93, 24);
			this.buttonCancel.TabIndex = 4;
			this.buttonCancel.Text = "Steven Seagal";
			this.buttonCancel.UseVisualStyleBackColor = false;
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// buttonStart
			// 
			this.buttonStart.BackColor = System.Drawing.Color.White;
			this.buttonStart.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonStart.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.buttonStart.ForeColor = System.Drawing.Color.DimGray;
			this.buttonStart.Location = new System.Drawing.Point(11, 67);
			this.buttonStart.Name = "buttonStart";
			this.buttonStart.Size = new System.Drawing.Size(94, 24);
			this.buttonStart.TabIndex = 3;
			this.buttonStart.Text = "Chuck Norris";
			this.buttonStart.UseVisualStyleBackColor = false;
			this.buttonStart.Click += new System.EventHandler(this.buttonStart_Click);
			// 
			// cbAA
			// 
			this.cbAA.BackColor = System.Drawing.Color.LightGray;
			this.cbAA.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.cbAA.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbAA.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.cbAA.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cbAA.ForeColor = System.Drawing.Color.DimGray;
			this.cbAA.FormattingEnabled = true;
			this.cbAA.Location = new System.Drawing.Point(175, 40);
			this.cbAA.Name = "cbAA";
			this.cbAA.Size = new System.Drawing.Size(93, 21);
			this.cbAA.TabIndex = 9;
			this.cbAA.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.cbResolution_DrawItem);
			// 
			// cbSync
			// 
			this.cbSync.BackColor = System.Drawing.Color.LightGray;
			this.cbSync.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.cbSync.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbSync.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.cbSync.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cbSync.ForeColor = System.Drawing.Color.DimGray;
			this.cbSync.FormattingEnabled = true;
			this.cbSync.Items.AddRange(new object[] {
            "Sync",
            "No sync"});
			this.cbSync.Location = new System.Drawing.Point(11, 40);
			this.cbSync.Name = "cbSync";
			this.cbSync.Size = new System.Drawing.Size(94, 21);
			this.cbSync.TabIndex = 10;
			this.cbSync.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.cbResolution_DrawItem);
			// 
			// StartupDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Red;
			this.ClientSize = new System.Drawing.Size(280, 103);
			this.ControlBox = false;
			this.Controls.Add(this.cbSync);
			this.Controls.Add(this.cbAA);
			this.Controls.Add(this.comboBoxAR);
			this.Controls.Add(this.cbFrequency);
			this.Controls.Add(this.cbResolution);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonStart);
			this.DoubleBuffered = true;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "StartupDialog";
			this.ShowIcon = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "StartupDialog";
			this.TransparencyKey = System.Drawing.Color.Red;
			this.ResumeLayout(false);
		}
		#endregion
		#endregion

	}

	/// <summary>
	/// Paints a gray fill while pressed and black text while hovered; otherwise it paints light
	/// gray with dim gray text.
	/// </summary>
	public class MyButton : Button {
		private bool _clicked;
		private bool _mouseOver;
		protected override void OnMouseEnter(EventArgs e) { 
			_mouseOver=true;
			base.OnMouseEnter(e); }
		protected override void OnMouseLeave(EventArgs e) { 
			_mouseOver=false; 
			// Leaving the button also clears the pressed look, so releasing outside it does not
			// leave the button drawn as pressed.
			_clicked=false; 
			base.OnMouseLeave(e); }
		protected override void OnMouseDown(MouseEventArgs mevent) { 
			_clicked=true;
			base.OnMouseDown(mevent); }
		protected override void OnMouseUp(MouseEventArgs mevent) { 
			_clicked=false; 
			base.OnMouseUp(mevent); }
		protected override void OnPaint(PaintEventArgs e) {
			// ClipBounds is used as the whole paint area for both the fill and the centered text.
			if (_clicked)
				e.Graphics.FillRectangle(Brushes.Gray, e.Graphics.ClipBounds);
			else
				e.Graphics.FillRectangle(Brushes.LightGray, e.Graphics.ClipBounds);
			StringFormat sformat = new StringFormat();
			sformat.Alignment = StringAlignment.Center;
			sformat.LineAlignment = StringAlignment.Center;
			if (_mouseOver)
				e.Graphics.DrawString(Text, Font, Brushes.Black, e.Graphics.ClipBounds,sformat);
			else
				e.Graphics.DrawString(Text, Font, Brushes.DimGray, e.Graphics.ClipBounds,sformat);
			sformat.Dispose();
		}
	}
}
