/*
 * Writes one serialized float or colour to a named shader property on several renderers every
 * frame, through a property block, so their shared materials are not edited. Every instance shares
 * and reuses one static block across all its renderers.
 */
using System;
using UnityEngine;

namespace Calnetra
{
    public class MultiMaterialAnimate : MonoBehaviour
    {
        private static MaterialPropertyBlock materialPropBlock;

        [SerializeField]
        private Renderer[] renderers;
        [SerializeField]
        private Type type;

        [SerializeField]
        private float floatValue;
        [SerializeField]
        private string propertyName = "_Value";

        [SerializeField]
        private Color colorValue = Color.white;

        public enum Type
        {
            Float,
            Colour
        }
        private void Awake()
        {
            // Only the first instance to wake creates the block, and later instances reuse it.
            if (materialPropBlock == null)
            {
                materialPropBlock = new MaterialPropertyBlock();
            }
        }

        private void Update()
        {
            foreach (var rend in renderers)
            {
                // Inactive renderers are skipped and keep the last value written to them.
                if (rend.gameObject.activeInHierarchy)
                {
                    // Refills the shared block from this renderer's own block. This keeps the
                    // renderer's other properties and drops values left over from the previous
                    // renderer.
                    rend.GetPropertyBlock(materialPropBlock);



                    // Only the property for the chosen type is written; the other serialized value
                    // is ignored.
                    if (type == Type.Colour)
                    {
                        materialPropBlock.SetColor(propertyName, colorValue);
                    }
                    else if (type == Type.Float)
                    {
                        materialPropBlock.SetFloat(propertyName, floatValue);
                    }

                    rend.SetPropertyBlock(materialPropBlock);
                }
            }
        }
    }
}
