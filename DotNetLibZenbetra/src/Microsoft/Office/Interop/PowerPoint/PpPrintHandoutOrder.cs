/*
 * Enum for the order of slides on a handout page in PowerPoint export. ppPrintHandoutVerticalFirst
 * (1) is what ExportAsFixedFormat sends when HandoutOrder is omitted.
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

    [TypeIdentifierAttribute("91493440-5a91-11cf-8700-00aa0060263b", "Microsoft.Office.Interop.PowerPoint.PpPrintHandoutOrder")]
    [Guid("D3A902F8-8526-4DDB-A72E-218C989128DB")]
    public enum PpPrintHandoutOrder {
        ppPrintHandoutHorizontalFirst = 2,
        ppPrintHandoutVerticalFirst = 1,
    }
}
