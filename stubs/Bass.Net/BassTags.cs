// Stand-in for the Bass.Net library, which no package registry serves here. It makes no sound: it
// plays and writes nothing and returns silence or zero for sound data, levels, FFT values and BPM.
// The program names the Un4seen.Bass.AddOn.Tags namespace in using lines but calls nothing in it
// (it reads tags with TagLib), and a namespace only exists with a type in it, so this file holds an
// empty one.
namespace Un4seen.Bass.AddOn.Tags
{
    internal static class NamespaceHolder
    {
    }
}
