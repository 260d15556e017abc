/*
 * Bit options that combine with OR; both Off members are zero.
 */
namespace Un4seen.Bass.AddOn.Fx
{
    public enum SoundTouchOptions
    {
        ClickPreventionOff = 0,
		ClickPreventionOn = 1,
		AntiAliasOff      = 0,
        AntiAliasOn       = 16
    }
}
