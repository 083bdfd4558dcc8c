/*
 * Checks, on prefabs built by hand, where JapaneseStoneLampColorCycler.AttachTo places the cycler:
 * once only on a large stone lantern even when called twice, on a fallback Sphere on a small
 * lantern, and not at all on a planter. Child builds each part of a prefab from a name, an
 * optional collider and shared materials.
 */
using UnityEngine;
using Xunit;

namespace BrareNix.Tests
{
    public class AttachToTests
    {
        [Fact]
        public void OnlyStoneLanternsGetOneCyclerOnTheirBulb()
        {
            Material stone = new Material("Stone");
            Material glow = new Material("lantern_bOLB_glow");
            GameObject large = new GameObject("RWE_Japanese_Stone_Lantern_Large");
            GameObject body = Child(large, "Body", true, stone);
            GameObject bulb = Child(large, "Bulb", true, stone, glow);
            JapaneseStoneLampColorCycler.AttachTo(large);
            // The second call must not add a cycler; Assert.Single fails on two.
            JapaneseStoneLampColorCycler.AttachTo(large);
            JapaneseStoneLampColorCycler cycler = Assert.Single(large.GetComponentsInChildren<JapaneseStoneLampColorCycler>(true));
            Assert.Same(bulb, cycler.gameObject);

            // Only the Bolb slot of this renderer's own copies is tinted; the shared asset keeps its look.
            cycler.Interact(null, false, false);
            Material[] bulbMaterials = bulb.GetComponent<Renderer>().materials;
            // Slot 0 holds the copy of Stone and slot 1 the copy of the glow material.
            Assert.Equal((false, true), (bulbMaterials[0].IsKeywordEnabled("_EMISSION"), bulbMaterials[1].IsKeywordEnabled("_EMISSION")));
            Assert.False(body.GetComponent<Renderer>().materials[0].IsKeywordEnabled("_EMISSION"));
            Assert.Equal((false, default(Color)), (glow.IsKeywordEnabled("_EMISSION"), glow.GetColor("_EmissionColor")));

            // Without a Bolb renderer that has a collider, the first Sphere with a collider takes it.
            GameObject small = new GameObject("RWE_Japanese_Stone_Lantern_Small");
            Child(small, "Glass", false, glow);
            // The first Sphere has no collider and Glass has the glow material but no collider, so
            // the cycler is expected on the second Sphere.
            Child(small, "Sphere", false);
            GameObject sphere = Child(small, "Sphere", true);
            JapaneseStoneLampColorCycler.AttachTo(small);
            Assert.Same(sphere, Assert.Single(small.GetComponentsInChildren<JapaneseStoneLampColorCycler>(true)).gameObject);

            GameObject planter = new GameObject("RWE_PedestalPlanter");
            Child(planter, "Bulb", true, glow);
            JapaneseStoneLampColorCycler.AttachTo(planter);
            Assert.Empty(planter.GetComponentsInChildren<JapaneseStoneLampColorCycler>(true));
        }

        private static GameObject Child(GameObject parent, string name, bool collider, params Material[] materials)
        {
            GameObject child = new GameObject(name);
            child.transform.parent = parent.transform;
            if (materials.Length > 0)
            {
                // The given materials become sharedMaterials as they are, so renderers built from
                // one material share that asset until materials is first read.
                child.AddComponent<Renderer>().sharedMaterials = materials;
            }

            if (collider)
            {
                child.AddComponent<Collider>();
            }

            return child;
        }
    }
}
