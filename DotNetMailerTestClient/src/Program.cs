/*
 * Sends one command-line flag to a single call in DLL.DotNetLibZenbetra and prints that call's
 * result to the console. The first argument picks the operation. Each branch checks the exact
 * argument count before passing the rest along by position. A wrong count prints a usage hint, and
 * an unknown flag prints nothing.
 */
using System;

namespace DotNetMailerTestClient {
    class Program {
        static void Main(string[] args) {
            // With no arguments, a fixed Word file is converted, and the program waits for a key
            // before it exits.
            if (args.Length<1) {
                Console.WriteLine(DLL.DotNetLibZenbetra.ConvertWordToPdf(@"d:\Temp\test.docx", @"d:\Temp\test_docx.pdf"));
                Console.ReadKey();
                return;
            }

            if (args[0] == "-test") {
                Console.WriteLine(DLL.DotNetLibZenbetra.TestDll());
            } else if (args[0] == "-mail") {
                // Twenty entries means the flag plus 19 values. A port that won't parse falls back
                // to 25, while the boolean and integer conversions throw on bad text.
                if (args.Length == 20) {
                    int port; if (!int.TryParse(args[2], out port)) port = 25;
                    Console.WriteLine(DLL.DotNetLibZenbetra.SendMail(false, args[1], port, Convert.ToBoolean(args[3]), Convert.ToInt32(args[4]), args[5], args[6], args[7], args[8], args[9], args[10], args[11], args[12], args[13], args[14], args[15], args[16], args[17], Convert.ToBoolean(args[18]), Convert.ToBoolean(args[19])));
                } else Console.WriteLine("Expected 19 arguments!");
            } else if (args[0] == "-qr") {
                if (args.Length == 4) {
                    // A size that isn't a number, such as "big", becomes 200.
                    int size; if (!int.TryParse(args[2], out size)) size = 200;
                    Console.WriteLine(DLL.DotNetLibZenbetra.GenerateQRCode(args[1], size, args[3]));
                } else Console.WriteLine("Expected 3 arguments! (-qr textToConvert outputPNGFFileSize outputPNGFilePath)");
            } else if (args[0] == "-pdf") {
                if (args.Length == 4) {
                    // A kind other than doc, xls or ppt prints nothing.
                    if (args[1] == "doc") {
                        Console.WriteLine(DLL.DotNetLibZenbetra.ConvertWordToPdf(args[2], args[3]));
                    } else if (args[1] == "xls") {
                        Console.WriteLine(DLL.DotNetLibZenbetra.ConvertExcelToPdf(args[2], args[3]));
                    } else if (args[1] == "ppt") {
                        Console.WriteLine(DLL.DotNetLibZenbetra.ConvertPowerPointToPdf(args[2], args[3]));
                    }
                } else Console.WriteLine("Expected 3 arguments! (-pdf doc/xls/ppt docIn pdfOut");
            } else if (args[0] == "-isEmail") {
                if (args.Length == 2) {
                    Console.WriteLine(DLL.DotNetLibZenbetra.IsValidEmail(args[1]));
                } else Console.WriteLine("Expected 1 argument! (-isEmail address)");

            }
        }
    }
}
