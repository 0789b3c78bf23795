using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DemoEditor.Dialogs
{
    public partial class MyMessageBox : Form
    {
        /// <summary>
        /// Holds the box being shown so the static click handler can close it.
        /// </summary>
        private static MyMessageBox msgBox;
        /// <summary>
        /// Index of the clicked button. show resets it to -1, so closing the box without clicking a
        /// button returns -1.
        /// </summary>
        private static int butID = -1;
        public MyMessageBox()
        {
            InitializeComponent();
        }
        public static int show(Form owner,string msg,List<string> buttons)
        {
            butID = -1;
            msgBox = new MyMessageBox();
            msgBox.labelMessage.Text = msg;
            int curY = msgBox.labelMessage.Location.Y + msgBox.labelMessage.Height;
            int counter = 0;
            Button b;
            foreach (string buttonText in buttons)
            {
                b = new Button();
                b.AutoSize = true;
                b.Text = buttonText;
                b.Parent = msgBox;
                b.Click += new EventHandler(b_Click);
                b.Location = new Point(0, curY);
                // The button's position in the list is stored as its name, and the click handler
                // parses it back. With buttons "Yes" and "No", clicking the second returns 1.
                b.Name = "" + counter;
                curY += b.Height;
                counter++;
            }
            msgBox.ShowDialog(owner);
            msgBox.Dispose();
            return butID;
        }
        private static void b_Click(object sender, EventArgs e)
        {
            butID = int.Parse(((Button)sender).Name);
            // Closing the modal form lets ShowDialog return (disposing it instead leaves the owner
            // disabled under Mono).
            msgBox.Close();
        }
    }
}
