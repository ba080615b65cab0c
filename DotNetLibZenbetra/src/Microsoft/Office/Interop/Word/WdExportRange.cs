/*
 * Enum selecting how much of a Word document is exported; wdExportFromTo is 3. ExportAsFixedFormat
 * defaults to wdExportAllDocument (0) while still sending From and To as 1.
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

    [TypeIdentifierAttribute("00020905-0000-0000-c000-000000000046", 
        "Microsoft.Office.Interop.Word.WdExportRange")]
    [Guid("20D65698-7CDC-3A68-A83D-D52A76FEA1A4")]
    public enum WdExportRange {
        wdExportAllDocument = 0,
        wdExportCurrentPage = 2,
        wdExportFromTo = 3,
        wdExportSelection = 1,
    }
}
