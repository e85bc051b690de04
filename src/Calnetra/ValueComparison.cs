/*
 * Three comparison modes: less than or equal, greater than or equal, or equal.
 */
namespace Calnetra
{ 
    public enum ValueComparison
    {
        LessThenOrEqualTo,
        GreaterThanOrEqualTo,
        Equal
    }
}
