/*
 * Kinds of track as the COM library reports them; implicit numbering runs 0 to 5, with
 * ITTrackKindUnknown as 0.
 */
using System;
using System.Runtime.InteropServices;

namespace iTunesLib {
    
    [TypeIdentifier("9e93c96f-cf0d-43f6-8ba8-b807a3370712", "iTunesLib.ITTrackKind")]
    [Guid("ACA133C5-4697-4D5F-98B1-D9881B85FE98")]
    public enum ITTrackKind {
        ITTrackKindUnknown,
        ITTrackKindFile,
        ITTrackKindCD,
        ITTrackKindURL,
        ITTrackKindDevice,
        ITTrackKindSharedLibrary = 5
    }
}
