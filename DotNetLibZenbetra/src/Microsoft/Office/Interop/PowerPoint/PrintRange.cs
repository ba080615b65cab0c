namespace Microsoft.Office.Interop.PowerPoint
{
    #region Using Directives
    using System.Runtime.InteropServices;
    #endregion

    /// <summary>
    /// A slide range for printing or export. It is only passed as null here, so it declares no
    /// members.
    /// </summary>
    [ComImport]
    [Guid("9149345D-5A91-11CF-8700-00AA0060263B")]
    [TypeIdentifier]
    public interface PrintRange {
    }
}
