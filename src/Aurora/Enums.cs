/*
 * Names ways to compare an enum or bool: by flag, exactly, or negated.
 */
namespace Aurora
{
	public enum EnumMatchType
	{
		EnumHasFlag,
		EnumIsExactly,
		EnumDoesNotHaveFlag,
		EnumIsNotExactly
	}

	public enum BoolMatchType
	{ 
		True,
		False
	}
}
