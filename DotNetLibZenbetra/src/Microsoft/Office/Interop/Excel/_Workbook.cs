/*
 * Declares the part of Excel's workbook COM interface used to close a workbook and export it to a
 * fixed format. The gap methods pad the vtable so that each real method is called at its COM
 * offset.
 */
namespace Microsoft.Office.Interop.Excel
{
    #region Using Directives
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    using Excel = Microsoft.Office.Interop.Excel;
    #endregion

    [ComImport]
    [Guid("000208DA-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface _Workbook {
        /// <summary>
        /// Reserves 20 vtable slots ahead of Close; changing this count or the declaration order
        /// shifts every later method onto the wrong slot.
        /// </summary>
        [SpecialName]
        void _VtblGap1_20();

        /// <summary>
        /// The LCID conversion attribute makes the marshaler insert a locale id as unmanaged
        /// argument index 3, after the three VARIANT parameters.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [DispIdAttribute(277)]
        [LCIDConversionAttribute(3)]
        void Close(
            [In, Optional, MarshalAs(UnmanagedType.Struct)] 
            object SaveChanges, 
             
            [In, Optional, MarshalAs(UnmanagedType.Struct)]
            object Filename, 
             
            [In, Optional, MarshalAs(UnmanagedType.Struct)]
            object RouteWorkbook);

        [SpecialName]
        void _VtblGap2_216();

        /// <summary>
        /// Type is the only required argument, and every other argument is an optional VARIANT. For
        /// example, passing only a type and a filename leaves Quality, From and To omitted.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [DispIdAttribute(2493)]
        void ExportAsFixedFormat(
            [In] XlFixedFormatType Type, 
            [In, Optional, MarshalAs(UnmanagedType.Struct)]
            object Filename, 
            [In, Optional, MarshalAs(UnmanagedType.Struct)]
            object Quality, 
            [In, Optional, MarshalAs(UnmanagedType.Struct)]
            object IncludeDocProperties, 
            [In, Optional, MarshalAs(UnmanagedType.Struct)]
            object IgnorePrintAreas, 
            [In, Optional, MarshalAs(UnmanagedType.Struct)]
            object From, 
            [In, Optional, MarshalAs(UnmanagedType.Struct)]
            object To, 
            [In, Optional, MarshalAs(UnmanagedType.Struct)]
            object OpenAfterPublish, 
            [In, Optional, MarshalAs(UnmanagedType.Struct)]
            object FixedFormatExtClassPtr);
    }
}
