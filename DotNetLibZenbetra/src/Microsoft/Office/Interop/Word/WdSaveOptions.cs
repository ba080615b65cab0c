/*
 * Enum of Word save choices with the values 0, -1 and -2. A member can be boxed into the
 * SaveChanges VARIANT of _Document.Close or _Application.Quit.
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
        "Microsoft.Office.Interop.Word.WdSaveOptions")]
    [Guid("E1B4A968-3072-3060-B6B7-1A1356D45CA2")]
    public enum WdSaveOptions {
        wdDoNotSaveChanges = 0,
        wdPromptToSaveChanges = -2,
        wdSaveChanges = -1,
    }
}
