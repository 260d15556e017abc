/*
 * Declares the base track interface: name, album and artist strings that can be read or written,
 * plus a read-only kind. Every call goes through IDispatch by DispId, with strings marshaled as
 * BSTRs, and each setter reuses its getter's DispId.
 */
using System;
using System.Runtime.InteropServices;

namespace iTunesLib {
    
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier]
    [Guid("4CB0915D-1E54-4727-BAF3-CE6CC9A225A1")]
    public interface IITTrack : IITObject {

        #region Properties

        /// <summary>
        /// Uses the same DispId as IITPlaylist.Name.
        /// </summary>
        string Name {
            [DispId(0x60010001)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(0x60010001)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Kind has no marshaling attribute; the returned integer maps onto ITTrackKind, so a value
        /// of 1 reads as ITTrackKindFile.
        /// </summary>
        ITTrackKind Kind {
            [DispId(0x60020003)]
            get;
        }

        string Album {
            [DispId(0x60020005)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(0x60020005)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        string Artist {
            [DispId(0x60020007)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(0x60020007)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        #endregion
    }
}
