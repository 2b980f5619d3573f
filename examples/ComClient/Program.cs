using System;
using System.Windows.Forms;
using BCEngine;

// Does a COM client's part in-process: the FT application asks BCEngine for the last stored scans.
class Program
{
    [STAThread]
    static void Main()
    {
        // BCEngine's server calls show message boxes; this presses OK on each after a second.
        Timer pressOK = new Timer();
        pressOK.Interval = 1000;
        pressOK.Tick += delegate
        {
            foreach (Form box in Application.OpenForms) { ((Button)box.Controls[0]).PerformClick(); break; }
        };
        pressOK.Start();

        MessageParser server = new MessageParser();
        server.BCSvrEvent += delegate(string s) { Console.WriteLine("BCSvrEvent: " + s); };
        server.BCSvrCloseEvent += delegate(string s) { Console.WriteLine("BCSvrCloseEvent"); };
        server.MFCStart();
        server.MFCCallsCSharp("hello from the client");

        string status = null;
        foreach (string call in new string[] { "CABCARD", "DL", "PLATE" })
        {
            string xml = server.GetBarCodeInfo("FT", call, ref status);
            Console.WriteLine("GetBarCodeInfo(FT, " + call + "): status \"" + status + "\"\n" + xml);
        }

        server.TriggerEvent("<BCTest/>");
        server.BCClose(0);
        server.MFCStop();
        server.Dispose();
    }
}
