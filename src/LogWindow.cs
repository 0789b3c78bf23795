/*
 * Floating log window that other code feeds through verbose from any thread; calls made off the
 * window's thread are posted to it with BeginInvoke. Text goes straight into the read-only text
 * box, which then scrolls to its end. While the Freeze button is down, text waits in a string
 * buffer that is appended on unfreezing. The title shows Helper.LogCounter, and toggleActive
 * switches the window's extended style bits and opacity between two states. A Helper flag lets
 * other code cancel one close.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DemoEditor
{
    public class LogWindow : Form
    {
        #region Designer generated code

        private IContainer components = null;
        private TextBox textBox1;
        private Button buttonLogFreeze;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.buttonLogFreeze = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // textBox1
            // 
            this.textBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox1.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.textBox1.Font = new System.Drawing.Font("Bitstream Vera Sans Mono", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBox1.Location = new System.Drawing.Point(0, 0);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBox1.Size = new System.Drawing.Size(349, 398);
            this.textBox1.TabIndex = 0;
            this.textBox1.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
            // 
            // buttonLogFreeze
            // 
            this.buttonLogFreeze.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonLogFreeze.Location = new System.Drawing.Point(0, 402);
            this.buttonLogFreeze.Margin = new System.Windows.Forms.Padding(0);
            this.buttonLogFreeze.Name = "buttonLogFreeze";
            this.buttonLogFreeze.Size = new System.Drawing.Size(75, 20);
            this.buttonLogFreeze.TabIndex = 1;
            this.buttonLogFreeze.Text = "Freeze";
            this.buttonLogFreeze.UseVisualStyleBackColor = true;
            this.buttonLogFreeze.Click += new System.EventHandler(this.buttonLogFreeze_Click);
            // 
            // LogWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(349, 423);
            this.Controls.Add(this.buttonLogFreeze);
            this.Controls.Add(this.textBox1);
            this.Location = new System.Drawing.Point(1030, 42);
            this.Name = "LogWindow";
            this.Opacity = 0.65;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "LogWindow";
            this.TopMost = true;
            this.ResizeBegin += new System.EventHandler(this.LogWindow_ResizeEnd);
            this.Resize += new System.EventHandler(this.LogWindow_ResizeEnd);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.LogWindow_FormClosing);
            this.ResizeEnd += new System.EventHandler(this.LogWindow_ResizeEnd);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        public TextBox TextBox1
        {
            get { return textBox1; }
        }

        private bool active = true;
        private bool frozen = false;
        private string backgroundTextBuffer = "";

        public LogWindow()
        {
            InitializeComponent();
            // Sets the layered alpha to 160 out of 255 through Win32. Reading Handle here makes
            // the window handle exist before the call.
            SetLayeredWindowAttributes(this.Handle, 0, 160, 2);
        }

        private void LogWindow_ResizeEnd(object sender, EventArgs e)
        {
            // Hooked to ResizeBegin, Resize and ResizeEnd so the text box follows the form. A
            // 349-wide form gives a 339-wide box, and 50 pixels of height are kept for the Freeze
            // button below it.
            textBox1.Height = Height - 50;
            textBox1.Width = Width - 10;
        }


        #region DLL definitions

        //Define signatures for necessary functions
        [DllImport("user32.dll")]
        static extern uint GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern uint SetWindowLong(IntPtr hWnd, int nIndex, uint dwNewLong);

        [return: MarshalAs(UnmanagedType.Bool)]
        [DllImport("User32.DLL", SetLastError = true)]
        static extern bool SetLayeredWindowAttributes(
                IntPtr hWnd, // Window handle
                UInt32 crKey, // Specifies the color key
                byte alpha, // Value for the blend function
                UInt32 dwFlags); // Action   
        #endregion

        private void setTitle()
        {
            this.Text = "Log (" + Helper.LogCounter + " entries)";
            if (active)
            {
                this.Text += " MOVEABLE";
            }
        }

        public void verbose(string msg)
        {
            // lines from other threads (MIDI, finalizers) go to the window's own thread, which
            // takes none once the editor closes (the MIDI finalizer logs at exit)
            if (IsDisposed || Helper.IsClosing)
                return;
            if (InvokeRequired)
            {
                try
                {
                    // Re-enters this method on the window's thread and returns without waiting, so
                    // the line appears later.
                    BeginInvoke(new Action<string>(verbose), msg);
                }
                catch (InvalidOperationException)
                {
                    // the window closed in between
                }
                return;
            }
            // while frozen the lines wait in the buffer that unfreezing appends
            if (frozen)
                backgroundTextBuffer += msg;
            else
                textBox1.AppendText(msg);
            setTitle();
        }

        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            if (textBox1.Text.Length == 0)
                return;
            // Selecting the last character and scrolling to the caret keeps the newest text in
            // view. The empty check avoids a selection start of -1 after clear.
            textBox1.SelectionStart = textBox1.Text.Length - 1;
            textBox1.SelectionLength = 1;
            textBox1.ScrollToCaret();
        }

        public bool toggleActive()
        {
            uint exStyle = GetWindowLong(Handle, -20);
            // Clears bits 0x80000 and 0x20 of the style read at index -20. It then sets 0x80000
            // alone when becoming active and both bits when not, so each call leaves one of
            // exactly two states.
            exStyle = exStyle & (uint.MaxValue ^ (0x80000 | 0x20));
            active = !active;
            setTitle();
            if (!active)
            {
                this.Opacity = 1.0;
                exStyle = exStyle | 0x20 | 0x80000;
            }
            else
            {
                this.Opacity = 0.65;
                exStyle = exStyle | 0x80000;
            }
            SetWindowLong(Handle, -20, exStyle);
            return active;
        }

        public void clear()
        {
            textBox1.Clear();
        }

        private void buttonLogFreeze_Click(object sender, EventArgs e)
        {
            if (frozen)
            {
                buttonLogFreeze.Text = "Freeze";
            }
            else
            {
                buttonLogFreeze.Text = "Unfreeze";
            }
            // On unfreezing, the text held back since the freeze is appended in one go, and the
            // buffer is emptied so it is not shown twice.
            frozen = !frozen;
            if (!frozen)
            {
                textBox1.AppendText(backgroundTextBuffer);
                backgroundTextBuffer = "";
            }
        }

        private void LogWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (Helper.BlockClosingEvent)
            {
                e.Cancel = true;
            }
            // The flag is reset on every close attempt, so setting it cancels only the next close.
            Helper.BlockClosingEvent = false;
        }

    }
}
