/*
 * Declares the part of Excel's application object that the library uses, which Application
 * inherits: Workbooks leads to the open workbooks, Visible shows or hides Excel's window, and Quit
 * asks Excel to end.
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
    /// Excel application interface, with only the members that the library calls. Application
    /// returns the application itself, as Excel's object model does for every object.
    /// </summary>
    [ComImport]
    [Guid("000208D5-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface _Application {
        [DispIdAttribute(148)]
        Excel.Application Application {
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [DispIdAttribute(148)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// Quit has no LCIDConversion, so unlike Workbooks.Close it is called without a locale
        /// argument.
        /// </summary>
        [DispIdAttribute(302)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void Quit();

        /// <summary>
        /// The bool crosses to COM as a VARIANT_BOOL, which the runtime converts both ways; the
        /// same dispatch id 558 sits on the property and on each accessor.
        /// </summary>
        [DispIdAttribute(558)]
        bool Visible {
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [DispIdAttribute(558)]
            get;
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [DispIdAttribute(558)]
            [param: In]
            set;
        }

        [DispIdAttribute(572)]
        Excel.Workbooks Workbooks {
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [DispIdAttribute(572)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
