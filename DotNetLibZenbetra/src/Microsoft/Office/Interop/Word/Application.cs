namespace Microsoft.Office.Interop.Word
{
    #region Using Directives
    using System.Runtime.InteropServices;
    #endregion

    /// <summary>
    /// The interface that Word's ApplicationClass hands out; all its members come from
    /// _Application.
    /// </summary>
    [ComImport]
    [Guid("00020970-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface Application : _Application {
    }
}
