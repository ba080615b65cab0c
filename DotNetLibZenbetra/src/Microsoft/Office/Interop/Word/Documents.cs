/*
 * Declares Word's documents collection interface with only Open, which returns a Document. Every
 * argument is a by-reference VARIANT, and one gap method keeps Open at its vtable slot.
 */
namespace Microsoft.Office.Interop.Word
{
    #region Using Directives
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    using System.Reflection;
    using Core = Microsoft.Office.Core;
    using Word = Microsoft.Office.Interop.Word;
    #endregion

    [ComImport]
    [Guid("0002096C-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    [DefaultMember("Item")]
    public interface Documents : System.Collections.IEnumerable {
        /// <summary>
        /// Reserves 15 vtable slots before Open; Open's position depends on this count staying
        /// exact.
        /// </summary>
        [SpecialName]
        void _VtblGap1_15();

        /// <summary>
        /// FileName is the only required argument. Because the interface is a COM import, C# lets
        /// callers drop the ref keyword and omit the optional arguments, so Open(path) compiles
        /// with a plain string. Each parameter is typed object and marshaled as a VARIANT, so a
        /// path string or a boxed bool for ReadOnly both fit. The compiler accepts any object here,
        /// so a value of the wrong type is not caught at compile time.
        /// </summary>
        [DispIdAttribute(19)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Document Open(
            [In, MarshalAs(UnmanagedType.Struct)] 
            ref object FileName, 
            
            [In, Optional, MarshalAs(UnmanagedType.Struct)] 
            ref object ConfirmConversions, 
            
            [In, Optional, MarshalAs(UnmanagedType.Struct)] 
            ref object ReadOnly, 
            
            [In, Optional, MarshalAs(UnmanagedType.Struct)] 
            ref object AddToRecentFiles, 
            
            [In, Optional, MarshalAs(UnmanagedType.Struct)] 
            ref object PasswordDocument, 
            
            [In, Optional, MarshalAs(UnmanagedType.Struct)] 
            ref object PasswordTemplate, 
            
            [In, Optional, MarshalAs(UnmanagedType.Struct)] 
            ref object Revert, 
            
            [In, Optional, MarshalAs(UnmanagedType.Struct)] 
            ref object WritePasswordDocument, 
            
            [In, Optional, MarshalAs(UnmanagedType.Struct)] 
            ref object WritePasswordTemplate, 
            
            [In, Optional, MarshalAs(UnmanagedType.Struct)] 
            ref object Format, 
            
            [In, Optional, MarshalAs(UnmanagedType.Struct)] 
            ref object Encoding, 
            
            [In, Optional, MarshalAs(UnmanagedType.Struct)] 
            ref object Visible, 
            
            [In, Optional, MarshalAs(UnmanagedType.Struct)] 
            ref object OpenAndRepair, 
            
            [In, Optional, MarshalAs(UnmanagedType.Struct)] 
            ref object DocumentDirection, 
            
            [In, Optional, MarshalAs(UnmanagedType.Struct)] 
            ref object NoEncodingDialog, 
            
            [In, Optional, MarshalAs(UnmanagedType.Struct)] 
            ref object XMLTransform);
    }
}
