/*
 * Enum selecting which slides PowerPoint exports; ExportAsFixedFormat defaults RangeType to
 * ppPrintAll (1) and PrintRange to null.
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

    [TypeIdentifierAttribute("91493440-5a91-11cf-8700-00aa0060263b", "Microsoft.Office.Interop.PowerPoint.PpPrintRangeType")]
    [Guid("F8FB4BD4-ECE4-4009-9FA6-AC93191315EB")]
    public enum PpPrintRangeType {
        /// <summary>
        /// Values cover 1 through 6 with no gaps but are declared out of numeric order, so compare
        /// members by name rather than by position.
        /// </summary>
        ppPrintAll = 1,
        ppPrintCurrent = 3,
        ppPrintNamedSlideShow = 5,
        ppPrintSection = 6,
        ppPrintSelection = 2,
        ppPrintSlideRange = 4,
    }
}
