using System.Drawing;
using System.IO;
using Xunit;

namespace DotNetLibZenbetra.Tests
{
    /// <summary>
    /// The test client's switches, started as a user starts them.
    /// </summary>
    public class ClientTests
    {
        [Fact]
        public void TestPrintsTheLibraryVersion()
        {
            Assert.Equal("3.1.0.0", Run.Client("-test").Trim());
        }

        [Fact]
        public void IsEmailChecksTheFormatAndTheArgumentCount()
        {
            Assert.Equal("OK", Run.Client("-isEmail a.b@example.com").Trim());
            // Consecutive dots in the local part make the address invalid.
            Assert.Equal("Email format not valid", Run.Client("-isEmail a..b@example.com").Trim());
            Assert.StartsWith("Expected 1 argument!", Run.Client("-isEmail a@example.com b@example.com"));
        }

        [Fact]
        public void QrWritesAJpegThatDecodesBackToTheText()
        {
            string dir = Run.Dir("qr");
            Assert.Equal("OK", Run.Client("-qr \"some text\" 300 out.jpg", dir).Trim());
            using (var image = Image.FromFile(Path.Combine(dir, "out.jpg")))
            {
                Assert.Equal(System.Drawing.Imaging.ImageFormat.Jpeg.Guid, image.RawFormat.Guid);
                // The size argument 300 gives a square image of 300 by 300 pixels.
                Assert.Equal(new Size(300, 300), image.Size);
            }
            Assert.Equal("some text", Run.QrText(Path.Combine(dir, "out.jpg")));
        }

        [Theory]
        [InlineData("doc", "test.docx", "Zenbetra Word test")]
        [InlineData("doc", "test.doc", "Zenbetra Word test")]
        [InlineData("xls", "test.xlsx", "Zenbetra Excel test")]
        [InlineData("xls", "test.xls", "Zenbetra Excel test")]
        [InlineData("ppt", "test.pptx", "Zenbetra PowerPoint test")]
        [InlineData("ppt", "test.ppt", "Zenbetra PowerPoint test")]
        public void PdfConvertsTheOfficeDocument(string type, string input, string content)
        {
            string dir = Run.Dir("pdf");
            File.Copy(Run.Data(input), Path.Combine(dir, input));
            // The whole output: the stand-in leaves no runtime warning in it.
            Assert.Equal("OK\n", Run.Client($"-pdf {type} {input} out.pdf", dir));
            Assert.Contains(content, Run.PdfText(Path.Combine(dir, "out.pdf")));
        }

        [Theory]
        [InlineData("doc")]
        [InlineData("xls")]
        [InlineData("ppt")]
        public void PdfOfAMissingDocumentReturnsTheErrorAndWritesNothing(string type)
        {
            string dir = Run.Dir("pdfmissing");
            string output = Run.Client($"-pdf {type} missing.file out.pdf", dir);
            Assert.Contains("missing.file", output);
            // The error printed to the console must also be the whole content of the log in the
            // working folder.
            Assert.Equal(output.Trim(), File.ReadAllText(Path.Combine(dir, "_err_dotnetlib.log")).Trim());
            // A failed open must not leave a partial or empty PDF behind.
            Assert.False(File.Exists(Path.Combine(dir, "out.pdf")));
        }

        [Fact]
        public void NoArgumentsConvertsTheFixedWordFileAndWaitsForAKey()
        {
            string dir = Run.Dir("noargs");
            // A folder literally named "d:" under the working folder stands for the drive, so the
            // fixed input path resolves to this copy.
            Directory.CreateDirectory(Path.Combine(dir, "d:", "Temp"));
            File.Copy(Run.Data("test.docx"), Path.Combine(dir, "d:", "Temp", "test.docx"));
            // The third argument is standard input, here the key the client waits for after
            // converting.
            Assert.Equal("OK", Run.Client("", dir, "x").Trim());
            // The PDF lands beside the input, named with the extension folded into the name:
            // test.docx gives test_docx.pdf.
            Assert.Contains("Zenbetra Word test", Run.PdfText(Path.Combine(dir, "d:", "Temp", "test_docx.pdf")));
        }
    }
}
