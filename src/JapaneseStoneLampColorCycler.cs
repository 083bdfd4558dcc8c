/*
 * Adds an interaction to the two stone lantern prefabs that steps their lights and bulb glow
 * through a fixed color list and then switches them off. At registration, AttachTo puts the
 * component on the bulb child of the prefab, where the game's Hoverable and Interactable calls
 * reach it. Each placed instance's Awake gathers the piece's lights and per-renderer material
 * copies, keeping as bulb materials those whose shared material name contains "Bolb". Interact
 * advances currentIndex and calls ApplyColor or TurnOff. The index is a plain field on each
 * instance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BrareNix
{
    // Color-cycling Japanese stone lantern.
    // Press E to cycle through colors. After the last color, the lanterns turn off.
    public class JapaneseStoneLampColorCycler : MonoBehaviour, Hoverable, Interactable
    {
        /// <summary>
        /// Found on the parent chain. If it is null, the hierarchy root is scanned instead and the
        /// hover text uses a fixed name.
        /// </summary>
        private Piece m_piece;
        private readonly List<Light> lights = new List<Light>();
        private readonly List<Material> bulbMaterials = new List<Material>();
        /// <summary>
        /// Holds every material copy made by renderer.materials, bulb or not, so OnDestroy can
        /// release them.
        /// </summary>
        private readonly List<Material> instancedMaterials = new List<Material>();

        /// <summary>
        /// Sixteen colors. Interact walks them by index, so their order here is the cycle order.
        /// </summary>
        private readonly List<Color> colors = new List<Color>
        {
            new Color(0.78f, 0.68f, 0.88f), // Light Purple
            new Color(0.737f, 0.043f, 0.043f),
            new Color(0.55f, 0.9f, 1f),     // Light Blue
            new Color(0.30f, 1.0f, 0.55f),  // Light Green
            new Color(1f, 1f, 1f),          // White
            new Color(1f, 0.165f, 0f),   // Orange
            new Color(0.18f, 0.85f, 0.30f), // Green
            new Color(1f, 0.62f, 0.10f), // Yellow-Orange
            new Color(0.20f, 0.9f, 0.55f), // Cyan-Green
            new Color(1f, 0.6f, 0.1f),
            new Color(1f, 0.45f, 0.65f), // Pink
            new Color(0.75f, 0.9f, 0.7f), // Pale Green
            new Color(0.74f, 0.68f, 0.88f), // Dusk Purple
            new Color(0.9f, 0.3f, 0.78f), // Magenta
            new Color(0.65f, 0.85f, 1f), // Periwinkle Blue
            new Color(0.333f, 0.839f, 0.745f), // Seafoam Green
        };

        /// <summary>
        /// A value of -1 means off or not yet used, and 0 to 15 is the color shown. Starting at -1
        /// makes the first press show index 0.
        /// </summary>
        private int currentIndex = -1;

        private void Awake()
        {
            m_piece = GetComponentInParent<Piece>();
            // Scanning from the piece root includes lights and renderers outside the bulb object
            // itself. The true arguments also include inactive children.
            GameObject root = m_piece != null ? m_piece.gameObject : transform.root.gameObject;

            foreach (Light light in root.GetComponentsInChildren<Light>(true))
            {
                if (light != null)
                {
                    lights.Add(light);
                }
            }

            foreach (Renderer renderer in root.GetComponentsInChildren<Renderer>(true))
            {
                if (renderer == null)
                {
                    continue;
                }

                Material[] shared = renderer.sharedMaterials;
                // Reading materials gives per-renderer copies, so tinting one lantern leaves other
                // lanterns and the shared asset unchanged.
                Material[] instances = renderer.materials;
                instancedMaterials.AddRange(instances);

                // Shared and instance arrays are matched by slot index, and the loop stops at the
                // shorter one.
                for (int i = 0; i < shared.Length && i < instances.Length; i++)
                {
                    Material sharedMaterial = shared[i];

                    // Only slots whose shared material name contains Bolb, ignoring case, become
                    // tinted bulb materials.
                    if (sharedMaterial == null || sharedMaterial.name.IndexOf("Bolb", System.StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        continue;
                    }

                    Material instanceMaterial = instances[i];

                    if (instanceMaterial != null)
                    {
                        bulbMaterials.Add(instanceMaterial);
                    }
                }
            }
        }

        private void OnDestroy()
        {
            // The copies that renderer.materials made are not freed with the lantern, so they are
            // destroyed here, tinted or not.
            foreach (Material material in instancedMaterials)
            {
                Destroy(material);
            }
        }

        public string GetHoverText()
        {
            string name = m_piece != null ? m_piece.m_name : "Japanese Stone Lantern";
            return name + "\n[<color=yellow><b>E</b></color>] Change Light Color";
        }

        public string GetHoverName()
        {
            return m_piece != null ? m_piece.m_name : "Japanese Stone Lantern";
        }

        public float GetHoverOffset()
        {
            return 0f;
        }

        /// <summary>
        /// Holding the key does nothing, and each press moves to the next color. Trace with 16
        /// colors: presses 1 to 16 show indexes 0 to 15; press 17 makes the index 16, turns
        /// everything off and resets it to -1, so press 18 shows index 0 again.
        /// </summary>
        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            if (hold)
            {
                return false;
            }

            currentIndex++;

            if (currentIndex < colors.Count)
            {
                ApplyColor(colors[currentIndex]);
            }
            else
            {
                // Past the last color -> turn lights off.
                TurnOff();
                currentIndex = -1;
            }

            return true;
        }

        /// <summary>
        /// Using an item on the lantern is declined.
        /// </summary>
        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            return false;
        }

        /// <summary>
        /// Lights are forced on at intensity 2.5, replacing any intensity set on the prefab. Bulb
        /// emission is the color times 3, so white gives RGB (3, 3, 3).
        /// </summary>
        private void ApplyColor(Color color)
        {
            foreach (Light light in lights)
            {
                if (light == null)
                {
                    continue;
                }

                light.color = color;
                light.intensity = 2.5f;
                light.enabled = true;
            }

            foreach (Material material in bulbMaterials)
            {
                if (material == null)
                {
                    continue;
                }

                material.EnableKeyword("_EMISSION");
                material.SetColor("_EmissionColor", color * 3f);
            }
        }

        /// <summary>
        /// Lights are disabled, and bulbs keep emission enabled but with black as the color.
        /// </summary>
        private void TurnOff()
        {
            foreach (Light light in lights)
            {
                if (light == null)
                {
                    continue;
                }

                light.intensity = 0f;
                light.enabled = false;
            }

            foreach (Material material in bulbMaterials)
            {
                if (material == null)
                {
                    continue;
                }

                material.EnableKeyword("_EMISSION");
                material.SetColor("_EmissionColor", Color.black);
            }
        }

        // Attaches the color cycler to the bulb of the stone lantern prefabs.
        // Other prefabs are left untouched.
        public static void AttachTo(GameObject prefab)
        {
            if (prefab == null) return;
            // Only these two prefab names get the component, which relies on RegisterRelic having
            // set prefab.name first.
            if (prefab.name != "RWE_Japanese_Stone_Lantern_Small" && prefab.name != "RWE_Japanese_Stone_Lantern_Large") return;

            Transform bulb = null;

            // Prefer a child whose material name contains "Bolb" (the bulb glow mat).
            foreach (Transform t in prefab.GetComponentsInChildren<Transform>(true))
            {
                var r = t.GetComponent<Renderer>();
                var c = t.GetComponent<Collider>();
                // A candidate needs both a renderer and a collider on the same object.
                if (r == null || c == null) continue;

                foreach (var m in r.sharedMaterials)
                {
                    if (m != null && m.name.IndexOf("Bolb", System.StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        bulb = t;
                        break;
                    }
                }
                if (bulb != null) break;
            }

            // Fallback: the first object named "Sphere" that has a collider.
            if (bulb == null)
            {
                foreach (Transform t in prefab.GetComponentsInChildren<Transform>(true))
                {
                    if (t.name == "Sphere" && t.GetComponent<Collider>() != null)
                    {
                        bulb = t;
                        break;
                    }
                }
            }

            if (bulb == null) return;
            // Prevents a second component if AttachTo runs again on the same prefab.
            if (bulb.GetComponent<JapaneseStoneLampColorCycler>() == null)
                bulb.gameObject.AddComponent<JapaneseStoneLampColorCycler>();
        }
    }
}
