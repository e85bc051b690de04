/*
 * Animates one float shader property on a renderer through a MaterialPropertyBlock, raising it by
 * changeSpeed per second and wrapping it at wrapValue.
 */
using UnityEngine;

namespace Telnerex
{
    public class MaterialPropertyValue : MonoBehaviour
    {
        [SerializeField]
        private string propertyName = "_Value";

        [SerializeField]
        private Renderer renderer;

        [SerializeField]
        private float startValue = 0.0f;

        [SerializeField]
        private float changeSpeed = 1.0f;

        [SerializeField]
        private float wrapValue = 1.0f;

        private float value;
        private MaterialPropertyBlock materialPropBlock;

        void Awake()
        {
            value = startValue;
            materialPropBlock = new MaterialPropertyBlock();
        }

        private void Update()
        {
            value += Time.deltaTime * changeSpeed;
            // Only one wrapValue is subtracted per frame; e.g. wrap 1, value 0.98 and a step of
            // 0.05 give 1.03, then 0.03.
            if (value > wrapValue)
            {
                value -= wrapValue;
            }

            // Reading the current block first keeps any other per-renderer values already set on
            // it.
            renderer.GetPropertyBlock(materialPropBlock);
            materialPropBlock.SetFloat(propertyName, value);
            renderer.SetPropertyBlock(materialPropBlock);
        }
    }
}
