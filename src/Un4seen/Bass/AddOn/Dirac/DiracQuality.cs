namespace Un4seen.Bass.AddOn.Dirac
{
    /// <summary>
    /// Dirac processing quality
    /// </summary>
    public enum DiracQuality
    {
		/// <summary>
		/// Levels are numbered from 300 upward, not from zero.
		/// </summary>
		Preview=300,
        Good=301,
        Better=302,
        Best=303
    }
}
