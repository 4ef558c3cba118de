/*
 * Entry point: checks the command line, stores the input path in srcFile for EetSender, then runs
 * the send pipeline, which ends the process itself.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace eetw
{
    static class Program
    {
        /// <summary>
        /// Path of the input XML. EetSender reads it and writes the .pkp and .res files beside it
        /// by appending those extensions.
        /// </summary>
        public static string srcFile;
        public static Funkce Helpers = new Funkce();

        /// <summary>
        /// Hlavní vstup programa.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Exit codes 1000 to 1002 cover the argument checks: no arguments, a missing input
            // file, and a second argument that is absent or differs from the expected value.
            if (args.Length == 0)
            {
                Helpers.Log("Argumenty programu nejsou zadány");
                MessageBox.Show("Argumenty nejsou zadány. Pro více informací kontaktujte výrobce programu.\n\nwww.vendor.example, Vendor s.r.o.", "EET");
                Environment.Exit(1000);
                return;
            }

            srcFile = args[0];
            if (!File.Exists(srcFile))
            {
                Helpers.Log("Soubor s daty '" + srcFile + "' neexistuje");
                MessageBox.Show("Soubor s daty '" + srcFile + "' neexistuje", "EET");
                Environment.Exit(1001);
            }

            if (args.Length < 2 || args[1] != "PLACEHOLDER_SECRET")
            {
                Helpers.Log("Argumenty programu nejsou zadány");
                MessageBox.Show("Argumenty nejsou zadány. Pro více informací kontaktujte výrobce programu.\n\nwww.vendor.example, Vendor s.r.o.", "EET");
                Environment.Exit(1002);
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            EetSender e = new EetSender();
            e.SendEet();

        }
    }
}
