/*
 * Parses barcode scanner input into database rows, hands each finished scan to a listening
 * application, and serves the last stored scan to COM clients. BuildMessage is the entry point for
 * every chunk the scanner sends. While no message is pending, it first tries the one-line formats
 * in Process1D, then the multi-segment headers in ProcessHeader. From then on, ProcessSegments
 * collects chunks into strMessage until the expected number of CR-terminated segments has arrived,
 * and ProcessSingleMessage then splits the fields into a row. A completed scan is saved through a
 * table adapter, turned into stylesheet output by XmlTransform, written to a text file under the
 * install path and announced by signalling a named Win32 event. The cursor, segment counts, IIN
 * and message state are fields shared across these calls, and StopParsing resets them once a
 * message finishes, fails or times out.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using System.Windows.Forms;


namespace BCEngine
{
    /// <summary>
    /// Exposed to COM with no generated class interface, so clients reach it only through its
    /// implemented interfaces, and COM maps the events below onto IBCServerEvent by name.
    /// </summary>
    [ComVisible(true)]
    [Guid("3BD981E9-77F3-487e-ABE3-1240DBFC8AEE")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(IBCServerEvent))]
    public class MessageParser : IBarCodeGet, IBCServer, IDisposable
    {
        // define the server event delegate
        public delegate void BCSvrEventDel(string strXML);
        public event BCSvrEventDel BCSvrEvent; // add an event handler for the delegate

        /// <summary>
        /// Raised only from BCClose, always with an empty string.
        /// </summary>
        public event BCSvrEventDel BCSvrCloseEvent; // add an event handler for the delegate

        // call this from anywhere to sever XML to the client
       
        public void TriggerEvent(string strXml)
        {
            // The null check skips raising when no handler is attached; ProcessSingleMessage
            // raises BCSvrEvent directly and catches the exception that follows when nobody is
            // subscribed.
            if (BCSvrEvent != null) BCSvrEvent(strXml);
        }

        public void MFCStart()
        {
            MessageBox.Show("MFCApp connected");
            // Dispose reads this flag and calls BCClose only while a client is marked connected.
            m_bMFCConnected = true;
        }

        public void MFCStop()
        {
            MessageBox.Show("MFCApp disconnected");
            m_bMFCConnected = false;
        }

        public void MFCCallsCSharp(string s)
        {
            // Only shows the received string; no parser state changes.
            MessageBox.Show(string.Format("MFCCallsCSharp param: {0}", s));
        }

      

        const string strRegHeaderMarker = "@\n\u001C\rAAMVA"; // up&0x1c CR AAMVA
        const string strRegWeirdMarker = "@\n\u001E\rAAMVA"; // onH CR AAMVA
        const string strReg3rdMarker = "";
        const string strDlHeaderMarker = "@\n\u001E\rANSI "; // onH CR "ANSI "

        /// <summary>
        /// One-shot timeout started by BuildMessage for each new message; if it elapses while a
        /// message is still InProgress, OnMsgTermHandler discards the partial message.
        /// </summary>
        private System.Timers.Timer tmrMsgTerminate;

        /// <summary>
        /// Empty means no message is pending, so the next chunk is checked for a one-line scan or a
        /// header; InProgress means a header was accepted and later chunks are only scanned for
        /// segment terminators.
        /// </summary>
        public enum MessageStateEnum
        {
            Empty,
            InProgress
        }

        /// <summary>
        /// Set by ProcessHeader from the marker it found; ProcessSingleMessage and the error path
        /// in BuildMessage use it to choose the cab-card or driver's-license table.
        /// </summary>
        public enum MessageTypeEnum
        {
            None,
            Reg,
            Dl
        }

        /// <summary>
        /// Taken from the first MC or RG key in the registration segment directory and stored in
        /// the row as REG_TYP_CD U, C or R.
        /// </summary>
        public enum RegTypeEnum
        {
            Unknown,
            Cabcard,
            Reg
        }

        private MessageStateEnum _state;
        private MessageTypeEnum _type;
        private RegTypeEnum _RegType;
        /// <summary>
        /// Cursor into the current chunk or the assembled message; BuildMessage sets it to 0 for
        /// every chunk and each parsing method moves it forward.
        /// </summary>
        private int iCur;
        /// <summary>
        /// Count of CR terminators seen for the pending message, starting at 1 for the CR inside
        /// the header marker.
        /// </summary>
        private int iNumSegTerm;
        /// <summary>
        /// Segment count read from the two header digits; the message is complete when iNumSegTerm
        /// reaches this value plus one.
        /// </summary>
        private int iNumSegTot;
        private BarcodeEncodedDataSetTableAdapters.FT_CAB_CARDTableAdapter taCabCard;
        private BarcodeEncodedDataSetTableAdapters.FT_DLTableAdapter taDL;
        /// <summary>
        /// Holds the registration row being built; it is cleared after each save, so the next
        /// Update sees only the next scan's row.
        /// </summary>
        private BarcodeEncodedDataSet bcDSNewScan;
        private BarcodeEncodedDataSet bcDSDL;
        private CommunicationManager CommMgr;
        /// <summary>
        /// Maps an application name to the calls it may make through GetBarCodeInfo; only the
        /// parameterless constructor fills it.
        /// </summary>
        private Dictionary<string, List<string>> lstApps;

        /// <summary>
        /// Chunks of a message that spans several BuildMessage calls are appended here until the
        /// final terminator arrives.
        /// </summary>
        private string strMessage = String.Empty;
        /// <summary>
        /// Six-character issuer number copied from the header, later stored in the row and looked
        /// up in DictIIN.
        /// </summary>
        private string strIIN = String.Empty;

        public MessageStateEnum CurrentMsgState
        {
            get { return _state; }
            set { _state = value; }
        }

        public MessageTypeEnum CurrentMsgType
        {
            get { return _type; }
            set { _type = value; }
        }

        public RegTypeEnum CurrentRegType
        {
            get { return _RegType; }
            set { _RegType = value; }
        }

        /// <summary>
        /// Reads InstallPath from HKEY_LOCAL_MACHINE. Callers concatenate file names directly onto
        /// the result, so the stored value must end with a path separator. A missing key or value
        /// makes this throw a NullReferenceException.
        /// </summary>
        public static string GetInstallPath()
        {
            Microsoft.Win32.RegistryKey rkLocalMachine = Microsoft.Win32.Registry.LocalMachine;
            using (Microsoft.Win32.RegistryKey rkBarcode = rkLocalMachine.OpenSubKey(@"SOFTWARE\ELBEVEL\BARCODE"))
                return rkBarcode.GetValue("InstallPath").ToString();
        }

       

        /// <summary>
        /// Returns the stylesheet output for the most recent stored scan of the requested type and
        /// reports problems through strStatus. The app name must be a key in lstApps and strBCType
        /// one of its listed calls; otherwise strStatus gets an error and an empty string comes
        /// back. Data is returned only when the row's SCAN_STTS_CD is Y, and an empty table counts
        /// as N.
        /// </summary>
        [ComVisible(true)]
        public string GetBarCodeInfo(string strAppName, string strBCType, ref string strStatus)
        {
            string strOut = string.Empty;
            string strInstallPath = string.Empty;
            StringBuilder sbStatus = new StringBuilder();
            StringBuilder conn1 = new StringBuilder();
            if (!(lstApps.ContainsKey(strAppName)))
            {
                strStatus = "Error:  Application not defined!";
                return strOut;
            }

            List<string> lst = lstApps[strAppName];
            if (!(lst.Contains(strBCType)))
            {
                strStatus = "Error:  Application " + strAppName + " does not support call " + strBCType;
                return strOut;
            }

            BarcodeEncodedDataSet scannedDS = new BarcodeEncodedDataSet();
            // Any other name that passes the checks above falls through with strOut empty and
            // strStatus unchanged.
            if (strAppName == "FT")
            {
                strInstallPath = GetInstallPath();
                if (strBCType == "CABCARD")
                {
                    BarcodeEncodedDataSetTableAdapters.FT_CAB_CARDTableAdapter taFTCabCard = new BarcodeEncodedDataSetTableAdapters.FT_CAB_CARDTableAdapter();
                    conn1.Append(taFTCabCard.Connection.ConnectionString);
                    // The adapter's stored connection string names the database file alone;
                    // prefixing the install path points it at the installed copy, and a password
                    // clause is appended for this read.
                    conn1.Replace("BarcodeEncoded.mdb", strInstallPath + "BarcodeEncoded.mdb");
                    taFTCabCard.Connection.ConnectionString = conn1.ToString() + ";Jet OLEDB:Database Password=DB_PASSWORD";
                    // Only the first returned row's status is used below.
                    taFTCabCard.FillByLastRecord(scannedDS.FT_CAB_CARD);
                    int iRowsAffec = scannedDS.FT_CAB_CARD.Rows.Count;
                    if (iRowsAffec == 0)
                    {
                        sbStatus.Append("N");
                    }
                    else
                    {
                        sbStatus.Append(scannedDS.FT_CAB_CARD.Rows[0]["SCAN_STTS_CD"].ToString());
                    }
                }
                else if (strBCType == "DL")
                {
                    BarcodeEncodedDataSetTableAdapters.FT_DLTableAdapter taFTDL = new BarcodeEncodedDataSetTableAdapters.FT_DLTableAdapter();
                    conn1.Append(taFTDL.Connection.ConnectionString);
                    conn1.Replace("BarcodeEncoded.mdb", strInstallPath + "BarcodeEncoded.mdb");
                    taFTDL.Connection.ConnectionString = conn1.ToString() + ";Jet OLEDB:Database Password=DB_PASSWORD";
                    taFTDL.FillByLastRecord(scannedDS.FT_DL);
                    int iRowsAffec = scannedDS.FT_DL.Rows.Count;
                    if (iRowsAffec == 0) sbStatus.Append("N");
                    else
                    {
                        sbStatus.Append(scannedDS.FT_DL.Rows[0]["SCAN_STTS_CD"].ToString());
                    }
                }

                // Only an exact Y counts as a good scan; an empty table gives N, and any other
                // code is also treated as a failure.
                if (sbStatus.ToString() == "Y")
                {
                    // The raw dataset XML is kept per call type in DictLastScanned before being
                    // transformed.
                    DictLastScanned[strBCType] = scannedDS.GetXml();
                    strOut = XmlTransform(DictLastScanned[strBCType], strBCType);
                    strStatus = "";
                }
                else
                {
                    strStatus = "Error:  Cannot read Fueltacs CABCARD";
                }
            }

            return strOut;
        }

        /// <summary>
        /// Loads the dataset XML, rewrites every VAL element's two-digit year to four digits, then
        /// applies the stylesheet named in DictFTXslt for this type from the install folder. An
        /// unknown strBCType throws KeyNotFoundException from the dictionary.
        /// </summary>
        private string XmlTransform(string strXmlRaw, string strBCType)
        {
            string strXslFilePath = GetInstallPath() + DictFTXslt[strBCType];

            System.Xml.XmlDocument dom = new System.Xml.XmlDocument();
            // With no resolver, loading the document does not fetch external DTDs or entities.
            dom.XmlResolver = null;
            dom.LoadXml(strXmlRaw);
            System.Xml.XmlElement root = dom.DocumentElement;
            System.Xml.XmlNodeList arrValNodes = root.GetElementsByTagName("VAL");
            foreach (System.Xml.XmlNode oVal in arrValNodes)
            {
                int iVal = Convert.ToInt32(oVal.InnerText);
                // The pivot is next year: with the year mod 100 at 30, a VAL of 31 becomes 2031
                // and a VAL of 32 becomes 1932.
                int iCurYear = DateTime.Now.Year % 100;
                if (iVal <= iCurYear + 1) iVal += 2000;
                else iVal += 1900;
                oVal.InnerText = iVal.ToString();
            }

            System.Xml.Xsl.XslCompiledTransform transformer = new System.Xml.Xsl.XslCompiledTransform();
            // The stylesheet is loaded and compiled on every call.
            transformer.Load(strXslFilePath);
            System.IO.StringWriter textOut = new System.IO.StringWriter();
            // A transform failure is thrown as a MessageException, so the scan is reported as an
            // error and not written as a good one.
            try
            {
                transformer.Transform(dom, null, textOut);
            }
            catch (SystemException e)
            {
                throw new MessageException("Transform:  " + e.Message, strXmlRaw, e);
            }

            return textOut.GetStringBuilder().ToString();
        }

        /// <summary>
        /// Entry point for each chunk from the scanner. A new message is started only while the
        /// state is Empty; chunks arriving while InProgress go straight to ProcessSegments. Any
        /// MessageException from these steps becomes an error record, an error marker in the scan
        /// file and a signal to the listener, followed by StopParsing.
        /// </summary>
        public void BuildMessage(string strXmitString)
        {
            // Each chunk is scanned from its own start, so a continuation chunk is searched for
            // terminators from index 0.
            iCur = 0;
            
            try //only here for memory clean-up
            {
                if (CurrentMsgState == MessageStateEnum.Empty)
                {

                    // lTicksStart is reset to 0 only after ProcessSingleMessage completes. After a
                    // one-line scan or an error, a new message that starts within 2,000,000 ticks
                    // (0.2 s at 100 ns per tick) of the previous start is therefore dropped
                    // unprocessed.
                    if (lTicksStart == 0)
                        lTicksStart = System.DateTime.Now.Ticks;
                    else
                    {
                        long lTicksInterval = System.DateTime.Now.Ticks - lTicksStart;
                        if (lTicksInterval < 2000000) return;
                        else lTicksStart = System.DateTime.Now.Ticks;
                    }


                    CommMgr.DisplayData(CommunicationManager.MessageType.Normal, "***Processing, start timer ****");
                    // The interval is in milliseconds; with AutoReset off, the timer fires once,
                    // 300 ms after this first chunk, and later chunks do not restart it.
                    tmrMsgTerminate.Interval = 300;
                    tmrMsgTerminate.Enabled = true;


                    // Process1D returns true once it has fully handled a one-line scan, or throws
                    // for a malformed citation; false leaves the text for header parsing.
                    if (Process1D(strXmitString) == true) return;
                    // ProcessHeader either returns true or throws, so ProcessSegments runs for
                    // every recognized header, starting at the cursor just past it.
                    if (ProcessHeader(strXmitString) == true)
                    {
                        ProcessSegments(strXmitString);
                    }
                }
                else if (CurrentMsgState == MessageStateEnum.InProgress)
                {
                    ProcessSegments(strXmitString);
                }
            }
            catch (MessageException exp)
            {
                // display everything form the message parser
                CommMgr.DisplayData(CommunicationManager.MessageType.Error, exp.Message);

                // write to error file
                LogMsg.OutputMessage("BarcodeEngine:\nMessageParser\nError: " + exp.Message + "\nMessageData:\n" + exp.BCMsg);

                // clean up
                switch (CurrentMsgType)
                {
                    // For a registration failure, a row is saved with only the timestamp, status N
                    // and the type code known so far, so the stored record carries status N;
                    // driver's-license failures save nothing.
                    case MessageTypeEnum.Reg:
                        BarcodeEncodedDataSet.FT_CAB_CARDRow rowRegErr = bcDSNewScan.FT_CAB_CARD.NewFT_CAB_CARDRow();
                        rowRegErr["CRTN_TS"] = DateTime.Now;
                        rowRegErr["SCAN_STTS_CD"] = "N";

                        switch (CurrentRegType)
                        {
                            case RegTypeEnum.Unknown:
                                rowRegErr["REG_TYP_CD"] = "U";
                                break;
                            case RegTypeEnum.Cabcard:
                                rowRegErr["REG_TYP_CD"] = "C";
                                break;
                            case RegTypeEnum.Reg:
                                rowRegErr["REG_TYP_CD"] = "R";
                                break;
                        }

                        bcDSNewScan.FT_CAB_CARD.Rows.Add(rowRegErr);
                        taCabCard.Update(bcDSNewScan);
                        break;
                    case MessageTypeEnum.None:
                        break;
                    case MessageTypeEnum.Dl:
                        break;
                }
                // Both datasets are emptied so that rows from this message do not carry into the
                // next Update.
                bcDSNewScan.Clear();
                bcDSDL.Clear();

                // Setup the errordata to display on fueltacs until they respond(bug #1739)
                System.IO.StreamWriter objWriter;
                // File.CreateText overwrites any previous content, so the file holds only the
                // error marker text.
                objWriter = System.IO.File.CreateText(GetInstallPath() + "FuelTaCSScanned.txt");
                objWriter.Write("FuelTaCSError");
                objWriter.Close();

                //Trigger the actionscript event
                IntPtr objEvent;
                // The Win32 CreateEvent call makes a manual-reset event that starts unsignalled;
                // the name is what links it to the listening process. It stays signalled until
                // something resets it or the last handle to it is closed.
                objEvent = Ole32.CreateEvent(IntPtr.Zero, true, false, "{4428E745-AB84-4c57-B825-DE503C06B2C5}");
                Ole32.SetEvent(objEvent);
                Ole32.CloseHandle(objEvent);
                

                // terminate parsing
                StopParsing();
                return;
            }
            finally
            {  
                // Runs after every chunk, success or not: passing -1 for both sizes asks Windows
                // to trim the process working set.
                IntPtr mainHandle = Ole32.GetCurrentProcess();
                Ole32.SetProcessWorkingSetSize(mainHandle, new IntPtr(-1), new IntPtr(-1));   
            }
        }

        /// <summary>
        /// Handles formats that arrive in one chunk. These are an 18-character VIN scan starting
        /// with I, a 10-character citation such as A1234567-8, and a 13 to 15 character offline
        /// citation made of one capital letter followed by digits. Lengths 10 and 13 to 15 that
        /// fail the pattern throw, which BuildMessage reports as an error; other lengths, and 18
        /// characters not starting with I, return false.
        /// </summary>
        public bool Process1D(string strXmitString)
        {
            if (strXmitString.Length == 18)
            {
                char c1st = strXmitString[0];
                if (c1st == 'I')
                {
                    BarcodeEncodedDataSet.FT_CAB_CARDRow rowVIN = bcDSNewScan.FT_CAB_CARD.NewFT_CAB_CARDRow();
                    rowVIN["VAD"] = strXmitString.Substring(1);
                    rowVIN["CRTN_TS"] = DateTime.Now;
                    rowVIN["SCAN_STTS_CD"] = "Y";
                    bcDSNewScan.FT_CAB_CARD.Rows.Add(rowVIN);
                    strRegLastScanXml = bcDSNewScan.GetXml();
                    // The row is saved before the file is written, and XmlTransform then runs on
                    // the same dataset, so the VIN row is what the stylesheet sees.
                    taCabCard.Update(bcDSNewScan);

                    string strOut = string.Empty;
                    strOut += "NC Registration Scan:\n";
                    strOut += "VIN:  " + rowVIN["VAD"] + "\n";
                    string strXmlData = XmlTransform(bcDSNewScan.GetXml(), "CABCARD");


                    //Write out the scan data for processing in Fueltacs
                    System.IO.StreamWriter objWriter;
                    objWriter = System.IO.File.CreateText(GetInstallPath() + "FuelTaCSScanned.txt");
                    objWriter.Write(strXmlData);
                    objWriter.Close();

                    //Trigger the actionscript event
                    IntPtr objEvent;
                    objEvent = Ole32.CreateEvent(IntPtr.Zero, true, false, "{4428E745-AB84-4c57-B825-DE503C06B2C5}");
                    Ole32.SetEvent(objEvent);
                    Ole32.CloseHandle(objEvent);

                    bcDSNewScan.Clear();
                    CommMgr.DisplayData(CommunicationManager.MessageType.Incoming, strOut);
                    StopParsing();

                    return true;
                }
            }
            else if (strXmitString.Length == 10 || (strXmitString.Length >= 13 && strXmitString.Length <= 15))
            {
                char charFormString = strXmitString[0];
                long longOut = 0;
                string strType = strXmitString.Length == 10 ? "citation number" : "offline citation number";
                // For length 10, the text must be a capital letter, seven digits at positions 1 to
                // 7, a dash at 8 and a digit at 9. For lengths 13 to 15, it must be a capital
                // letter followed by 12 to 14 digits, which fit in an Int64.
                if ((strXmitString.Length == 10 && CheckFormType(charFormString) && Int64.TryParse(strXmitString.Substring(1, 7), out longOut) && strXmitString.Substring(8, 1) == "-" && Int64.TryParse(strXmitString.Substring(9, 1), out longOut)) || (strXmitString.Length >= 13 && strXmitString.Length <= 15 && CheckFormType(charFormString) && Int64.TryParse(strXmitString.Substring(1, strXmitString.Length - 1), out longOut)))
                {
                    string strOut = string.Empty;
                    if (strXmitString.Length == 10)
                    {
                        strOut += "Fueltacs citation # scan:\n";
                        strOut += "Citation #:  " + strXmitString + "\n";
                    }
                    else
                    {
                        strOut += "Fueltacs offline citation # scan:\n";
                        strOut += "Offline Citation #:  " + strXmitString + "\n";
                    }

                    //Write out the scan data for processing in Fueltacs
                    System.Xml.XmlDocument objDocument = new System.Xml.XmlDocument();
                    // Fixed template whose BCCitData element receives the scanned text; setting
                    // InnerText escapes any markup characters in it.
                    objDocument.LoadXml("<?xml version=\"1.0\" encoding=\"utf-16\"?><BCCit>   <BCCitData></BCCitData></BCCit>");

                    System.Xml.XmlNode objCitData;
                    objCitData = objDocument.SelectSingleNode("descendant::BCCitData");
                    objCitData.InnerText = strXmitString;
                    string strXmlData = objDocument.OuterXml;

                    //Write out the scan data for processing in Fueltacs
                    System.IO.StreamWriter objWriter;
                    objWriter = System.IO.File.CreateText(GetInstallPath() + "FuelTaCSScanned.txt");
                    objWriter.Write(strXmlData);
                    objWriter.Close();

                    //Trigger the actionscript event
                    IntPtr objEvent;
                    objEvent = Ole32.CreateEvent(IntPtr.Zero, true, false, "{4428E745-AB84-4c57-B825-DE503C06B2C5}");
                    Ole32.SetEvent(objEvent);
                    Ole32.CloseHandle(objEvent);
                    CommMgr.DisplayData(CommunicationManager.MessageType.Incoming, strOut);

                    StopParsing();
                    return true;
                }
                else
                {
                    // The message names which citation form was expected, chosen by the length
                    // above.
                    throw new MessageException("Header:  FuelTaCS " + strType + " invalid", strXmitString);
                }
            }
            return false;
        }

        /// <summary>
        /// True only when the character is an uppercase letter A to Z; lower case letters and
        /// digits return false.
        /// </summary>
        public bool CheckFormType(char cType)
        {
            string strType = cType.ToString();
            string strMatch = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            char[] arrMatch = strMatch.ToCharArray();
            if (strType.IndexOfAny(arrMatch) < 0) return false;
            else return true;
        }

        /// <summary>
        /// Finds either registration marker, or else the driver's-license marker, anywhere in the
        /// chunk. It records the type and IIN and leaves iCur on the first segment directory entry
        /// after the two-digit segment count. Throws MessageException when no marker is present or
        /// the count is not numeric.
        /// </summary>
        public bool ProcessHeader(string strXmitString)
        {
            int iRegMarker = strXmitString.IndexOf(strRegHeaderMarker);
            int iWeirdMarker = strXmitString.IndexOf(strRegWeirdMarker);
            if (iRegMarker >= 0 || iWeirdMarker >= 0)
            {
                CurrentMsgState = MessageStateEnum.InProgress;
                // When both registration markers occur, the first form wins; the cursor lands just
                // after whichever marker was used.
                iCur = (iRegMarker >= 0 ? iRegMarker : iWeirdMarker) + (iRegMarker >= 0 ? strRegHeaderMarker.Length : strRegWeirdMarker.Length);
                CurrentMsgType = MessageTypeEnum.Reg;
                iNumSegTerm = 1;  // header counts as 1
                CurrentRegType = RegTypeEnum.Unknown;
                // Validation runs before the IIN is copied, so a non-numeric IIN, version or count
                // is rejected before any state beyond the type is set.
                ValidateRegHeader(strXmitString, iCur);

                strIIN = strXmitString.Substring(iCur, 6);
                // Skips the six IIN characters and the two version characters, leaving the cursor
                // on the segment count.
                iCur += 8;        // move past the header

            }
            else
            {
                int iDlMarker = strXmitString.IndexOf(strDlHeaderMarker);
                if (iDlMarker >= 0)
                {
                    CurrentMsgState = MessageStateEnum.InProgress;
                    iCur = iDlMarker + strDlHeaderMarker.Length;
                    CurrentMsgType = MessageTypeEnum.Dl;
                    iNumSegTerm = 1;  // header counts as 1
                    strIIN = strXmitString.Substring(iCur, 6);
                    // The driver's-license header has ten characters between the marker and the
                    // segment count, two more than the registration header.
                    iCur += 10;        // move past the header
                }
                else throw new MessageException("Header:  BARCODE not recognized", strXmitString);
            }


            try
            {
                // A non-numeric or missing count surfaces as a SystemException from Convert or
                // Substring and is rewrapped so that BuildMessage handles it.
                iNumSegTot = Convert.ToInt32(strXmitString.Substring(iCur, 2));
                iCur += 2;                 // move to first segment
            }
            catch (SystemException e1)
            {
                throw new MessageException("Header:  Expected segment is non-numeric", strXmitString, e1);
            }

            return true;
        }


        /// <summary>
        /// Counts CR terminators in the chunk from iCur. For example, with a count of 2,
        /// iNumSegTerm starts at 1 for the header's CR, so the second CR after the header brings it
        /// to 3 and completes the message. When the final CR is found, the chunk up to and
        /// including it is added to strMessage and parsed. A chunk without it is appended whole,
        /// and the state stays InProgress for the next chunk.
        /// </summary>
        public bool ProcessSegments(string strXmitString)
        {
            while (iCur >= 0)
            {
                iCur = strXmitString.IndexOf("\r", iCur);
                if (iCur >= 0)
                {
                    iNumSegTerm++;
                    if (iNumSegTerm == iNumSegTot + 1)
                    {
                        // Text after the final CR in this chunk is not kept. ProcessSingleMessage
                        // reads the header at fixed offsets, so the assembled message must begin
                        // with the marker.
                        strMessage += strXmitString.Substring(0, iCur + 1);
                        ProcessSingleMessage(strMessage);
                        break;
                    }
                    else
                    {
                        iCur++;
                        if (iCur > strXmitString.Length) {  break; }
                        
                    }
                }
                else strMessage += strXmitString;
            } // iCur >= 0
            return true;
        }

        /// <summary>
        /// Splits the assembled message into one row. Both branches first walk the segment
        /// directory after the header to record each segment's two-letter key, then walk the
        /// segments in the same order. Each field is a three-character column name plus content
        /// ended by LF or CR, and a CR ends the segment. Columns the table lacks are skipped, and
        /// over-long values are cut to the column's MaxLength with a note in strParsingErrors.
        /// </summary>
        public bool ProcessSingleMessage(string strCompleteMessage)
        {
            BarcodeEncodedDataSet.FT_CAB_CARDRow rowRegValue;
            if (CurrentMsgType == MessageTypeEnum.Reg)
            {
                rowRegValue = bcDSNewScan.FT_CAB_CARD.NewFT_CAB_CARDRow();
                List<string> lstRegSegs = new List<string>();
                CurrentRegType = RegTypeEnum.Unknown;
                // Fixed offsets: the marker length plus the 10 characters of IIN, version and
                // count lands on the first directory entry.
                iCur = strRegHeaderMarker.Length;
                iCur += 10; // move past CC YYYMMDD

                for (int i = 0; i < iNumSegTot; i++)
                {
                    string strKey = strCompleteMessage.Substring(iCur, 2);
                    if (CurrentRegType == RegTypeEnum.Unknown)
                    {
                        if (strKey == "MC") CurrentRegType = RegTypeEnum.Cabcard;
                        else if (strKey == "RG") CurrentRegType = RegTypeEnum.Reg;
                    }

                    lstRegSegs.Add(strKey);
                    string strReg = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
                    char[] arrReg = strReg.ToCharArray();
                    // Each directory entry is expected to be its key plus eight non-letter
                    // characters, so the next capital letter should be 10 away. A different
                    // distance is noted in strParsingErrors but still used to advance. After the
                    // last entry, the letter found is the first segment's own key.
                    int index = strCompleteMessage.IndexOfAny(arrReg, iCur + 2);
                    int iReg = index - iCur;
                    if (iReg != 10) strParsingErrors += "Offset was " + iReg.ToString() + " should be 10\n";
                    iCur += iReg; // length of this segment
                } //for i < iNumSegTot

                for (int i = 0; i < iNumSegTot; i++)
                {
                    string strSeg = strCompleteMessage.Substring(iCur, 2);
                    // Segments must appear in directory order; a mismatch clears the state and
                    // throws, which BuildMessage records as a failed registration.
                    if (strSeg == lstRegSegs[i])
                    {

                        // strip off the leadin CR LF byte to get to the next lead in
                        char cLeadIn = strCompleteMessage[iCur + 2];
                        // After the key, an optional LF may come before the first field.
                        if (cLeadIn == '\n') iCur += 3;
                        else iCur += 2;

                        int iNextSeg = 0;
                        char cLastTerminator = '\n';
                        while (iCur <= strCompleteMessage.Length && iNextSeg <= strCompleteMessage.Length && cLastTerminator == '\n')
                        {
                            iNextSeg = strCompleteMessage.IndexOfAny(arrDataSegTerm, iCur);
                            // A terminator right at the cursor is an empty line: it is stepped
                            // over and ends this segment.
                            if (iCur == iNextSeg)
                            {
                                iCur += 1;
                                break;
                            }
                            cLastTerminator = strCompleteMessage[iNextSeg];
                            string strColName = strCompleteMessage.Substring(iCur, 3);

                            string strContent;
                            // Content is empty when the terminator comes straight after the column
                            // name: for VAK then LF, iCur plus 3 exceeds iNextSeg minus 1. For
                            // VAKFO then LF, iNextSeg is iCur plus 5 and the content is FO.
                            if (iCur + 3 > iNextSeg - 1) strContent = "";
                            else
                            {
                                strContent = strCompleteMessage.Substring(iCur + 3, iNextSeg - iCur - 3);
                                // Embedded NUL characters are removed from registration values.
                                strContent = strContent.Replace("\0", "");
                            }

                            if (bcDSNewScan.FT_CAB_CARD.Columns.Contains(strColName))
                            {
                                DataColumn clNewScan = bcDSNewScan.FT_CAB_CARD.Columns[strColName];
                                int iMaxLen = clNewScan.MaxLength;
                                if (strContent.Length > iMaxLen)
                                {
                                    strParsingErrors += "Column: " + strColName + " exceeds limit of " + iMaxLen.ToString() + " actual is " + strContent.Length.ToString() + "\n";
                                    strContent = strContent.Substring(0, iMaxLen);
                                }
                                rowRegValue[strColName] = strContent;
                            }
                            iCur = iNextSeg + 1;
                        }
                    }   // compared segs
                    else
                    {
                        CurrentMsgState = MessageStateEnum.Empty;
                        throw new MessageException("Parse:  Segment lead-in does not match header segment list", strCompleteMessage);
                    }
                    if ((iCur >= strCompleteMessage.Length) && (i < (iNumSegTot - 1)) ) return true;
                } //for i < iNumSegTot
                rowRegValue["CRTN_TS"] = DateTime.Now;
                rowRegValue["SCAN_STTS_CD"] = "Y";
                rowRegValue["IIN"] = strIIN;
                // Issuer numbers not listed in DictIIN are stored as ??.
                rowRegValue["IIN_JUR"] = GetIINCode(strIIN);
                switch (CurrentRegType)
                {
                    case RegTypeEnum.Unknown:
                        rowRegValue["REG_TYP_CD"] = "U";
                        break;
                    case RegTypeEnum.Cabcard:
                        rowRegValue["REG_TYP_CD"] = "C";
                        break;
                    case RegTypeEnum.Reg:
                        rowRegValue["REG_TYP_CD"] = "R";
                        break;
                }

                bcDSNewScan.FT_CAB_CARD.Rows.Add(rowRegValue);

                // The field is static, so this XML is visible to every MessageParser instance.
                strRegLastScanXml = bcDSNewScan.GetXml();

                //Invoke the MFC App getting the last Scanned Reg
                CommMgr.FormRef.gRotTest.CSharpCallsMfc(strRegLastScanXml);

                //Build the message string to display
                taCabCard.Update(bcDSNewScan);
                string strOut = string.Empty;
                // Columns never set during parsing are DBNull, which shows as empty text in these
                // lines.
                switch (CurrentRegType)
                {
                    case RegTypeEnum.Cabcard:
                        strOut += "Cab Card Scan:\n";
                        strOut += "MC:  " + rowRegValue["MAA"] + "\n";
                        strOut += "Reg:  " + rowRegValue["RBC"] + "\n";
                        strOut += "USDOT:  " + rowRegValue["MAN"] + "\n";
                        break;
                    case RegTypeEnum.Reg:
                        strOut += "Registration Card Scan: \n";
                        strOut += "First Name: " + rowRegValue["RBE"] + "\n";
                        strOut += "Last Name: " + rowRegValue["RBD"] + "\n";
                        strOut += "Veh year: " + rowRegValue["VAL"] + "\n";
                        strOut += "Veh make: " + rowRegValue["VAK"];
                        break;
                    case RegTypeEnum.Unknown:
                        strOut += "UNKNOWN Registration scan\n";
                        break;
                }

                //Transform the data into what FuelTACS is expecting(bug #1712) 
                string strXmlData = XmlTransform(bcDSNewScan.GetXml(), "CABCARD");

                //Write out the scan data for processing in Fueltacs
                System.IO.StreamWriter objWriter;
                objWriter = System.IO.File.CreateText(GetInstallPath() + "FuelTaCSScanned.txt");
                objWriter.Write(strXmlData);
                objWriter.Close();

                //Trigger the actionscript event
                IntPtr objEvent;
                objEvent = Ole32.CreateEvent(IntPtr.Zero, true, false, "{4428E745-AB84-4c57-B825-DE503C06B2C5}");
                Ole32.SetEvent(objEvent);                
                Ole32.CloseHandle(objEvent);

                // The dataset is cleared only after the transform, which reads it, and before
                // StopParsing resets the counters.
                bcDSNewScan.Clear();
                CommMgr.DisplayData(CommunicationManager.MessageType.Incoming, strOut);
                // Errors collected during this parse are shown before StopParsing clears them.
                if (strParsingErrors != String.Empty) CommMgr.DisplayData(CommunicationManager.MessageType.Error, "\nErrors encountered: \n" + strParsingErrors);
                StopParsing();
                // With no subscriber, invoking the event throws NullReferenceException, which this
                // catch absorbs.
                try
                {
                    this.BCSvrEvent("Hello from actual running exe after scanning reg bc");
                }
                catch (SystemException)
                {
                }
            }
            else
            {
                BarcodeEncodedDataSet.FT_DLRow rowDLValue = bcDSDL.FT_DL.NewFT_DLRow();
                List<string> lstDLSegs = new List<string>();

                // Marker length plus 12 skips the 10 header characters that start with the IIN and
                // the two-digit count, landing on the first directory entry.
                iCur = strDlHeaderMarker.Length;
                iCur += 12; // move past version, CC YYYMMDD
                
                
                

                for (int i = 0; i < iNumSegTot; i++)
                {
                    string strKey = strCompleteMessage.Substring(iCur, 2);
                    
                    lstDLSegs.Add(strKey);
                    
                    // Unlike the registration branch, every driver's-license directory entry is
                    // taken to be exactly 10 characters, with no check.
                    iCur += 10; // length of each segment - can be changed to find in case \r not in segment
                } //for i < iNumSegTot

                

                for (int i = 0; i < iNumSegTot; i++)
                {
                    string strSeg = strCompleteMessage.Substring(iCur, 2);
                        if (strSeg == lstDLSegs[i])
                        {



                            // Fields start straight after the two-letter key; no LF lead-in is
                            // skipped here.
                            iCur += 2;

                            int iNextSeg = 0;
                            char cLastTerminator = '\n';
                            while (iCur <= strCompleteMessage.Length && iNextSeg <= strCompleteMessage.Length && cLastTerminator == '\n')
                            {
                                iNextSeg = strCompleteMessage.IndexOfAny(arrDataSegTerm, iCur);
                                cLastTerminator = strCompleteMessage[iNextSeg];
                            
                                // The loop stops at a CR that sits at the cursor and is the last
                                // character of the message.
                                if (iNextSeg == iCur && cLastTerminator =='\r' && iNextSeg == strCompleteMessage.Length -1)
                                {
                                    break;
                                }
                                string strColName = strCompleteMessage.Substring(iCur, 3);

                                string strContent;
                                // Same empty-content rule as the registration branch, but NUL
                                // characters are kept in these values.
                                if (iCur + 3 > iNextSeg - 1) strContent = "";
                                else strContent = strCompleteMessage.Substring(iCur + 3, iNextSeg - iCur - 3);

                                if (bcDSDL.FT_DL.Columns.Contains(strColName))
                                {
                                    DataColumn clNewScan = bcDSDL.FT_DL.Columns[strColName];
                                    int iMaxLen = clNewScan.MaxLength;
                                    if (strContent.Length > iMaxLen)
                                    {
                                        strParsingErrors += "Column: " + strColName + " exceeds limit of " + iMaxLen.ToString() + " actual is " + strContent.Length.ToString() + "\n";
                                        strContent = strContent.Substring(0, iMaxLen);
                                    }
                                    rowDLValue[strColName] = strContent;
                                }
                                iCur = iNextSeg + 1;
                            }
                        }   // compared segs
                        else
                        {
                            // A key out of directory order ends parsing without an exception, so
                            // no error marker is written and the listener is not signalled.
                            StopParsing();
                            return false;
                        }
                } //for i < iNumSegTot
                rowDLValue["CRTN_TS"] = DateTime.Now;
                rowDLValue["SCAN_STTS_CD"] = "Y";
                rowDLValue["IIN"] = strIIN;
                // Same ?? fallback as GetIINCode, reached here by catching the missing-key
                // exception.
                try { rowDLValue["IIN_JUR"] = DictIIN[strIIN]; }
                catch (KeyNotFoundException)
                {
                    rowDLValue["IIN_JUR"] = "??";
                }

                bcDSDL.FT_DL.Rows.Add(rowDLValue);

                strDLLastScanXml = bcDSDL.GetXml();

                //Invoke the MFC App getting the last Scanned DL
                CommMgr.FormRef.gRotTest.CSharpCallsMfc(strDLLastScanXml);

                //Build the message string to display
                taDL.Update(bcDSDL);
                string strOut = string.Empty;
                strOut += "Driver's License Card Scan:\n";
                strOut += "Given Names:  " + rowDLValue["DCT"] + "\n";
                strOut += "Last Name:  " + rowDLValue["DCS"] + "\n";
                strOut += "Street:  " + rowDLValue["DAG"] + "\n";
                strOut += "City:  " + rowDLValue["DAI"] + "\n";
                strOut += "State:  " + rowDLValue["DAJ"];

                // The display comes before the transform here, so it still appears if XmlTransform
                // throws.
                CommMgr.DisplayData(CommunicationManager.MessageType.Incoming, strOut);

                //Transform the data into what FuelTACS is expecting(bug #1712) 
                string strXmlData = XmlTransform(bcDSDL.GetXml(), "DL");

                //Write out the scan data for processing in Fueltacs
                System.IO.StreamWriter objWriter;
                objWriter = System.IO.File.CreateText(GetInstallPath() + "FuelTaCSScanned.txt");
                objWriter.Write(strXmlData);
                objWriter.Close();

                //Trigger the actionscript event
                IntPtr objEvent;
                objEvent = Ole32.CreateEvent(IntPtr.Zero, true, false, "{4428E745-AB84-4c57-B825-DE503C06B2C5}");
                Ole32.SetEvent(objEvent);                
                Ole32.CloseHandle(objEvent);

                bcDSDL.Clear();
                if (strParsingErrors != String.Empty) CommMgr.DisplayData(CommunicationManager.MessageType.Error, "\nErrors encountered: \n" + strParsingErrors);
                StopParsing();
            }
            // Reset only after a full message, so the next scan is accepted without the debounce
            // delay in BuildMessage.
            lTicksStart = 0;

            return true;
        }


        /// <summary>
        /// Returns the two-letter code mapped to the issuer number, or ?? when the number is not
        /// listed.
        /// </summary>
        public string GetIINCode(string strIIN)
        {
            if (!DictIIN.ContainsKey(strIIN)) return "??";
            else return DictIIN[strIIN];
        }

        /// <summary>
        /// Stops the timeout and returns the per-message fields to their idle values; iCur,
        /// CurrentRegType, lTicksStart and the datasets are left as they are.
        /// </summary>
        public void StopParsing() // clean up
        {
            tmrMsgTerminate.Stop();
            CurrentMsgState = MessageStateEnum.Empty;
            CurrentMsgType = MessageTypeEnum.None;
            strMessage = "";
            iNumSegTerm = 0;
            iNumSegTot = 0;
            strParsingErrors = string.Empty;
            strIIN = string.Empty;

            return;
        }

        

        /// <summary>
        /// XML of the last driver's-license dataset, set just before it is saved.
        /// </summary>
        string strDLLastScanXml = string.Empty;

        /// <summary>
        /// In both parsing branches, LF ends a field and CR ends a segment.
        /// </summary>
        char[] arrDataSegTerm = { '\n', '\r' };
        /// <summary>
        /// Notes on directory offsets and truncated values, shown after a completed scan and
        /// cleared by StopParsing.
        /// </summary>
        string strParsingErrors = string.Empty;
        /// <summary>
        /// Start time in ticks of the last accepted message, or 0 after a completed one; drives the
        /// debounce in BuildMessage.
        /// </summary>
        long lTicksStart = 0;

        /// <summary>
        /// Calls the FT application may make through GetBarCodeInfo.
        /// </summary>
        List<string> lstFTCalls = new List<string> { "CABCARD", "DL" };
        /// <summary>
        /// Stylesheet file names, relative to the install path, that XmlTransform uses for each
        /// call type.
        /// </summary>
        Dictionary<string, string> DictFTXslt = new Dictionary<string, string>{{"CABCARD", "CabCardFueltacs.xslt"},{"DL", "DLFueltacs.xslt"}};
        /// <summary>
        /// Raw dataset XML of the last good scan returned for each call, filled by GetBarCodeInfo.
        /// </summary>
        Dictionary<string, string> DictLastScanned = new Dictionary<string, string> { { "CABCARD", "" }, { "DL", "" } };



        /* https://www.aamva.org/2005AttachmentBDocumentIssuerCodes/ */
        Dictionary<string, string> DictIIN = new Dictionary<string, string>
        {
            {"636033","AL"},
            {"636059","AK"},
            {"604427","AS"},
            {"636026","AZ"},
            {"636021","AR"},
            {"636028","BC"},
            {"636014","CA"},
            {"636056","CU"},
            {"636020","CO"},
            {"636006","CT"},
            {"636043","DC"},
            {"636011","DE"},
            {"636010","FL"},
            {"636055","GA"},
            {"636019","GU"},
            {"636047","HI"},
            {"636057","HL"},
            {"636050","ID"},
            {"636035","IL"},
            {"636037","IN"},
            {"636018","IA"},
            {"636022","KS"},
            {"636046","KY"},
            {"636007","LA"},
            {"636041","ME"},
            {"636048","MB"},
            {"636003","MD"},
            {"636002","MA"},
            {"636032","MI"},
            {"636038","MN"},
            {"636051","MS"},
            {"636030","MO"},
            {"636008","MT"},
            {"636054","NE"},
            {"636049","NV"},
            {"636017","NB"},
            {"636039","NH"},
            {"636036","NJ"},
            {"636009","NM"},
            {"636001","NY"},
            {"636016","NF"},
            {"636004","NC"},
            {"636034","ND"},
            {"636013","NS"},
            {"636023","OH"},
            {"636058","OK"},
            {"636012","ON"},
            {"636029","OR"},
            {"636025","PA"},
            {"604426","PE"},
            {"604428","PQ"},
            {"636052","RI"},
            {"636044","SK"},
            {"636005","SC"},
            {"636042","SD"},
            {"636053","TN"},
            {"636027","ST"},
            {"636015","TX"},
            {"636062","VI"},
            {"636040","UT"},
            {"636024","VT"},
            {"636000","VA"},
            {"636045","WA"},
            {"636061","WV"},
            {"636031","WI"},
            {"636060","WY"},
            {"604429","YT"},
            {"000000","??"}
        };



        /// <summary>
        /// Constructor for the scanner side: it points both adapters at the database in the install
        /// folder, runs the adapters' delete queries and prepares the timeout timer. lstApps is
        /// filled only by the parameterless constructor, not here.
        /// </summary>
        public MessageParser(CommunicationManager cm)
        {
            StringBuilder conn1 = new StringBuilder();
            string strInstallPath = string.Empty;
            strInstallPath = GetInstallPath();
            CurrentMsgState = MessageStateEnum.Empty;
            iCur = 0;
            iNumSegTerm = 0;
            iNumSegTot = 0;
            taCabCard = new BarcodeEncodedDataSetTableAdapters.FT_CAB_CARDTableAdapter();
            taDL = new BarcodeEncodedDataSetTableAdapters.FT_DLTableAdapter();
            conn1.Append(taCabCard.Connection.ConnectionString);
            conn1.Replace("BarcodeEncoded.mdb", strInstallPath + "BarcodeEncoded.mdb");
            taCabCard.Connection.ConnectionString = conn1.ToString();
            // Setting Length to 0 empties the builder so the second connection string is built
            // from scratch.
            conn1.Length = 0;
            conn1.Append(taDL.Connection.ConnectionString);
            conn1.Replace("BarcodeEncoded.mdb", strInstallPath + "BarcodeEncoded.mdb");
            taDL.Connection.ConnectionString = conn1.ToString();
            bcDSNewScan = new BarcodeEncodedDataSet();
            bcDSDL = new BarcodeEncodedDataSet();
            // These run at every construction, before any scan is parsed.
            taDL.DeleteDLUntilYesterday();
            taCabCard.DeleteCabcardUntilYesterday();


           
            CommMgr = cm;

            // for case errors - always needed
            tmrMsgTerminate = new System.Timers.Timer();
            tmrMsgTerminate.Elapsed += new System.Timers.ElapsedEventHandler(this.OnMsgTermHandler);
            tmrMsgTerminate.Enabled = false;
            // With AutoReset off, each start is a single timeout rather than a repeating one.
            tmrMsgTerminate.AutoReset = false;
            // Elapsed runs on the form's thread, where the scanner's chunks are parsed.
            tmrMsgTerminate.SynchronizingObject = cm.FormRef;
        }

        /// <summary>
        /// Raised on the form's thread (SynchronizingObject), so it never runs during BuildMessage.
        /// </summary>
        private void OnMsgTermHandler(Object objSrc, System.Timers.ElapsedEventArgs e)
        {
            tmrMsgTerminate.Enabled = false;
            // Only a message still waiting for segments is discarded; a completed message has
            // already set the state back to Empty.
            if (CurrentMsgState == MessageStateEnum.InProgress)
            {
                StopParsing();
            }
            else CommMgr.DisplayData(CommunicationManager.MessageType.Normal, "\nGot timer event, no pending message, do nothing");
        }

        /// <summary>
        /// Parameterless constructor, as COM activation requires. It registers the FT application's
        /// calls but leaves CommMgr, the timer and the install-path connection strings unset.
        /// GetBarCodeInfo builds its own adapters with the install path, so it does not rely on
        /// them.
        /// </summary>
        public MessageParser()
        {
            CurrentMsgState = MessageStateEnum.Empty;
            iCur = 0;
            iNumSegTerm = 0;
            iNumSegTot = 0;
            taCabCard = new BarcodeEncodedDataSetTableAdapters.FT_CAB_CARDTableAdapter();
            taDL = new BarcodeEncodedDataSetTableAdapters.FT_DLTableAdapter();
            bcDSNewScan = new BarcodeEncodedDataSet();
            bcDSDL = new BarcodeEncodedDataSet();
            lstApps = new Dictionary<string, List<string>>();
            lstApps.Add("FT", lstFTCalls);
        }

        /// <summary>
        /// Revokes the running object table registration held in m_dwRegister, first raising the
        /// close event if a client is connected. Zeroing the cookie makes a second call do nothing.
        /// Any SystemException is swallowed, which also keeps the finalizer from throwing.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (m_dwRegister != 0)
                {
                    if (m_bMFCConnected) BCClose(0);
                    UCOMIBindCtx pbc;
                    Ole32.CreateBindCtx(0, out pbc);
                    UCOMIRunningObjectTable prot;
                    pbc.GetRunningObjectTable(out prot);
                    prot.Revoke(m_dwRegister);
                    m_dwRegister = 0;
                }
            }
            catch (SystemException)
            {
            }
        }
        ~MessageParser()
        {
            Dispose();
        }

        /// <summary>
        /// Raises the close event when subscribed and marks the client disconnected; the int
        /// argument is not read.
        /// </summary>
        public void BCClose(int i)
        {
            if (BCSvrCloseEvent != null) BCSvrCloseEvent( "");
            m_bMFCConnected = false;
        }
        /// <summary>
        /// Cookie from a running object table registration; 0 means none, and Dispose revokes only
        /// a nonzero value.
        /// </summary>
        private int m_dwRegister;
        private bool m_bMFCConnected;

        /// <summary>
        /// Throws MessageException when any of the three header fields is not numeric; iPos is
        /// advanced inside each Substring call.
        /// </summary>
        public void ValidateRegHeader(string strXmitString, int iPos)
        {
            // The layout is a 6-digit IIN, a 2-digit version and a 2-digit segment count.
            string vJurisdiction = strXmitString.Substring(iPos, 6);
            if (!Int32.TryParse(vJurisdiction, out int outJurisdiction)) throw new MessageException("Invalid jurisdiction code!", strXmitString);
            string vAAMVA = strXmitString.Substring((iPos += 6), 2);
            if (!Int32.TryParse(vAAMVA, out int outVersion)) throw new MessageException("Invalid AAMVA Version!", strXmitString);
            string vSeg = strXmitString.Substring((iPos += 2), 2);
            if (!Int32.TryParse(vSeg, out int outNumSegs)) throw new MessageException("Invalid total segments!", strXmitString);
        }

        /// <summary>
        /// Static, so the latest registration XML is shared across all instances; Process1D and
        /// ProcessSingleMessage both set it.
        /// </summary>
        private static string strRegLastScanXml = "*** INITIAL VALUE FOR REG ****";
    }
}
