namespace Microsoft.Office.Interop.Word
{
    #region Using Directives
    using System.Runtime.InteropServices;
    #endregion

    /// <summary>
    /// An open Word document, as Documents.Open returns it; all its members come from _Document.
    /// </summary>
    [ComImport]
    [Guid("0002096B-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface Document : _Document {
    }
}
