/*
 * Test base that installs the program in one temporary folder per test run and feeds it scans like
 * a scanner. The static constructor creates the folder, points Mono's registry there, records it
 * as the install path and copies the XSLT files. Each test's constructor then deletes the last
 * database, log and output file and rebuilds the database from BarcodeEncoded.sql. Start joins the
 * form to one end of a socat pty pair, and Send writes to the other end. The waits keep the form's
 * message loop running, because a form timer reads the port.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BCEngine;
using Microsoft.Win32;
using Mono.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BCEngine.Tests
{
    /// <summary>
    /// Installs BCEngine in a temporary folder (registry, database from the schema, XSLT files)
    /// and starts it against a socat pty pair, the scanner.
    /// </summary>
    public class ScanTest : IDisposable
    {
        /// <summary>
        /// One folder for the whole test run, shared by every test class through this static field;
        /// parallel runs are turned off for that reason.
        /// </summary>
        protected static readonly string Install = Path.Combine(Path.GetTempPath(), "bcengine-" + Guid.NewGuid().ToString("N")) + "/";
        protected static readonly string Scanned = Install + "FuelTaCSScanned.txt";
        protected MainForm Form;
        private Process scanner;

        static ScanTest()
        {
            Directory.CreateDirectory(Install);
            // Set before the first Registry call so Mono keeps its registry inside the install
            // folder.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Install + "registry");
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\ELBEVEL\BARCODE").SetValue("InstallPath", Install);
            foreach (string xslt in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.xslt"))
                File.Copy(xslt, Install + Path.GetFileName(xslt));
        }

        public ScanTest()
        {
            File.Delete(Install + "BarcodeEncoded.mdb");
            File.Delete(Install + "NCBarcode.log");
            File.Delete(Scanned);
            // Fill runs the whole schema script, which returns no rows.
            Query(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BarcodeEncoded.sql")));
        }

        /// <summary>
        /// Starts the program as Program.Main does, reading the scanner's pty.
        /// </summary>
        protected void Start()
        {
            File.Delete(Install + "port");
            // The link names label the two pty ends: the program opens port, and Send writes to
            // scanner.
            scanner = Process.Start("socat", "pty,raw,echo=0,link=" + Install + "scanner pty,raw,echo=0,link=" + Install + "port");
            // socat makes the links after it starts, so the test waits for port before the form
            // opens it.
            WaitFor(() => File.Exists(Install + "port"));
            Form = new MainForm();
            // Set before Show, because OnLoad opens the port under this name.
            Form.CommMgr.PortName = Install + "port";
            Form.Show();
        }

        /// <summary>
        /// Writes a scan to the scanner and waits for the program to write FuelTaCSScanned.txt.
        /// </summary>
        protected string Scan(params string[] chunks)
        {
            File.Delete(Scanned);
            foreach (string chunk in chunks)
            {
                Send(chunk);
                // Pumping between chunks lets the form's read timer run while the message is still
                // incomplete.
                Pump(50);
            }
            Assert.True(WaitFor(() => File.Exists(Scanned)), "no FuelTaCSScanned.txt: " + Display);
            return File.ReadAllText(Scanned);
        }

        protected void Send(string text)
        {
            using (FileStream port = new FileStream(Install + "scanner", FileMode.Open, FileAccess.Write))
            {
                byte[] bytes = Encoding.ASCII.GetBytes(text);
                port.Write(bytes, 0, bytes.Length);
            }
        }

        protected string Display
        {
            get { return Form.rtbDisplay.Text; }
        }

        protected static bool WaitFor(Func<bool> done)
        {
            // Up to 300 rounds of at least 10 ms each, so at least three seconds before giving up;
            // the last call reports whether the condition finally held.
            for (int i = 0; i < 300 && !done(); i++) Pump(10);
            return done();
        }

        protected static void Pump(int ms)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            do
            {
                // DoEvents runs the form timers and queued BeginInvoke calls on this thread.
                Application.DoEvents();
                Thread.Sleep(5);
            } while (DateTime.Now < end);
        }

        protected static DataTable Query(string sql, params object[] values)
        {
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + Install + "BarcodeEncoded.mdb"))
            {
                SqliteCommand command = new SqliteCommand(sql, connection);
                // Values bind in order to @p0, @p1 and so on.
                for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
                DataTable table = new DataTable();
                new SqliteDataAdapter(command).Fill(table);
                return table;
            }
        }

        public void Dispose()
        {
            // Closing the form closes the serial port before socat is killed.
            if (Form != null) Form.Close();
            if (scanner != null) scanner.Kill();
        }
    }
}
