/*
 * Declares the Word document members needed to read a document's name, close it and export it to
 * PDF or XPS. Gap methods reserve 159 and 249 vtable slots so that Close and ExportAsFixedFormat
 * reach their COM offsets.
 */
namespace Microsoft.Office.Interop.Word
{
    #region Using Directives
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    using System.Reflection;
    using Core = Microsoft.Office.Core;
    using Word = Microsoft.Office.Interop.Word;
    #endregion

    [ComImport]
    [Guid("0002096B-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    [DefaultMember("Name")]
    public interface _Document {
        /// <summary>
        /// Name must stay first in declaration order; its dispatch id 0 matches the DefaultMember
        /// attribute, which makes it the default member for late-bound access.
        /// </summary>
        [DispIdAttribute(0)]
        string Name {
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [DispIdAttribute(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [SpecialName]
        void _VtblGap1_159();

        /// <summary>
        /// All three arguments are optional by-reference VARIANTs, and SaveChanges can carry a
        /// boxed WdSaveOptions value such as wdDoNotSaveChanges (0).
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [DispIdAttribute(1105)]
        void Close(
            [In, Optional, MarshalAs(UnmanagedType.Struct)] 
            ref object SaveChanges, 
            
            [In, Optional, MarshalAs(UnmanagedType.Struct)] 
            ref object OriginalFormat, 
            
            [In, Optional, MarshalAs(UnmanagedType.Struct)] 
            ref object RouteDocument);

        [SpecialName]
        void _VtblGap2_249();

        /// <summary>
        /// Only OutputFileName and ExportFormat are required. ExportAsFixedFormat(path,
        /// wdExportFormatPDF) sends OpenAfterExport false, OptimizeFor print (0), Range all
        /// document (0), From and To as 1, Item content (0), IncludeDocProps false, KeepIRM true,
        /// CreateBookmarks none (0), DocStructureTags and BitmapMissingFonts true, and
        /// UseISO19005_1 false. It omits FixedFormatExtClassPtr, whose ref keyword can be dropped
        /// at the call.
        /// </summary>
        [DispIdAttribute(552)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void ExportAsFixedFormat(
            [In, MarshalAs(UnmanagedType.BStr)] 
            string OutputFileName, 
            [In] WdExportFormat ExportFormat, 
            
            [In, Optional, DefaultParameterValue(false)]
            bool OpenAfterExport, 
            
            [In, Optional, DefaultParameterValue(WdExportOptimizeFor.wdExportOptimizeForPrint)] 
            WdExportOptimizeFor OptimizeFor, 
            
            [In, Optional, DefaultParameterValue(WdExportRange.wdExportAllDocument)] 
            WdExportRange Range, 
            
            [In, Optional, DefaultParameterValue(1)] 
            int From, 
            
            [In, Optional, DefaultParameterValue(1)] 
            int To, 
            
            [In, Optional, DefaultParameterValue(WdExportItem.wdExportDocumentContent)] 
            WdExportItem Item, 
            
            [In, Optional, DefaultParameterValue(false)]
            bool IncludeDocProps, 
            
            [In, Optional, DefaultParameterValue(true)]
            bool KeepIRM, 
            
            [In, Optional, DefaultParameterValue(WdExportCreateBookmarks.wdExportCreateNoBookmarks)] 
            WdExportCreateBookmarks CreateBookmarks, 
            
            [In, Optional, DefaultParameterValue(true)]
            bool DocStructureTags, 
            
            [In, Optional, DefaultParameterValue(true)]
            bool BitmapMissingFonts, 
            
            [In, Optional, DefaultParameterValue(false)]
            bool UseISO19005_1, 
            
            [In, Optional, MarshalAs(UnmanagedType.Struct)] 
            ref object FixedFormatExtClassPtr);
    }
}
