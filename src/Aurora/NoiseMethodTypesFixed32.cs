namespace Aurora
{
	/// <summary>
	/// Represents a method that returns the result of noise generation.
	/// </summary>
	/// <param name="point">Sample location.</param>
	/// <param name="frequency">Coordinate frequency.</param>
	/// <param name="seed">Randomisation seed.</param>
	public delegate NoiseSampleFixed NoiseMethodFixed(Fixed3 point, Fixed frequency, int seed);

	///<summary>
	/// Represents a method that returns the result of a quick noise generation.
	/// </summary>
	/// <param name="point">Sample location.</param>
	/// <param name="frequency">Coordinate frequency.</param>
	/// <param name="seed">Randomisation seed.</param>
	public delegate Fixed NoiseSimpleMethodFixed(Fixed3 point, Fixed frequency, int seed);
}
