/*
 * Carries Unity's SelectionBase attribute so Scene view clicks select this object.
 */
namespace Aurora.Unity
{
    [UnityEngine.SelectionBase]
    public class SelectionBase : UnityEngine.MonoBehaviour
    {

    }
}
