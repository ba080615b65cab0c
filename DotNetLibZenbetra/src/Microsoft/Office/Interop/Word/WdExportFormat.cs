/*
 * Enum of Word fixed-format targets, passed as the required ExportFormat of
 * _Document.ExportAsFixedFormat. The values 17 and 18 are sent as they are, so they must not be
 * renumbered from zero.
 */
namespace Microsoft.Office.Interop.Word
{
    #region Using Directives
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    using Core = Microsoft.Office.Core;
    using Word = Microsoft.Office.Interop.Word;
    #endregion

    [TypeIdentifierAttribute("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.WdExportFormat")]
    [Guid("5D7E6F43-3E57-353C-95E1-52E9783BE2BE")]
    public enum WdExportFormat {
        wdExportFormatPDF = 17,
        wdExportFormatXPS = 18,
    }
}
