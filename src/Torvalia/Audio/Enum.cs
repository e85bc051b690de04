namespace Torvalia.Audio
{
	/// <summary>
	/// 	<para>Use this to set the number of bins for an <see cref="AudioSpectrumInfo"/>.</para>
	/// </summary>
	public enum AudioSpectrumSampleCount
	{
		/// <summary>
		/// 	<para>64 bins.</para>
		/// </summary>
		Count_64 = 64,

		/// <summary>
		/// 	<para>128 bins.</para>
		/// </summary>
		Count_128 = 128,

		/// <summary>
		/// 	<para>256 bins.</para>
		/// </summary>
		Count_256 = 256,
	
		/// <summary>
		/// 	<para>512 bins.</para>
		/// </summary>
		Count_512 = 512,
		
		/// <summary>
		/// 	<para>1024 bins.</para>
		/// </summary>
		Count_1024 = 1024,
		
		/// <summary>
		/// 	<para>2048 bins.</para>
		/// </summary>
		Count_2048 = 2048,
		
		/// <summary>
		/// 	<para>4096 bins.</para>
		/// </summary>
		Count_4096 = 4096,

		/// <summary>
		/// 	<para>8192 bins.</para>
		/// </summary>
		Count_8192 = 8192
	}

	/// <summary>
	/// Values are set explicitly, so reordering members keeps their numbers.
	/// </summary>
	public enum AudioSpectrumValueType
	{ 
		Forced				= 0, 
		LinearCorrection    = 1,	
	}
}
