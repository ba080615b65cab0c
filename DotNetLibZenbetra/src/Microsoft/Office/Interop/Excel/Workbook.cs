namespace Microsoft.Office.Interop.Excel
{
    #region Using Directives
    using System.Runtime.InteropServices;
    #endregion

    /// <summary>
    /// An open workbook, as Workbooks.Open returns it; all its members come from _Workbook.
    /// </summary>
    [ComImport]
    [Guid("000208DA-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface Workbook : _Workbook {
    }
}
