/*
 * Enum of export intents for PowerPoint fixed-format output. TypeIdentifier makes the runtime
 * treat it as equivalent to the same-named type from the given type library scope.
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

    [TypeIdentifierAttribute("91493440-5a91-11cf-8700-00aa0060263b", "Microsoft.Office.Interop.PowerPoint.PpFixedFormatIntent")]
    [Guid("2CF9706B-E805-4EF6-BA87-7B7EBBD43D42")]
    public enum PpFixedFormatIntent {
        ppFixedFormatIntentPrint = 2,
        ppFixedFormatIntentScreen = 1,
    }
}
