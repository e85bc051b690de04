using UnityEngine;

/// <summary>
/// Attribute that carries fixed lower and upper limits for a range, which cannot change after
/// construction.
/// </summary>
public class MinMaxRangeAttribute : PropertyAttribute {
	
	/// <summary>
	/// The minimum value of the range. (*readonly)
	/// </summary>
	public float MinLimit { get { return minLimit; } }
	
	/// <summary>
	/// The maximum value of the range. (*readonly)
	/// </summary>
	public float MaxLimit { get { return maxLimit; } }
    
    
    private float minLimit;
	
	private float maxLimit;
	
    public MinMaxRangeAttribute(float minLimit, float maxLimit)
    {
	    this.minLimit = minLimit;
	    this.maxLimit = maxLimit;
    }
}
