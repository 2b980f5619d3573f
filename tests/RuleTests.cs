/*
 * Tests how the program rejects or maps input. Each bad scan must write FuelTaCSError to
 * FuelTaCSScanned.txt and end the display with its error line. The other tests cover unknown IINs,
 * how two-digit vehicle years are widened, and the status GetBarCodeInfo sets when it refuses.
 */
using System;
using Xunit;

namespace BCEngine.Tests
{
    /// <summary>
    /// The header and citation checks, the IIN lookup, the year pivot and GetBarCodeInfo's refusals.
    /// </summary>
    public class RuleTests : ScanTest
    {
        [Theory]
        [InlineData("X", "Header:  BARCODE not recognized")]
        [InlineData("a1234567-8", "Header:  FuelTaCS citation number invalid")]
        [InlineData("B12345678901X", "Header:  FuelTaCS offline citation number invalid")]
        [InlineData("@\n\u001C\rAAMVA63600X0102RG", "Invalid jurisdiction code!")]
        [InlineData("@\n\u001C\rAAMVA636004XX02RG", "Invalid AAMVA Version!")]
        [InlineData("@\n\u001C\rAAMVA63600401XXRG", "Invalid total segments!")]
        [InlineData("@\n\u001E\rANSI 6360020101XXDL", "Header:  Expected segment is non-numeric")]
        public void BadScanIsReported(string scan, string error)
        {
            Start();
            Assert.Equal("FuelTaCSError", Scan(scan));
            Assert.EndsWith("\n" + error + "\n", Display);
        }

        [Fact]
        public void LicenseWithUnknownIINIsStoredWithQuestionMarks()
        {
            Start();
            // The unknown IIN does not stop the licence from being stored.
            Scan(ProgramTests.License.Replace("636002", "999999"));
            Assert.Equal("??", Query("SELECT IIN_JUR FROM FT_DL").Rows[0][0]);
        }

        [Fact]
        public void TwoDigitYearPivotsOnNextYear()
        {
            Start();
            int year = DateTime.Now.Year;
            // For this year Y, the digits of Y+1 must widen to Y+1, and the digits of Y-98 to
            // Y-98. Two digits up to next year's fall in this century and higher ones in the last.
            foreach (int shown in new[] { year + 1, year - 98 })
            {
                string segment = ProgramTests.VehicleSegment.Replace("VAL03", "VAL" + (shown % 100).ToString("00"));
                Assert.Contains("<VAL>" + shown + "</VAL>", Scan(ProgramTests.RegHeader + ProgramTests.RegSegment + segment));
            }
        }

        [Fact]
        public void ClientIsRefusedWithoutAGoodRow()
        {
            MessageParser server = new MessageParser();
            string status = null;
            // An unknown application is refused before the call is looked at. Status is not reset
            // before the next call, because each refusal overwrites it.
            Assert.Equal("", server.GetBarCodeInfo("XX", "DL", ref status));
            Assert.Equal("Error:  Application not defined!", status);
            Assert.Equal("", server.GetBarCodeInfo("FT", "VIN", ref status));
            Assert.Equal("Error:  Application FT does not support call VIN", status);
            status = null;
            // A DL request on an empty database reports that CABCARD cannot be read.
            Assert.Equal("", server.GetBarCodeInfo("FT", "DL", ref status));
            Assert.Equal("Error:  Cannot read Fueltacs CABCARD", status);
            Query("INSERT INTO FT_CAB_CARD (CRTN_TS, SCAN_STTS_CD) VALUES (@p0, 'Y')", DateTime.Now.AddMinutes(-1));
            // The newest row has status N, so the good older row is not returned: only the newest
            // row counts.
            Query("INSERT INTO FT_CAB_CARD (CRTN_TS, SCAN_STTS_CD, REG_TYP_CD) VALUES (@p0, 'N', 'R')", DateTime.Now);
            status = null;
            Assert.Equal("", server.GetBarCodeInfo("FT", "CABCARD", ref status));
            Assert.Equal("Error:  Cannot read Fueltacs CABCARD", status);
        }
    }
}
