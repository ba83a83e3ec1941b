/*
 * Starts a SQL server process, loaded with the schema and data scripts, and a tax-service process
 * through dotnet. It reads the port each one listens on from that process's first output line. It
 * then points the HTTP proxy at the tax port and DBRes.conn at the SQL port, and registers
 * handlers for module calls, log lines and reconnects. Finally it runs FSale as the main form and
 * kills both processes when the try block ends.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using PluginInterface;

namespace Shop
{
    /// <summary>
    /// The host's part: starts the SQL Server and tax-service stand-ins, points DBRes.conn and
    /// http_proxy at them, answers module calls and log lines, and opens the FSale module.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            // Goes five levels up from the output folder, as in
            // root/examples/Shop/bin/Debug/<target>/ to root.
            string root = Path.GetFullPath(Path.Combine(bin, "..", "..", "..", "..", ".."));
            // For bin/Debug/<target>/, trimming the last separator and taking the parent's name
            // gives Debug, so both processes come from the same build configuration.
            string configuration = Path.GetFileName(Path.GetDirectoryName(bin.TrimEnd(Path.DirectorySeparatorChar)));
            int sqlPort, taxPort;
            // With port 0 the server picks a free port, which is read back into sqlPort; the
            // schema script is passed ahead of data.sql from the output folder.
            Process sql = StartStandIn(Path.Combine(root, "stubs", "SqlServer", "bin", configuration, "net10.0", "SqlServerStandIn.dll"),
                $"--port 0 --script \"{Path.Combine(root, "db", "schema.sql")}\" --script \"{Path.Combine(bin, "data.sql")}\"", out sqlPort);
            Process tax = StartStandIn(Path.Combine(root, "stubs", "TaxService", "bin", configuration, "net10.0", "TaxServiceStandIn.dll"), "--port 0", out taxPort);
            try
            {
                // http_proxy is set before the default proxy is taken from the system, so that
                // proxy can pick up the tax port.
                Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + taxPort);
                WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
                // This single open connection is shared by every module through DBRes.conn and
                // through each form's Conn.
                FormPlugin.DBRes.conn = new SqlConnection("Data Source=127.0.0.1," + sqlPort + ";Initial Catalog=Shop;User ID=sa;Password=standin;Encrypt=False");
                FormPlugin.DBRes.conn.Open();
                FormPlugin.UserID = 1;
                FormPlugin.UserLoginName = "bold";

                FormPlugin.onSenderCallModule += (name, param) =>
                {
                    // Any module name other than FSale is answered as lacking permission.
                    if (name != "FSale") return new ModuleResult(ModuleResultType.NotHavePermission);
                    // Each call gets a new FSale on the shared connection, shown modally with the
                    // call's parameters and disposed when the dialog returns.
                    using (FSale module = new FSale { Conn = FormPlugin.DBRes.conn })
                    {
                        return module.ShowDialog(null, param);
                    }
                };
                // Only the type and the message are written out; the colour, font and the other
                // arguments are dropped.
                FormPlugin.onWriteLog += (msg, type, color, bold, toHome, toDb, onClick, typeExt, font) => Console.WriteLine(type + ": " + msg);
                FormPlugin.onReConnectToDB += (conn, origin) => Console.WriteLine("reconnected for " + origin);

                Application.Run(new FSale { Conn = FormPlugin.DBRes.conn });
            }
            finally
            {
                sql.Kill();
                tax.Kill();
            }
        }

        private static Process StartStandIn(string dll, string settings, out int port)
        {
            Process process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" {settings}") { UseShellExecute = false, RedirectStandardOutput = true });
            Match listening = Regex.Match(process.StandardOutput.ReadLine() ?? string.Empty, @"listening on 127\.0\.0\.1:(\d+)");
            if (!listening.Success) throw new InvalidOperationException(dll + " did not start.");
            port = int.Parse(listening.Groups[1].Value);
            return process;
        }
    }
}
