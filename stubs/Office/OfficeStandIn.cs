// STAND-IN: Microsoft Office (Word, Excel, PowerPoint) is a host program that can't be had here.
// The ApplicationClass of each application, and the documents, workbooks and presentations it
// hands out, are stood in for by the classes in this folder, compiled into the library. They
// do the conversion to PDF for real by handing the document to LibreOffice (soffice, headless).
// Their objects are COM objects to the runtime (they derive from a [ComImport] class), so the
// library's Marshal.ReleaseComObject / FinalReleaseComObject calls work on them.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Office.StandIn
{
    /// <summary>
    /// The [ComImport] base that makes every stand-in object a COM object to the runtime.
    /// </summary>
    [ComImport]
    [Guid("6E1A3F2B-0D58-4C4F-9E0E-3B1D2C7A9F10")]
    public class OfficeComObject
    {
    }

    internal static class OfficeStandIn
    {
        [DllImport("libc")] private static extern int dup(int fd);
        [DllImport("libc")] private static extern int dup2(int fd, int fd2);
        [DllImport("libc")] private static extern int open(string path, int flags);
        [DllImport("libc")] private static extern int close(int fd);
        [DllImport("libc")] private static extern int fflush(IntPtr stream);

        /// <summary>
        /// Called from the static constructor of each stand-in class: lets the runtime create the
        /// class without a COM server, then builds one throwaway instance while standard output
        /// points at /dev/null, since Mono writes a warning there on a [ComImport] base's first
        /// construction.
        /// </summary>
        public static void Register(Func<object> firstConstruction)
        {
            ExtensibleClassFactory.RegisterObjectCreationCallback(delegate (IntPtr outer) { return Marshal.GetIUnknownForObject(new object()); });
            Console.Out.Flush();
            int saved = dup(1);
            int devNull = open("/dev/null", 1);
            dup2(devNull, 1);
            close(devNull);
            try
            {
                firstConstruction();
            }
            finally
            {
                fflush(IntPtr.Zero);
                dup2(saved, 1);
                close(saved);
            }
        }

        /// <summary>
        /// Opening a document that does not exist fails as it does in Office. The file is opened
        /// rather than looked up, since Mono maps backslashes (MONO_IOMAP) when it opens a file.
        /// </summary>
        public static string OpenFile(string fileName)
        {
            using (File.OpenRead(fileName)) { }
            return fileName;
        }

        /// <summary>
        /// Converts the document to PDF with LibreOffice in a temporary folder of its own. Input
        /// and output are copied with .NET's file calls, so paths resolve as in the rest of the
        /// program.
        /// </summary>
        public static void ExportPdf(string inputFile, string outputFile)
        {
            string dir = Path.Combine(Path.GetTempPath(), "officestandin_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string source = Path.Combine(dir, "document" + Path.GetExtension(inputFile));
                File.Copy(inputFile, source);
                ProcessStartInfo start = new ProcessStartInfo("soffice",
                    "-env:UserInstallation=file://" + dir + "/profile --headless --convert-to pdf --outdir \"" + dir + "\" \"" + source + "\"");
                start.UseShellExecute = false;
                start.RedirectStandardOutput = true;
                start.RedirectStandardError = true;
                using (Process soffice = Process.Start(start))
                {
                    string output = soffice.StandardOutput.ReadToEnd() + soffice.StandardError.ReadToEnd();
                    soffice.WaitForExit();
                    string pdf = Path.Combine(dir, "document.pdf");
                    if (!File.Exists(pdf))
                        throw new COMException("Export do PDF selhal: " + output);
                    File.Copy(pdf, outputFile, true);
                }
            }
            finally
            {
                try { Directory.Delete(dir, true); } catch (Exception) { }
            }
        }
    }
}
