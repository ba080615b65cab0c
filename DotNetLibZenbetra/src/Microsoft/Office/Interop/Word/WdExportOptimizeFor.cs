/*
 * Enum for Word export optimization, where print is 0 and on-screen is 1. This makes the
 * wdExportOptimizeForPrint default in ExportAsFixedFormat the zero value, unlike PowerPoint's
 * screen-intent default of 1.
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
        "Microsoft.Office.Interop.Word.WdExportOptimizeFor")]
    [Guid("147553BC-4DC5-3681-A445-D1C4BEA414AD")]
    public enum WdExportOptimizeFor {
        wdExportOptimizeForOnScreen = 1,
        wdExportOptimizeForPrint = 0,
    }
}
