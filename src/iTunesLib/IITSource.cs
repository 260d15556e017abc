using System;
using System.Runtime.InteropServices;

namespace iTunesLib {
    
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier]
    [Guid("AEC1C4D3-AEF1-4255-B892-3E3D13ADFDF9")]
    public interface IITSource : IITObject {

        #region Properties

        /// <summary>
        /// The playlist collection is marshalled as a COM interface.
        /// </summary>
        IITPlaylistCollection Playlists {
            [DispId(0x60030003)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        #endregion
    }
}
