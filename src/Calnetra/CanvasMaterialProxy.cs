/*
 * Keeps a per-renderer copy of a UI element's material and writes inspector-set colour and float
 * values onto that copy every LateUpdate. It then assigns the copy to material slot 0 of the
 * CanvasRenderer. Unity's UI calls GetModifiedMaterial when it rebuilds the graphic's material,
 * and that call records the base material and replaces the copy. If no such call has happened yet,
 * LateUpdate builds the copy from the renderer's current material. Both materials are held in
 * static dictionaries keyed by the CanvasRenderer, and the property accessors fetch the renderer
 * lazily before every access.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


namespace Calnetra
{
    [DisallowMultipleComponent]
    public class CanvasMaterialProxy : MonoBehaviour, IMaterialModifier
    {
        /// <summary>
        /// A name and value pair set in the inspector. The value is written to the copy under that
        /// shader property name every frame.
        /// </summary>
        [Serializable]
        struct ColorProperty
        {
            [SerializeField]
            string name;
            [SerializeField]
            Color value;

            public string Name
            {
                get
                {
                    return name;
                }
            }

            public Color Value
            {
                get
                {
                    return value;
                }
            }
        }

        [Serializable]
        struct VectorProperty
        {
            [SerializeField]
            string name;
            [SerializeField]
            Vector4 value;

            public string Name
            {
                get
                {
                    return name;
                }
            }

            public Vector4 Value
            {
                get
                {
                    return value;
                }
            }
        }

        [Serializable]
        struct FloatProperty
        {
            [SerializeField]
            string name;
            [SerializeField]
            float value;

            public string Name
            {
                get
                {
                    return name;
                }
            }

            public float Value
            {
                get
                {
                    return value;
                }
            }
        }

        /// <summary>
        /// The number of slots is fixed: five colours and seven floats, and every slot is written
        /// each frame.
        /// </summary>
        [SerializeField]
        private ColorProperty colorProperty0;
        [SerializeField]
        private ColorProperty colorProperty1;
        [SerializeField]
        private ColorProperty colorProperty2;
        [SerializeField]
        private ColorProperty colorProperty3;
        [SerializeField]
        private ColorProperty colorProperty4;

        [SerializeField]
        private FloatProperty floatProperty0;
        [SerializeField]
        private FloatProperty floatProperty1;
        [SerializeField]
        private FloatProperty floatProperty2;
        [SerializeField]
        private FloatProperty floatProperty3;
        [SerializeField]
        private FloatProperty floatProperty4;
        [SerializeField]
        private FloatProperty floatProperty5;
        [SerializeField]
        private FloatProperty floatProperty6;

        /// <summary>
        /// Set only while LateUpdate writes to the copy. It stops GetModifiedMaterial from
        /// destroying and replacing the copy in the middle of those writes.
        /// </summary>
        private bool modifying;

        private CanvasRenderer canvasRenderer;

        /// <summary>
        /// The caches are keyed by CanvasRenderer and shared across all instances; a proxy's entries
        /// are removed when it is destroyed.
        /// </summary>
        private static Dictionary<CanvasRenderer, Material> baseMaterialCache = new Dictionary<CanvasRenderer, Material>();

        private static Dictionary<CanvasRenderer, Material> modifiedMaterialCache = new Dictionary<CanvasRenderer, Material>();

        private Material BaseMaterial
        {
            get
            {
                ValidateCanvasRenderer();

                // A read on a renderer with no entry adds a null entry, so reads never throw and
                // later reads see the key as present.
                if (!baseMaterialCache.ContainsKey(canvasRenderer))
                {
                    baseMaterialCache.Add(canvasRenderer, null);
                }

                return baseMaterialCache[canvasRenderer];
            }

            set
            {
                ValidateCanvasRenderer();

                if (!baseMaterialCache.ContainsKey(canvasRenderer))
                {
                    baseMaterialCache.Add(canvasRenderer, value);
                }
                else
                {
                    baseMaterialCache[canvasRenderer] = value;
                }
            }
        }

        private Material ModifiedMaterial
        {
            get
            {
                ValidateCanvasRenderer();

                if (!modifiedMaterialCache.ContainsKey(canvasRenderer))
                {
                    modifiedMaterialCache.Add(canvasRenderer, null);
                }

                return modifiedMaterialCache[canvasRenderer];
            }

            set
            {
                ValidateCanvasRenderer();

                if (!modifiedMaterialCache.ContainsKey(canvasRenderer))
                {
                    modifiedMaterialCache.Add(canvasRenderer, value);
                }
                else
                {
                    modifiedMaterialCache[canvasRenderer] = value;
                }
            }
        }

        Material IMaterialModifier.GetModifiedMaterial(Material baseMaterial)
        {
            ValidateCanvasRenderer();

            if (!modifying)
            {
                BaseMaterial = baseMaterial;

                // Unity's bool conversion is false for a destroyed material as well as for null,
                // so a copy that is already gone is not destroyed again.
                if (ModifiedMaterial)
                {
                    Destroy(ModifiedMaterial);
                }

                ModifiedMaterial = new Material(baseMaterial);
            }

            // The base material is returned unchanged. The copy reaches the renderer only through
            // SetMaterial in LateUpdate.
            return baseMaterial;
        }

        private void ValidateCanvasRenderer()
        {
            if (canvasRenderer == null)
            {
                canvasRenderer = GetComponent<CanvasRenderer>();
            }
        }

        private void OnDestroy()
        {
            // Only a proxy that has found its renderer has a copy and cache entries. The renderer
            // may be destroyed with this object, so the reference already found is used.
            if (ReferenceEquals(canvasRenderer, null))
            {
                return;
            }

            // The copy is this proxy's own, so it goes with it, and so do its cache entries.
            Material modified;
            if (modifiedMaterialCache.TryGetValue(canvasRenderer, out modified) && modified)
            {
                Destroy(modified);
            }

            baseMaterialCache.Remove(canvasRenderer);
            modifiedMaterialCache.Remove(canvasRenderer);
        }

        private void LateUpdate()
        {
            ValidateCanvasRenderer();

            // This builds a copy when GetModifiedMaterial has not supplied one. If the renderer
            // has no material yet, nothing happens this frame and the step is tried again on the
            // next.
            if (ModifiedMaterial == null)
            {
                BaseMaterial = canvasRenderer.GetMaterial();

                if (BaseMaterial)
                {
                    ModifiedMaterial = new Material(BaseMaterial);
                }
            }

            if (ModifiedMaterial != null)
            {
                modifying = true;

                ModifiedMaterial.SetColor(colorProperty0.Name, colorProperty0.Value);
                ModifiedMaterial.SetColor(colorProperty1.Name, colorProperty1.Value);
                ModifiedMaterial.SetColor(colorProperty2.Name, colorProperty2.Value);
                ModifiedMaterial.SetColor(colorProperty3.Name, colorProperty3.Value);
                ModifiedMaterial.SetColor(colorProperty4.Name, colorProperty4.Value);
                ModifiedMaterial.SetFloat(floatProperty0.Name, floatProperty0.Value);
                ModifiedMaterial.SetFloat(floatProperty1.Name, floatProperty1.Value);
                ModifiedMaterial.SetFloat(floatProperty2.Name, floatProperty2.Value);
                ModifiedMaterial.SetFloat(floatProperty3.Name, floatProperty3.Value);
                ModifiedMaterial.SetFloat(floatProperty4.Name, floatProperty4.Value);
                ModifiedMaterial.SetFloat(floatProperty5.Name, floatProperty5.Value);
                ModifiedMaterial.SetFloat(floatProperty6.Name, floatProperty6.Value);

                // The copy is assigned only when the renderer has at least one material slot; the
                // values are still written to the copy either way.
                if (canvasRenderer.materialCount > 0)
                {
                    canvasRenderer.SetMaterial(ModifiedMaterial, 0);
                }

                modifying = false;
            }
        }
    }
}
