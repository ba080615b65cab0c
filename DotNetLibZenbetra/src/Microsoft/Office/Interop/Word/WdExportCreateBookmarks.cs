/*
 * Enum choosing which bookmarks Word's fixed-format export creates; ExportAsFixedFormat defaults
 * CreateBookmarks to wdExportCreateNoBookmarks (0).
 */
namespace Microsoft.Office.Interop.Word
{
    #region Using Directives
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    using Core = Microsoft.Office.Core;
    using Word = Microsoft.Office.Interop.Word;
    #endregion

    [TypeIdentifierAttribute("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.WdExportCreateBookmarks")]
    [Guid("42A64EC8-BC68-3DBC-8BF0-58A8CBA4AB3E")]
    public enum WdExportCreateBookmarks {
        /// <summary>
        /// Heading bookmarks are 1 and Word bookmarks are 2; only these integers reach COM.
        /// </summary>
        wdExportCreateHeadingBookmarks = 1,
        wdExportCreateNoBookmarks = 0,
        wdExportCreateWordBookmarks = 2,
    }
}
