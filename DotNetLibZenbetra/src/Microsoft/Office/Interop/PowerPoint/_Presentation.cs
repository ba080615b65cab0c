namespace Microsoft.Office.Interop.PowerPoint
{
    #region Using Directives
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    using Core = Microsoft.Office.Core;
    using PowerPoint = Microsoft.Office.Interop.PowerPoint;
    #endregion

    [ComImport()]
    [Guid("9149349D-5A91-11CF-8700-00AA0060263B")]
    [TypeIdentifier]
    public interface _Presentation {
        /// <summary>
        /// Reserves 40 vtable slots before Close; together with the 67 reserved at the next gap,
        /// these counts fix where Close and ExportAsFixedFormat are called.
        /// </summary>
        [SpecialName]
        void _VtblGap1_40();

        /// <summary>
        /// Close takes no arguments, unlike the Word and Excel Close methods in this set, which
        /// accept a save choice.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [DispIdAttribute(2039)]
        
        void Close();

        [SpecialName]
        void _VtblGap2_67();

        /// <summary>
        /// Only Path and FixedFormatType are required. For example, ExportAsFixedFormat(path,
        /// ppFixedFormatTypePDF) sends Intent screen (1), HandoutOrder vertical-first (1),
        /// OutputType slides (1), RangeType ppPrintAll (1), a null PrintRange, msoFalse for
        /// FrameSlides and PrintHiddenSlides, false for IncludeDocProperties and UseISO19005_1, and
        /// true for the other three flags, and it omits ExternalExporter.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [DispIdAttribute(2096)]
        void ExportAsFixedFormat(
        [In, MarshalAs(UnmanagedType.BStr)] 
            string Path, 
            [In] PpFixedFormatType FixedFormatType, 
            
            [In, Optional, DefaultParameterValue(PpFixedFormatIntent.ppFixedFormatIntentScreen)]
            PpFixedFormatIntent Intent,
            
            [In, Optional, DefaultParameterValue(Core.MsoTriState.msoFalse)]
            Core.MsoTriState FrameSlides, 
            
            [In, Optional, DefaultParameterValue(PpPrintHandoutOrder.ppPrintHandoutVerticalFirst)]
            PpPrintHandoutOrder HandoutOrder, 
            
            [In, Optional, DefaultParameterValue(PpPrintOutputType.ppPrintOutputSlides)]
            PpPrintOutputType OutputType, 
            
            [In, Optional, DefaultParameterValue(Core.MsoTriState.msoFalse)]
            Core.MsoTriState PrintHiddenSlides, 
            
            [In, Optional, DefaultParameterValue(null), MarshalAs(UnmanagedType.Interface)]
            PrintRange PrintRange, 
            
            [In, Optional, DefaultParameterValue(PpPrintRangeType.ppPrintAll)] 
            PpPrintRangeType RangeType, 
            
            [In, Optional, DefaultParameterValue(""), MarshalAs(UnmanagedType.BStr)]
            string SlideShowName, 
            
            [In, Optional, DefaultParameterValue(false)]
            bool IncludeDocProperties, 
            
            [In, Optional, DefaultParameterValue(true)]
            bool KeepIRMSettings, 
            
            [In, Optional, DefaultParameterValue(true)]
            bool DocStructureTags, 
            
            [In, Optional, DefaultParameterValue(true)]
            bool BitmapMissingFonts, 
            
            [In, Optional, DefaultParameterValue(false)]
            bool UseISO19005_1, 
            
            [In, Optional, MarshalAs(UnmanagedType.Struct)]
            object ExternalExporter);
    }
}
