/*
 * Declares an embedded COM interface that stands for Excel's Workbooks collection and is matched
 * to it by GUID through TypeIdentifier. A caller gets it from _Application.Workbooks, opens a file
 * with Open to get a Workbook, and ends with Close, which closes the whole collection. Each member
 * carries Excel's dispatch id and tells the runtime where to add a locale id to the call.
 */
namespace Microsoft.Office.Interop.Excel
{
    #region Using Directives
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    using Excel = Microsoft.Office.Interop.Excel;
    #endregion

    /// <summary>
    /// Excel's collection of open workbooks, with only Open and Close. Close closes every
    /// workbook in the collection.
    /// </summary>
    [ComImport]
    [Guid("000208DB-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface Workbooks {
        /// <summary>
        /// LCIDConversion(0) makes the runtime pass the calling thread's culture as a locale id in
        /// the first unmanaged argument, and since Close has no managed arguments, that id is its
        /// only one. On Open, index 15 places the locale id after all fifteen declared arguments,
        /// right behind CorruptLoad.
        /// </summary>
        [DispIdAttribute(277)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [LCIDConversionAttribute(0)]
        void Close();

        /// <summary>
        /// Only Filename is required; the other arguments are optional VARIANTs, passed by
        /// position.
        /// </summary>
        [DispIdAttribute(1923)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [LCIDConversionAttribute(15)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Excel.Workbook Open(
            [In, MarshalAs(UnmanagedType.BStr)]
            string Filename,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object UpdateLinks,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object ReadOnly,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object Format,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object Password,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object WriteResPassword,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object IgnoreReadOnlyRecommended,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object Origin,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object Delimiter,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object Editable,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object Notify,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object Converter,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object AddToMru,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object Local,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object CorruptLoad);
    }
}
