/*
 * Starts the WinForms application. If the first argument equals a fixed keyword, it opens the main
 * editor window directly; otherwise it opens the startup dialog. Both forms receive all arguments,
 * and the chosen form is kept in a static field so other code can reach it.
 */
using System;
using System.Windows.Forms;

namespace DemoEditor
{
    static class Program
    {
        /// <summary>
        /// Only one of these two fields is set in a run; the other stays null.
        /// </summary>
        private static Form1 myForm;
        private static StartupDialog myStartForm;

        public static Form1 MyForm
        {
            get { return myForm; }
        }

        public static StartupDialog MyStartForm
        {
            get { return myStartForm; }
        }

        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            if (args.Length > 0 && args[0].CompareTo("editmyass") == 0)
            {
                myForm = new Form1(args);
                Application.Run(myForm);
            }
            else
            {
                myStartForm = new StartupDialog(args);
                Application.Run(myStartForm);
            }
        }
    }
}
