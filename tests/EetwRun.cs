using System;
using System.Diagnostics;
using System.IO;

namespace eetw.Tests
{
    /// <summary>
    /// Runs a copy of eetw.exe as the cash-register program does: in a folder of its own, with the
    /// certificate password stored in eetw.config and one sale in a data file beside it.
    /// </summary>
    internal class EetwRun
    {
        // A sale of the test certificate's taxpayer; tests add url, rezim and overeni
        public const string Sale = "uuid_zpravy=\"b3a09b52-7c87-4014-a496-4c7a53cf9125\" dat_odesl=\"2026-12-13T10:00:00+01:00\" prvni_zaslani=\"true\" dic_popl=\"CZ00000019\" id_provoz=\"273\" id_pokl=\"/5546/RO24\" porad_cis=\"0/6460/ZQ42\" dat_trzby=\"2026-12-13T09:59:00+01:00\" celk_trzba=\"34113.00\"";
        public const string Password = "eet";

        public readonly string DataFile;
        private readonly string exe;

        public EetwRun(string password, string attributes)
        {
            string folder = Path.Combine(Path.GetTempPath(), "eetw-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            exe = Path.Combine(folder, "eetw.exe");
            File.Copy(typeof(Crypt).Assembly.Location, exe);
            File.WriteAllText(Path.Combine(folder, "eetw.config"), Crypt.Encrypt(password, "PLACEHOLDER_SECRET"));
            string certificate = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CZ00000019.p12");
            DataFile = Path.Combine(folder, "sale.xml");
            File.WriteAllText(DataFile, "<Data p12_file=\"" + certificate + "\" " + attributes + "/>");
        }

        // This function starts eetw.exe and returns its exit code as Linux gives it (modulo 256)
        public int Start()
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" \"" + DataFile + "\" PLACEHOLDER_SECRET");
            info.UseShellExecute = false;
            using (Process process = Process.Start(info))
            {
                if (!process.WaitForExit(60000))
                {
                    process.Kill();
                    throw new TimeoutException("eetw.exe čeká, nejspíš na dialog");
                }
                return process.ExitCode % 256;
            }
        }
    }
}
