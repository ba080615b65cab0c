/*
 * Enum of PowerPoint output layouts used by _Presentation.ExportAsFixedFormat, whose OutputType
 * defaults to ppPrintOutputSlides (1).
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

    [TypeIdentifierAttribute("91493440-5a91-11cf-8700-00aa0060263b", "Microsoft.Office.Interop.PowerPoint.PpPrintOutputType")]
    [Guid("8D624138-9944-443C-8BE1-EB10E90DD8C6")]
    public enum PpPrintOutputType {
        /// <summary>
        /// Members are listed alphabetically, not by value: SixSlideHandouts is 4 while
        /// OneSlideHandouts is 10. Only the integer reaches COM, so each value must be kept as
        /// written.
        /// </summary>
        ppPrintOutputBuildSlides = 7,
        ppPrintOutputFourSlideHandouts = 8,
        ppPrintOutputNineSlideHandouts = 9,
        ppPrintOutputNotesPages = 5,
        ppPrintOutputOneSlideHandouts = 10,
        ppPrintOutputOutline = 6,
        ppPrintOutputSixSlideHandouts = 4,
        ppPrintOutputSlides = 1,
        ppPrintOutputThreeSlideHandouts = 3,
        ppPrintOutputTwoSlideHandouts = 2,
    }
}
