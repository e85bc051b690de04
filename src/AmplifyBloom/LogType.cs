/*
 * Three log levels valued zero to two: Normal, Warning, Error.
 */
namespace AmplifyBloom
{
	public enum LogType
	{
		Normal,
		Warning,
		Error
	}
}
