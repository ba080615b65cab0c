namespace Microsoft.Office.Interop.PowerPoint
{
    #region Using Directives
    using System.Runtime.InteropServices;
    #endregion

    /// <summary>
    /// Base of PowerPoint's collections. None of its members is called here, so it declares none;
    /// Presentations' own gap follows it.
    /// </summary>
    [ComImport]
    [Guid("91493450-5A91-11CF-8700-00AA0060263B")]
    [TypeIdentifier]
    public interface Collection {
    }
}
