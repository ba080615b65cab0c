// STAND-IN for Word's application, documents and document (see OfficeStandIn.cs).
using System.Collections;
using System.Collections.Generic;
using Microsoft.Office.StandIn;

namespace Microsoft.Office.Interop.Word
{
    public class ApplicationClass : OfficeComObject, Application
    {
        static ApplicationClass() { OfficeStandIn.Register(() => new ApplicationClass()); }

        private Documents documents;

        public void _VtblGap1_3() { }
        public void _VtblGap2_108() { }
        public string Name { get { return "Microsoft Word"; } }
        public Documents Documents { get { return documents ?? (documents = new DocumentsClass()); } }
        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument) { }
    }

    public class DocumentsClass : OfficeComObject, Documents
    {
        static DocumentsClass() { OfficeStandIn.Register(() => new DocumentsClass()); }

        private readonly List<Document> open = new List<Document>();

        public void _VtblGap1_15() { }
        public IEnumerator GetEnumerator() { return open.GetEnumerator(); }

        public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles, ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument, ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible, ref object OpenAndRepair, ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform)
        {
            DocumentClass document = new DocumentClass(OfficeStandIn.OpenFile((string)FileName), open);
            open.Add(document);
            return document;
        }
    }

    public class DocumentClass : OfficeComObject, Document
    {
        static DocumentClass() { OfficeStandIn.Register(() => new DocumentClass(null, null)); }

        private readonly string fileName;
        private readonly List<Document> documents;

        // Fields are set only here: the runtime treats another stand-in object as a COM proxy.
        internal DocumentClass(string fileName, List<Document> documents)
        {
            this.fileName = fileName;
            this.documents = documents;
        }

        public string Name { get { return System.IO.Path.GetFileName(fileName); } }
        public void _VtblGap1_159() { }
        public void _VtblGap2_249() { }
        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument) { documents.Remove(this); }

        /// <summary>
        /// ExportFormat, Range and the other options are ignored: this stub always writes the whole
        /// document as PDF, while Word can also write XPS.
        /// </summary>
        public void ExportAsFixedFormat(string OutputFileName, WdExportFormat ExportFormat, bool OpenAfterExport, WdExportOptimizeFor OptimizeFor, WdExportRange Range, int From, int To, WdExportItem Item, bool IncludeDocProps, bool KeepIRM, WdExportCreateBookmarks CreateBookmarks, bool DocStructureTags, bool BitmapMissingFonts, bool UseISO19005_1, ref object FixedFormatExtClassPtr)
        {
            OfficeStandIn.ExportPdf(fileName, OutputFileName);
        }
    }
}
