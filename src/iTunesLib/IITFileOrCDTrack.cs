/*
 * Declares the file or CD track interface for late-bound COM calls, so each property access goes
 * through IDispatch by its DispId. It adds duration, modification date and a settable location to
 * the inherited track members.
 */
using System;
using System.Runtime.InteropServices;

namespace iTunesLib {
    
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier]
    [Guid("00D7FE99-7868-4CC7-AD9E-ACFD70D09566")]
    public interface IITFileOrCDTrack : IITTrack, IITObject {

        #region Properties

        int Duration {
            [DispId(0x60020017)]
            get;
        }

        DateTime ModificationDate {
            [DispId(0x60020023)]
            get;
        }

        string Location {
            [DispId(0x60030000)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            // The setter reuses the getter's DispId, since IDispatch tells a get from a put, and
            // the path travels as a BSTR.
            [DispId(0x60030000)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        #endregion
    }
}
