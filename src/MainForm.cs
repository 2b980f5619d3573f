using System;
using System.Windows.Forms;

namespace BCEngine
{
    /// <summary>
    /// The main window: the scan display. It opens the scanner's port when shown and closes it
    /// when closed.
    /// </summary>
    public class MainForm : Form
    {
        public COMROTVictim gRotTest = new COMROTVictim();
        public RichTextBox rtbDisplay = new RichTextBox();
        public CommunicationManager CommMgr;
        public MessageParser Parser;

        public MainForm()
        {
            Text = "BCEngine";
            Width = 600;
            Height = 400;
            rtbDisplay.Dock = DockStyle.Fill;
            rtbDisplay.ReadOnly = true;
            Controls.Add(rtbDisplay);
            CommMgr = new CommunicationManager(this);
            Parser = new MessageParser(CommMgr);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            CommMgr.OpenPort();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            CommMgr.ClosePort();
            base.OnFormClosed(e);
        }
    }
}
