/*
 * Enum for what Word exports, content alone or with markup; ExportAsFixedFormat defaults to
 * wdExportDocumentContent (0). The jump to 7 must be kept, because COM reads the integer.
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
        "Microsoft.Office.Interop.Word.WdExportItem")]
    [Guid("D67854FC-9A45-33F6-A4D3-DC0002A53CE9")]
    public enum WdExportItem {
        wdExportDocumentContent = 0,
        wdExportDocumentWithMarkup = 7,
    }
}
