/*
 * Declares the COM dispatch interface of a playlist collection, identified by its GUID and marked
 * as an embeddable type. DispId -4 is the standard COM enumerator member, and the custom marshaler
 * wraps the returned IEnumVARIANT as a .NET IEnumerator, so foreach works on it.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace iTunesLib {
    
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier]
    [Guid("FF194254-909D-4437-9C50-3AAC2AE6305C")]
    public interface IITPlaylistCollection : IEnumerable {

        #region Methods

        /// <summary>
        /// Enumerates the playlists (IITPlaylist) through the same enumerator marshaling as
        /// IITTrackCollection.
        /// </summary>
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();

        #endregion

    }
}
