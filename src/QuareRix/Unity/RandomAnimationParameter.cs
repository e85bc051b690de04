/*
 * On each enable, sets a named parameter on the Animator of the same object to a random value
 * within a range, as a float or an integer. Nothing happens when no Animator is present.
 */
using System;
using UnityEngine;

namespace QuareRix.Unity
{
    public class RandomAnimationParameter : MonoBehaviour
    {
        enum ParameterType
        {
            Int, Float
        }

        [SerializeField]
        string parameterName;
        [SerializeField, Delayed]
        float minimumValue;
        [SerializeField, Delayed]
        float maximumValue = 1;

        [SerializeField]
        ParameterType parameterType = ParameterType.Float;

        private void OnValidate()
        {
            if (parameterType == ParameterType.Int)
            {
                // In integer mode the Inspector values are truncated to whole numbers.
                minimumValue = (int)minimumValue;
                maximumValue = (int)maximumValue;
            }
        }

        private void OnEnable()
        {
            ApplyParameters();
        }

        void ApplyParameters()
        {
            var animator = GetComponent<Animator>();
            if (animator)
            {
                if (parameterType == ParameterType.Float)
                {
                    // The float Random.Range can return either bound.
                    animator.SetFloat(parameterName,
                        UnityEngine.Random.Range(minimumValue, maximumValue));
                }
                else if (parameterType == ParameterType.Int)
                {
                    animator.SetInteger(parameterName,
                        UnityEngine.Random.Range((int)minimumValue, (int)(maximumValue + 1)));
                }
            }
        }
    }
}
