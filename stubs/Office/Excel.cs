// STAND-IN for Excel's application, workbooks and workbook (see OfficeStandIn.cs).
using System.Collections.Generic;
using Microsoft.Office.StandIn;

namespace Microsoft.Office.Interop.Excel
{
    public class ApplicationClass : OfficeComObject, Application
    {
        static ApplicationClass() { OfficeStandIn.Register(() => new ApplicationClass()); }

        private Workbooks workbooks;

        public Application Application { get { return this; } }
        public bool Visible { get; set; }
        public Workbooks Workbooks { get { return workbooks ?? (workbooks = new WorkbooksClass()); } }
        public void Quit() { }
    }

    public class WorkbooksClass : OfficeComObject, Workbooks
    {
        static WorkbooksClass() { OfficeStandIn.Register(() => new WorkbooksClass()); }

        private readonly List<Workbook> open = new List<Workbook>();

        public void Close() { open.Clear(); }

        public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password, object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable, object Notify, object Converter, object AddToMru, object Local, object CorruptLoad)
        {
            WorkbookClass workbook = new WorkbookClass(OfficeStandIn.OpenFile(Filename), open);
            open.Add(workbook);
            return workbook;
        }
    }

    public class WorkbookClass : OfficeComObject, Workbook
    {
        static WorkbookClass() { OfficeStandIn.Register(() => new WorkbookClass(null, null)); }

        private readonly string fileName;
        private readonly List<Workbook> workbooks;

        // Fields are set only here: the runtime treats another stand-in object as a COM proxy.
        internal WorkbookClass(string fileName, List<Workbook> workbooks)
        {
            this.fileName = fileName;
            this.workbooks = workbooks;
        }

        public void _VtblGap1_20() { }
        public void _VtblGap2_216() { }
        public void Close(object SaveChanges, object Filename, object RouteWorkbook) { workbooks.Remove(this); }

        /// <summary>
        /// Type is ignored: this stub always writes PDF, while Excel can also export XPS.
        /// </summary>
        public void ExportAsFixedFormat(XlFixedFormatType Type, object Filename, object Quality, object IncludeDocProperties, object IgnorePrintAreas, object From, object To, object OpenAfterPublish, object FixedFormatExtClassPtr)
        {
            OfficeStandIn.ExportPdf(fileName, (string)Filename);
        }
    }
}
