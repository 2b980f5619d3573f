/*
 * End-to-end tests that drive the started program through the pty scanner. They check what each
 * scan leaves behind: FuelTaCSScanned.txt, the display text, the SQLite rows and the events sent
 * to listeners. ScanTest's constructor rebuilds the database before every test, so the rows a test
 * reads are its own. The constants are raw scanner messages: a registration split into header, RG
 * and VH segments that can be sent in or out of order, a cab card and a driver's licence.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace BCEngine.Tests
{
    /// <summary>
    /// What the program does with each kind of scan and call, through the started program and its
    /// scanner.
    /// </summary>
    public class ProgramTests : ScanTest
    {
        /// <summary>
        /// The header lists RG then VH. Sending RegSegment then VehicleSegment after it parses, and
        /// swapping them is the error case below. Its IIN 636004 is stored with jurisdiction NC.
        /// </summary>
        internal const string RegHeader = "@\n\u001C\rAAMVA6360040102RG00000000VH00000000";
        internal const string RegSegment = "RG\nRBDSMITH\nRBEJOHN\r";
        internal const string VehicleSegment = "VH\nVAD1HGCM82633A004352\nVAKHOND\nVAL03\r";
        internal const string CabCard = "@\n\u001E\rAAMVA6360040101MC00000000MC\nMAAACME TRUCKING\nMAN1234567\nRBCAB1234\r";
        /// <summary>
        /// Its IIN 636002 is stored with jurisdiction MA, and DAJ holds MASS, four characters
        /// against the column's MaxLength of 2.
        /// </summary>
        internal const string License = "@\n\u001E\rANSI 636002010101DL00000000DLDCSSMITH\nDCTJOHN\nDAG1 MAIN ST\nDAIBOSTON\nDAJMASS\r";

        [Fact]
        public void StartClearsRowsCreatedBeforeTodayAndReadsTheScanner()
        {
            // In both tables, one row from a second before midnight and one from now; only the
            // later one should survive Start.
            foreach (DateTime created in new[] { DateTime.Today.AddSeconds(-1), DateTime.Now })
            {
                Query("INSERT INTO FT_CAB_CARD (CRTN_TS, SCAN_STTS_CD) VALUES (@p0, 'Y')", created);
                Query("INSERT INTO FT_DL (CRTN_TS, SCAN_STTS_CD) VALUES (@p0, 'Y')", created);
            }
            Start();
            Assert.Equal(1, Query("SELECT * FROM FT_CAB_CARD").Rows.Count);
            Assert.Equal(1, Query("SELECT * FROM FT_DL").Rows.Count);
            // A citation number, to show the port is being read after start.
            Send("A1234567-8");
            Assert.True(WaitFor(() => Display.Contains("***Processing, start timer ****")));
        }

        [Fact]
        public void RegistrationAndCabCardAreStoredShownAndWritten()
        {
            Start();
            string clientXml = null, serverEvent = null;
            Form.gRotTest.CECSharpCallsMfc += delegate(string xml) { clientXml = xml; };
            Form.Parser.BCSvrEvent += delegate(string s) { serverEvent = s; };

            // The second segment goes as a separate chunk, so the parser must join a message that
            // arrives over several reads.
            string written = Scan(RegHeader + RegSegment, VehicleSegment);
            Assert.Contains("<REG_TYP_CD>R</REG_TYP_CD>", written);
            // The two-digit year 03 is written as 2003 to the file, but the XML sent to listeners
            // keeps 03.
            Assert.Contains("<VAL>2003</VAL>", written);
            Assert.Contains("<VAL>03</VAL>", clientXml);
            Assert.NotNull(serverEvent);
            Assert.Contains("Registration Card Scan: \nFirst Name: JOHN\nLast Name: SMITH\nVeh year: 03\nVeh make: HOND", Display);

            Assert.Contains("<MAA>ACME TRUCKING</MAA>", Scan(CabCard));
            Assert.Contains("Cab Card Scan:\nMC:  ACME TRUCKING\nReg:  AB1234\nUSDOT:  1234567", Display);

            DataTable rows = Query("SELECT SCAN_STTS_CD, REG_TYP_CD, IIN, IIN_JUR, VAD, MAN FROM FT_CAB_CARD ORDER BY CRTN_TS");
            // Rows in creation order: the registration (type R, with VIN, no MAN), then the cab
            // card (type C, with MAN, no VIN). Both carry IIN 636004 and NC.
            Assert.Equal(new object[] { "Y", "R", "636004", "NC", "1HGCM82633A004352", DBNull.Value }, rows.Rows[0].ItemArray);
            Assert.Equal(new object[] { "Y", "C", "636004", "NC", DBNull.Value, "1234567" }, rows.Rows[1].ItemArray);
        }

        [Fact]
        public void LicenseIsStoredShownAndWritten()
        {
            Start();
            string clientXml = null;
            Form.gRotTest.CECSharpCallsMfc += delegate(string xml) { clientXml = xml; };
            // A licence whose data segment does not match its directory is dropped, not kept
            // in front of the next scan.
            Send(License.Replace("00DLDCS", "00ZZDCS"));
            // Pauses between scans as the other tests do, since a scan sent right after another is
            // ignored.
            Pump(250);

            string written = Scan(License);
            // The file is XML declared as UTF-16 with FT_DL as the root. Carriage returns are
            // removed so line endings do not matter.
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-16\"?>\n<FT_DL>", written.Replace("\r", ""));
            Assert.Contains("<DCS>SMITH</DCS>", clientXml);
            Assert.Contains("Driver's License Card Scan:\nGiven Names:  JOHN\nLast Name:  SMITH\nStreet:  1 MAIN ST\nCity:  BOSTON\nState:  MA", Display);
            // The over-long DAJ is reported in the display and cut to two characters, so MASS is
            // shown and stored as MA.
            Assert.Contains("Column: DAJ exceeds limit of 2 actual is 4", Display);
            Assert.Equal(new object[] { "Y", "636002", "MA", "BOSTON", "MA" },
                Query("SELECT SCAN_STTS_CD, IIN, IIN_JUR, DAI, DAJ FROM FT_DL").Rows[0].ItemArray);
        }

        [Fact]
        public void VinIsStoredShownAndWritten()
        {
            Start();
            Assert.Contains("<VAD>1HGCM82633A004352</VAD>", Scan("I1HGCM82633A004352"));
            Assert.Contains("NC Registration Scan:\nVIN:  1HGCM82633A004352", Display);
            Assert.Equal("1HGCM82633A004352", Query("SELECT VAD FROM FT_CAB_CARD WHERE SCAN_STTS_CD = 'Y'").Rows[0][0]);
        }

        [Fact]
        public void CitationNumbersAreWrittenAndShown()
        {
            Start();
            // A citation file is the XML declaration followed by BCCit, with no line breaks.
            Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-16\"?><BCCit><BCCitData>A1234567-8</BCCitData></BCCit>", Scan("A1234567-8"));
            Assert.Contains("Fueltacs citation # scan:\nCitation #:  A1234567-8", Display);
            Pump(250);
            // An offline citation is B followed by twelve digits.
            Assert.Contains("<BCCitData>B123456789012</BCCitData>", Scan("B123456789012"));
            Assert.Contains("Fueltacs offline citation # scan:\nOffline Citation #:  B123456789012", Display);
        }

        [Fact]
        public void BadRegistrationIsLoggedStoredAndSignalled()
        {
            Start();
            // The directory lists RG then VH; the data starts with VH.
            Assert.Equal("FuelTaCSError", Scan(RegHeader + VehicleSegment + RegSegment));
            // The error reaches the display, and NCBarcode.log gets it followed by the scanned
            // text after MessageData.
            Assert.Contains("Parse:  Segment lead-in does not match header segment list", Display);
            Assert.Contains("Error: Parse:  Segment lead-in does not match header segment list\nMessageData:\n@\n", File.ReadAllText(Install + "NCBarcode.log"));
            // A scan that fails to parse still leaves a row, with SCAN_STTS_CD N instead of Y.
            Assert.Equal(new object[] { "N", "R" }, Query("SELECT SCAN_STTS_CD, REG_TYP_CD FROM FT_CAB_CARD").Rows[0].ItemArray);
            Pump(250);
            // A correct scan afterwards carries no failure status over.
            Assert.DoesNotContain("<SCAN_STTS_CD>N", Scan(RegHeader + RegSegment + VehicleSegment));
        }

        [Fact]
        public void IncompleteMessageIsDroppedAndQuickRescanIgnored()
        {
            Start();
            // The header and RG only, without the VH segment the header lists.
            Send(RegHeader + RegSegment);
            Assert.True(WaitFor(() => Form.Parser.CurrentMsgState == MessageParser.MessageStateEnum.InProgress));
            // After 400 ms with no more data, the parser is back to Empty and nothing was stored.
            Pump(400);
            Assert.Equal(MessageParser.MessageStateEnum.Empty, Form.Parser.CurrentMsgState);
            Assert.Equal(0, Query("SELECT * FROM FT_CAB_CARD").Rows.Count);

            string first = Scan("A1234567-8");
            // Sent right after the first citation; the file still holds the first one, so this
            // scan was ignored.
            Send("B7654321-0");
            Pump(100);
            Assert.Equal(first, File.ReadAllText(Scanned));
        }

        [Fact]
        public void ClientGetsTheLastStoredScans()
        {
            Start();
            Scan(RegHeader + RegSegment + VehicleSegment);
            Scan(License);
            // A new MessageParser with no form, used the way a client uses the server.
            MessageParser server = new MessageParser();
            string status = null;
            Assert.Contains("<RBD>SMITH</RBD>", server.GetBarCodeInfo("FT", "CABCARD", ref status));
            // An empty status means the call succeeded.
            Assert.Equal("", status);
            status = null;
            Assert.Contains("<DAI>BOSTON</DAI>", server.GetBarCodeInfo("FT", "DL", ref status));
            Assert.Equal("", status);
        }

        [Fact]
        public void ServerCallsShowMessagesAndRaiseEvents()
        {
            MessageParser server = new MessageParser();
            string sent = null, closed = null;
            server.BCSvrEvent += delegate(string s) { sent = s; };
            server.BCSvrCloseEvent += delegate(string s) { closed = s; };
            int boxes = 0;
            // Each server call blocks in a message box. The timer closes one every 100 ms and
            // counts it, so three calls give three boxes.
            using (Timer pressOK = new Timer())
            {
                pressOK.Interval = 100;
                pressOK.Tick += delegate
                {
                    foreach (Form box in Application.OpenForms) { boxes++; box.Close(); break; }
                };
                pressOK.Start();
                server.MFCStart();
                server.MFCCallsCSharp("x");
                server.MFCStop();
            }
            Assert.Equal(3, boxes);
            server.TriggerEvent("<x/>");
            Assert.Equal("<x/>", sent);
            server.BCClose(0);
            // BCClose raises BCSvrCloseEvent with an empty string.
            Assert.Equal("", closed);
            server.Dispose();
            Assert.Equal("MA", server.GetIINCode("636002"));
            // An IIN missing from the lookup maps to ??.
            Assert.Equal("??", server.GetIINCode("123456"));
        }
    }
}
