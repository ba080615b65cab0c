namespace Microsoft.Office.Interop.PowerPoint
{
    #region Using Directives
    using System.Runtime.InteropServices;
    #endregion

    /// <summary>
    /// The interface that PowerPoint's ApplicationClass hands out; all its members come from
    /// _Application.
    /// </summary>
    [ComImport]
    [Guid("91493442-5A91-11CF-8700-00AA0060263B")]
    [TypeIdentifier]
    public interface Application : _Application {
    }
}
