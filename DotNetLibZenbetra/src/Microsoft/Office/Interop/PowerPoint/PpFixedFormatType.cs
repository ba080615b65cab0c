/*
 * Enum choosing the file kind for PowerPoint fixed-format export, passed as the required
 * FixedFormatType of _Presentation.ExportAsFixedFormat; for example, ppFixedFormatTypePDF sends
 * the integer 2.
 */
namespace Microsoft.Office.Interop.PowerPoint
{
    #region Using Directives
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    using PowerPoint = Microsoft.Office.Interop.PowerPoint;
    #endregion

    [TypeIdentifierAttribute("91493440-5a91-11cf-8700-00aa0060263b", "Microsoft.Office.Interop.PowerPoint.PpFixedFormatType")]
    [Guid("CD470FBB-4284-4670-87E5-F315EF63D556")]
    public enum PpFixedFormatType {
        ppFixedFormatTypePDF = 2,
        ppFixedFormatTypeXPS = 1,
    }
}
