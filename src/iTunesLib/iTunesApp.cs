using System;
using System.Runtime.InteropServices;

namespace iTunesLib {
    
    /// <summary>
    /// The application object's interface. It shares the GUID of IiTunes, so a COM object made
    /// from the iTunes class id casts to it.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier]
    [Guid("9DD6680B-3EDC-40DB-A771-E6FE4832E34A")]
    public interface iTunesApp : IiTunes {
    }
}
