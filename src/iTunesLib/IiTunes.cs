using System;
using System.Runtime.InteropServices;

namespace iTunesLib {
    
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier]
    [Guid("9DD6680B-3EDC-40DB-A771-E6FE4832E34A")]
    public interface IiTunes {

        #region Properties

        /// <summary>
        /// The source that holds the main library and its playlists, marshalled as a COM
        /// interface.
        /// </summary>
        IITSource LibrarySource {
            [DispId(0x60020035)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        #endregion
    }
}
