/*
 * Declares PowerPoint's presentations collection interface with only Open, which turns a file path
 * into a Presentation; the gap method keeps Open at its vtable slot.
 */
namespace Microsoft.Office.Interop.PowerPoint
{
    #region Using Directives
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    using System.Reflection;
    using Core = Microsoft.Office.Core;

    #endregion

    [ComImport]
    [Guid("91493462-5A91-11CF-8700-00AA0060263B")]
    [TypeIdentifier]
    [DefaultMember("Item")]
    public interface Presentations : Collection {
        [SpecialName]
        void _VtblGap1_8();

        /// <summary>
        /// The three MsoTriState arguments have C# defaults, so Open(path) sends msoFalse for
        /// ReadOnly, msoFalse for Untitled and msoTrue for WithWindow.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [DispIdAttribute(2005)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Presentation Open(
            [In, MarshalAs(UnmanagedType.BStr)] 
            string FileName,
            
            [In]
            Core.MsoTriState ReadOnly = Core.MsoTriState.msoFalse, 
            
            [In]
            Core.MsoTriState Untitled = Core.MsoTriState.msoFalse, 
            
            [In]
            Core.MsoTriState WithWindow = Core.MsoTriState.msoTrue);
    }
}
