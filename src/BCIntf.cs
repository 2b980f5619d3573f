/*
 * Declares the engine's interfaces: dual interfaces for starting, stopping and passing strings in,
 * dispatch-only interfaces of string callbacks, and a bar-code lookup.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace BCEngine
{
    /// <summary>
    /// Unlike the other interfaces, this one has no fixed GUID or DispIds.
    /// </summary>
    public interface ICommMgr
    {
        string CommMgrFunc();
    }

    [Guid("996DE206-4F1D-4a99-B555-3481AB3B2AA7")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface IBCServer
    {
        [DispId(1)]
        void MFCStart();
        [DispId(2)]
        void MFCStop();
        [DispId(3)]
        void MFCCallsCSharp(string s);
    }


    [Guid("EF5A745D-64B9-4fad-841D-2F04F4BA08A5")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]//IDispatch 使用 DispID 来存取传送的数据
    [ComVisible(true)]
    public interface IBCServerEvent
    {
        /// <summary>
        /// Changing these numbers breaks any client that binds to the callbacks by DispId.
        /// </summary>
        [DispId(1)]
        void BCSvrEvent(String strXml);

        [DispId(2)]
        void BCSvrCloseEvent(String s);
    }

    /// <summary>
    /// This interface has the same members and DispIds as IBCServer but its own GUID, so COM treats
    /// the two as distinct interfaces.
    /// </summary>
    [Guid("BA815828-41E9-4358-9006-43E43C4DCEE7")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface ICOMROTVictim
    {
        [DispId(1)]
        void MFCStart();
        [DispId(2)]
        void MFCStop();
        [DispId(3)]
        void MFCCallsCSharp(string s);
    }


    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("1799F54A-CDA3-49ae-93CB-578DE84EEFA8")]
    [ComVisible(true)]
    public interface ICOMROTVictimEvents
    {
        [DispId(1)]
        void CEClose(String s);
        [DispId(2)]
        void CECSharpCallsMfc(string s);
    }

    [ComVisible(true)]
    public interface IBarCodeGet
    {
        [DispId(103)]
        String GetBarCodeInfo(String strAppName, String strBCType, ref String strStts);
    }
}
