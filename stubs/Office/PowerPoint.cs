// STAND-IN for PowerPoint's application, presentations and presentation (see OfficeStandIn.cs).
using System.Collections.Generic;
using Microsoft.Office.Core;
using Microsoft.Office.StandIn;

namespace Microsoft.Office.Interop.PowerPoint
{
    public class ApplicationClass : OfficeComObject, Application
    {
        static ApplicationClass() { OfficeStandIn.Register(() => new ApplicationClass()); }

        private Presentations presentations;

        public Presentations Presentations { get { return presentations ?? (presentations = new PresentationsClass()); } }
        public void _VtblGap1_7() { }
        public string Name { get { return "Microsoft PowerPoint"; } }
        public void _VtblGap2_13() { }
        public void Quit() { }
    }

    public class PresentationsClass : OfficeComObject, Presentations
    {
        static PresentationsClass() { OfficeStandIn.Register(() => new PresentationsClass()); }

        private readonly List<Presentation> open = new List<Presentation>();

        public void _VtblGap1_8() { }

        public Presentation Open(string FileName, MsoTriState ReadOnly, MsoTriState Untitled, MsoTriState WithWindow)
        {
            PresentationClass presentation = new PresentationClass(OfficeStandIn.OpenFile(FileName), open);
            open.Add(presentation);
            return presentation;
        }
    }

    public class PresentationClass : OfficeComObject, Presentation
    {
        static PresentationClass() { OfficeStandIn.Register(() => new PresentationClass(null, null)); }

        private readonly string fileName;
        private readonly List<Presentation> presentations;

        // Fields are set only here: the runtime treats another stand-in object as a COM proxy.
        internal PresentationClass(string fileName, List<Presentation> presentations)
        {
            this.fileName = fileName;
            this.presentations = presentations;
        }

        public void _VtblGap1_40() { }
        public void _VtblGap2_67() { }
        public void Close() { presentations.Remove(this); }

        /// <summary>
        /// FixedFormatType and the print options are ignored: this stub always writes the whole
        /// presentation as PDF, while PowerPoint can also export XPS.
        /// </summary>
        public void ExportAsFixedFormat(string Path, PpFixedFormatType FixedFormatType, PpFixedFormatIntent Intent, MsoTriState FrameSlides, PpPrintHandoutOrder HandoutOrder, PpPrintOutputType OutputType, MsoTriState PrintHiddenSlides, PrintRange PrintRange, PpPrintRangeType RangeType, string SlideShowName, bool IncludeDocProperties, bool KeepIRMSettings, bool DocStructureTags, bool BitmapMissingFonts, bool UseISO19005_1, object ExternalExporter)
        {
            OfficeStandIn.ExportPdf(fileName, Path);
        }
    }
}
