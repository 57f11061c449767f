/*
 * Entry point that asks the user to confirm a cleanup that ends in a reboot, reads an optional
 * logging switch, and then runs the cleaner window. Declining the prompt, or passing any argument
 * other than the logging switch, ends the program before any window appears.
 */
using System;
using System.Windows.Forms;

namespace EltaLio
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var result = MessageBox.Show("Removing Telnenix registry settings will require a machine reboot. Do you wish to continue?",
                           "Reboot required",
                           MessageBoxButtons.YesNo,
                           MessageBoxIcon.Warning);
            // Returns before any argument is read, so even the usage text appears only after a
            // Yes.
            if (result == DialogResult.No) return;
            bool logging = false;
            if (args.Length > 0)
            {
                // Only the first argument is checked, case-insensitively, and later ones are
                // ignored; anything else, "/?" included, falls through to the usage text.
                string arg = args[0].ToLower();
                if (arg == "/log")
                {
                    logging = true;
                }
                else
                {
                    ShowUsage();
                    return;
                }
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new RegistryCleanerForm(logging));
        }


        public static void ShowUsage()
        {
            string usageMessage = "Remove registry entries related to the Telnenix real time data server for Excel." +
                                  Environment.NewLine + "Usage: EltaLio [/log | /?]" + Environment.NewLine +
                                  "  /log - Log information to the EltaLio.log file" + Environment.NewLine +
                                  "  /? - Show this help message";
            MessageBox.Show(usageMessage, "EltaLio", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
