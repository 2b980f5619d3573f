/*
 * Links the scanner's serial port to the parser and the display. OpenPort opens the port named by
 * the PortName app setting and starts a 20 ms timer. Each tick passes whatever text has arrived to
 * the form's Parser.BuildMessage. ClosePort stops the timer before closing the port. DisplayData
 * writes coloured lines to the form's rich text box and moves the work to the UI thread when
 * called from another thread.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;

namespace BCEngine
{
    /// <summary>
    /// Reads the scanner's serial port and shows messages in the main form's display.
    /// </summary>
    public class CommunicationManager
    {
        public enum MessageType { Incoming, Normal, Error }

        /// <summary>
        /// Indexed by the MessageType value: Incoming is blue, Normal black and Error red. A new
        /// enum member needs a colour here in the same position.
        /// </summary>
        private Color[] MessageColor = { Color.Blue, Color.Black, Color.Red };
        private SerialPort comPort = new SerialPort();
        // Mono never raises SerialPort.DataReceived, so what has arrived is read on this timer.
        private Timer tmrRead = new Timer();

        public MainForm FormRef;
        /// <summary>
        /// Read once when the object is made; tests overwrite it before the form is shown.
        /// </summary>
        public string PortName = ConfigurationManager.AppSettings["PortName"];

        public CommunicationManager(MainForm form)
        {
            FormRef = form;
            // With reads every 20 ms, a scan can reach BuildMessage in several pieces.
            tmrRead.Interval = 20;
            tmrRead.Tick += new EventHandler(tmrRead_Tick);
        }

        public void OpenPort()
        {
            try
            {
                // Any failure, such as a missing port, is shown in red. The timer stays stopped
                // because Start comes after Open.
                comPort.PortName = PortName;
                comPort.Open();
                tmrRead.Start();
                DisplayData(MessageType.Normal, "Port " + PortName + " opened at " + DateTime.Now);
            }
            catch (Exception e)
            {
                DisplayData(MessageType.Error, "Port " + PortName + ": " + e.Message);
            }
        }

        public void ClosePort()
        {
            // The timer stops first so no tick reads from a port that is being closed.
            tmrRead.Stop();
            if (comPort.IsOpen) comPort.Close();
        }

        private void tmrRead_Tick(object sender, EventArgs e)
        {
            // ReadExisting hands over all the text that has arrived; splitting it into messages is
            // left to the parser.
            if (comPort.IsOpen && comPort.BytesToRead > 0) FormRef.Parser.BuildMessage(comPort.ReadExisting());
        }

        /// <summary>
        /// Appends the text in its type's colour. Callable from any thread.
        /// </summary>
        public void DisplayData(MessageType type, string msg)
        {
            RichTextBox display = FormRef.rtbDisplay;
            // The caret moves to the end and takes the type's colour before appending, so each
            // line keeps its own colour.
            MethodInvoker append = delegate
            {
                display.SelectionStart = display.TextLength;
                display.SelectionColor = MessageColor[(int)type];
                display.AppendText(msg + "\n");
                display.ScrollToCaret();
            };
            // BeginInvoke posts without waiting, so a caller on another thread returns before the
            // text appears.
            if (display.InvokeRequired) display.BeginInvoke(append);
            else append();
        }
    }
}
