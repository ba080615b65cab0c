namespace Microsoft.Office.Interop.Excel
{
    #region Using Directives
    using System.Runtime.InteropServices;
    #endregion

    /// <summary>
    /// The interface that Excel's ApplicationClass hands out; all its members come from
    /// _Application.
    /// </summary>
    [ComImport]
    [Guid("000208D5-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface Application : _Application {
    }
}
