using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BCEngine
{
    /// <summary>
    /// COM object of the main form. Each scan's XML goes to connected clients through
    /// ICOMROTVictimEvents.CECSharpCallsMfc.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(ICOMROTVictimEvents))]
    public class COMROTVictim : ICOMROTVictim
    {
        public delegate void CECSharpCallsMfcDel(string s);
        public event CECSharpCallsMfcDel CECSharpCallsMfc;

        public void MFCStart()
        {
            MessageBox.Show("MFCApp connected");
        }

        public void MFCStop()
        {
            MessageBox.Show("MFCApp disconnected");
        }

        public void MFCCallsCSharp(string s)
        {
            MessageBox.Show(string.Format("MFCCallsCSharp param: {0}", s));
        }

        public void CSharpCallsMfc(string s)
        {
            // No client may be connected.
            if (CECSharpCallsMfc != null) CECSharpCallsMfc(s);
        }
    }
}
