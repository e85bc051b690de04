/*
 * Two upscale quality choices: Realistic at zero and Natural at one.
 */
namespace AmplifyBloom
{
	public enum UpscaleQualityEnum
	{
		Realistic = 0,
		Natural,
	}
}
