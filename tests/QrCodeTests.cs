/*
 * Checks that GenerateSPDQRCode writes a JPEG whose QR code reads back as the SPD text, and that
 * bad fields throw before any file exists.
 */
using System;
using System.IO;
using Xunit;

namespace DotNetLibZenbetra.Tests
{
    public class QrCodeTests
    {
        [Fact]
        public void SpdQrCodeCarriesEveryFieldAsKeyAndValue()
        {
            string file = Path.Combine(Run.Dir("spd"), "spd.jpg");
            Assert.Equal("OK", DLL.DotNetLibZenbetra.GenerateSPDQRCode("CZ5855000000001265098001", "480.50", "CZK", "Platba", "1234567890", "11", "308", 300, file));
            // Each value appears as KEY:value after SPD*1.0, joined by *, in argument order.
            Assert.Equal("SPD*1.0*ACC:CZ5855000000001265098001*AM:480.50*CC:CZK*MSG:Platba*XVS:1234567890*XSS:11*XCS:308", Run.QrText(file));
        }

        [Theory]
        [InlineData("CZ58550000000012650980010000000000000000000000X", "CZK")]
        [InlineData("CZ5855000000001265098001", "CZ")]
        public void SpdFieldChecksStopTheCodeAndWriteNoFile(string account, string currency)
        {
            string file = Path.Combine(Run.Dir("spdbad"), "spd.jpg");
            // An over-long account or a two-letter currency throws ArgumentException.
            Assert.Throws<ArgumentException>(() => DLL.DotNetLibZenbetra.GenerateSPDQRCode(account, "1", currency, "", "", "", "", 200, file));
            Assert.False(File.Exists(file));
        }
    }
}
