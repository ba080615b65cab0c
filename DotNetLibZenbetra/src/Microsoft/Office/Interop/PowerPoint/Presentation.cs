namespace Microsoft.Office.Interop.PowerPoint
{
    #region Using Directives
    using System.Runtime.InteropServices;
    #endregion

    /// <summary>
    /// An open presentation, as Presentations.Open returns it; all its members come from
    /// _Presentation.
    /// </summary>
    [ComImport]
    [Guid("9149349D-5A91-11CF-8700-00AA0060263B")]
    [TypeIdentifier]
    public interface Presentation : _Presentation {
    }
}
