namespace Microsoft.Office.Interop.Excel
{
    #region Using Directives
    using System.Runtime.InteropServices;
    #endregion

    /// <summary>
    /// PDF is 0 here, unlike Word (17) and PowerPoint (2).
    /// </summary>
    [TypeIdentifierAttribute("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.XlFixedFormatType")]
    public enum XlFixedFormatType {
        xlTypePDF = 0,
        xlTypeXPS = 1,
    }
}
