/*
 * Empty base interface that the track and playlist interfaces derive from.
 */
using System;
using System.Runtime.InteropServices;

namespace iTunesLib {
    
    [TypeIdentifier]
    [Guid("92FF4EAB-268F-44DF-9D2F-9A9F61AB6D35")]
    public interface IITObject {
    }
}
