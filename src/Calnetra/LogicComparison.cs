/*
 * Two ways to combine conditions: any single one, or all together.
 */
namespace Calnetra
{
	public enum LogicComparison
    {
        AnySingular,
        AllCombined
    }
}
