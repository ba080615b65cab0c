/*
 * Declares a two-value enum for choosing whether Excel saves or discards changes; only each
 * member's integer crosses to COM, so the numbers must stay as written.
 */
namespace Microsoft.Office.Interop.Excel
{
    #region Using Directives
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    using Excel = Microsoft.Office.Interop.Excel;
    #endregion

    [TypeIdentifierAttribute("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.XlSaveAction")]
    public enum XlSaveAction {
        xlDoNotSaveChanges = 2,
        xlSaveChanges = 1,
    }
}
