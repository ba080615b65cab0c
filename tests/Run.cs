/*
 * Runs the built .exe files under mono from the test output folder, makes unique scratch folders
 * under the temp folder, and reads back QR codes and PDF text. Program waits for the program to
 * end and returns all its output, while StandIn leaves the process running for the caller to talk
 * to and stop.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using Xunit;

namespace DotNetLibZenbetra.Tests
{
    /// <summary>
    /// Starts programs the way a user does (mono, MONO_IOMAP=all) and reads what they leave.
    /// </summary>
    static class Run
    {
        public static string Dir(string name)
        {
            // A fresh GUID in each name keeps tests from sharing a folder.
            string dir = Path.Combine(Path.GetTempPath(), "zenbetra_tests", name + "_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string Data(string file) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", file);

        public static string Program(string exe, string args, string workDir = null, string input = null)
        {
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + "\" " + args)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true,
                WorkingDirectory = workDir ?? AppDomain.CurrentDomain.BaseDirectory,
            };
            // MONO_IOMAP=all lets Mono resolve Windows-style paths, with backslashes or a
            // different letter case, on this file system.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(start))
            {
                process.StandardInput.Write(input ?? "");
                // Closing standard input gives the program end of file; output is read to the end
                // before WaitForExit, so a full pipe cannot stall the child.
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        /// <summary>
        /// Starts a stand-in the way a user does and waits until it says it is ready; its
        /// standard input and output stay open for the test.
        /// </summary>
        public static Process StandIn(string exe, string args)
        {
            var process = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + "\" " + args)
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true,
            });
            // Blocks until the first output line, which must be ready, so the program is listening
            // before the test goes on.
            Assert.Equal("ready", process.StandardOutput.ReadLine());
            return process;
        }

        public static string Client(string args, string workDir = null, string input = null) => Program("DotNetMailerTestClient.exe", args, workDir, input);

        public static string QrText(string jpeg)
        {
            using (var bitmap = (Bitmap)Image.FromFile(jpeg))
                return new ZXing.BarcodeReader().Decode(bitmap)?.Text;
        }

        public static string PdfText(string pdf)
        {
            // The - argument makes pdftotext print the text to standard output.
            var start = new ProcessStartInfo("pdftotext", "\"" + pdf + "\" -") { UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = Process.Start(start))
                return process.StandardOutput.ReadToEnd();
        }
    }
}
