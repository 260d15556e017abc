/*
 * Option bits summed or OR-ed into one integer setting; each blank-line group offers one choice,
 * and its zero member is the default, so leaving a group out selects it.
 */
namespace Un4seen.Bass.AddOn.RubberBand
{
    public enum RubberBandOptions
    {
		OptionProcessOffline  =  0,
		OptionProcessRealTime =  1,

		OptionStretchElastic  =  0,
		OptionStretchPrecise  =  16,

		OptionTransientsCrisp  =  0,
		OptionTransientsMixed  =  256,
		OptionTransientsSmooth =  512,

		OptionDetectorCompound   =  0,
		OptionDetectorPercussive =  1024,
		OptionDetectorSoft       =  2048,

		OptionPhaseLaminar       =  0,
		OptionPhaseIndependent   =  8192,

		OptionThreadingAuto   =  0,
		OptionThreadingNever  =  65536,
		OptionThreadingAlways =  131072,

		OptionWindowStandard  =  0,
		OptionWindowShort     =  1048576,
		OptionWindowLong      =  2097152,

		OptionSmoothingOff    =  0,
		OptionSmoothingOn     =  8388608,

		OptionFormantShifted   =  0,
		OptionFormantPreserved =  16777216,

		OptionPitchHighSpeed       =  0,
		/// <summary>
		/// Example: real-time processing, precise stretching and high-quality pitch give 1 + 16 +
		/// 33554432 = 33554449, and each nonzero member is a distinct bit, so choices from
		/// different groups never collide.
		/// </summary>
		OptionPitchHighQuality     =  33554432,
		OptionPitchHighConsistency =  67108864
    }
}
