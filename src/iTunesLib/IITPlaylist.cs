/*
 * Exposes a playlist's writable name and its track collection through IDispatch, each accessor
 * bound by its DispId.
 */
using System;
using System.Runtime.InteropServices;

namespace iTunesLib {
    
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier]
    [Guid("3D5E072F-2A77-4B17-9E73-E03B77CCCCA9")]
    public interface IITPlaylist : IITObject {

        #region Properties

        string Name {
            [DispId(0x60010001)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            // The setter shares the getter's DispId, and the string is passed as a BSTR.
            [DispId(0x60010001)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Tracks arrives as an interface pointer typed as IITTrackCollection, which callers can
        /// enumerate with foreach.
        /// </summary>
        IITTrackCollection Tracks {
            [DispId(0x6002000E)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        #endregion
    }
}
