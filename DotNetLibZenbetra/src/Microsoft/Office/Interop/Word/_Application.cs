/*
 * Declares the part of Word's application interface used here: the application name, the documents
 * collection and Quit. Two gap methods pad the vtable so each member is called at its COM slot.
 */
namespace Microsoft.Office.Interop.Word
{
    #region Using Directives
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    using System.Reflection;
    using Word = Microsoft.Office.Interop.Word;
    #endregion

    [ComImport]
    [Guid("00020970-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    [DefaultMember("Name")]
    public interface _Application {
        [SpecialName]
        void _VtblGap1_3();

        [DispIdAttribute(0)]
        string Name {
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [DispIdAttribute(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// Documents directly follows Name, so swapping the two properties would make each call the
        /// other's getter slot.
        /// </summary>
        [DispIdAttribute(6)]
        Word.Documents Documents {
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [DispIdAttribute(6)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [SpecialName]
        void _VtblGap2_108();

        /// <summary>
        /// All three arguments are optional. Quit(SaveChanges: WdSaveOptions.wdDoNotSaveChanges)
        /// boxes 0 and omits the other two. Its dispatch id 1105 equals _Document.Close's, which is
        /// allowed because dispatch ids are scoped per interface.
        /// </summary>
        [DispIdAttribute(1105)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void Quit(
            [In, Optional, MarshalAs(UnmanagedType.Struct)] 
            ref object SaveChanges, 
           
            [In, Optional, MarshalAs(UnmanagedType.Struct)] 
            ref object OriginalFormat, 
            
            [In, Optional, MarshalAs(UnmanagedType.Struct)] 
            ref object RouteDocument);
    }
}
