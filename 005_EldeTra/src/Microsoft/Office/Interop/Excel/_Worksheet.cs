/*
 * Declares a COM-imported, type-embedded view of an Excel worksheet interface, identified by its
 * GUID, that exposes only two late-bound members. Both getters are InternalCall with fixed
 * DispIds, so the runtime forwards each access to the underlying COM object and marshals the
 * returned Range back as an interface pointer.
 */
using System;


namespace Microsoft.Office.Interop.Excel {
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("000208D8-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.TypeIdentifier()]
    public interface _Worksheet {

        /// <summary>
        /// IndexerName exposes this indexer under the name Range. Cell1 is required and Cell2 is
        /// optional, and each is passed as a VARIANT because object is marshalled with
        /// UnmanagedType.Struct.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("Range")]
        [System.Runtime.InteropServices.DispIdAttribute(197)]
        Microsoft.Office.Interop.Excel.Range this[[System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object Cell1, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.Optional()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object Cell2] {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(197)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }

        [System.Runtime.InteropServices.DispIdAttribute(238)]
        Microsoft.Office.Interop.Excel.Range Cells {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(238)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
    }
}
