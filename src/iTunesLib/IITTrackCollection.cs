/*
 * Makes a COM track collection enumerable from .NET: GetEnumerator is bound to DISPID_NEWENUM
 * (-4), and the custom marshaler turns the returned IEnumVARIANT into an IEnumerator, so foreach
 * works.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;

namespace iTunesLib {
    
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier]
    [Guid("755D76F1-6B85-4CE4-8F5F-F88D9743DCD8")]
    [DefaultMember("Item")]
    public interface IITTrackCollection : IEnumerable {

        #region Methods

        /// <summary>
        /// The new modifier hides IEnumerable.GetEnumerator so this COM-bound signature, with its
        /// marshaler, is the one called.
        /// </summary>
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();

        #endregion

    }
}
