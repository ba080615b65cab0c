/*
 * Declares the part of PowerPoint's application interface used here: the presentations collection,
 * the application name and Quit. Gap methods hold each member at its vtable slot.
 */
namespace Microsoft.Office.Interop.PowerPoint
{
    #region Using Directives
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    using System.Reflection;
    using PowerPoint = Microsoft.Office.Interop.PowerPoint;
    #endregion

    [ComImport]
    [Guid("91493442-5A91-11CF-8700-00AA0060263B")]
    [TypeIdentifier]
    [DefaultMember("Name")]
    public interface _Application {
        /// <summary>
        /// Declaration order sets vtable position, so this getter must stay ahead of the seven-slot
        /// gap; moving it would call a different COM method.
        /// </summary>
        [DispIdAttribute(2001)]
        PowerPoint.Presentations Presentations {
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [DispIdAttribute(2001)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [SpecialName]
        void _VtblGap1_7();

        /// <summary>
        /// Dispatch id 0 and DefaultMember("Name") both mark Name as the default member for
        /// late-bound callers.
        /// </summary>
        [DispIdAttribute(0)]
        string Name {
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [DispIdAttribute(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [SpecialName]
        void _VtblGap2_13();

        [DispIdAttribute(2021)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void Quit();
    }
}
