/*
 * Checks the plug-in that the fixture started once: its registered pieces, that a second
 * OnPrefabsRegistered changes nothing, how the config file shapes recipes and the hammer tab, and
 * how pressing E on the small stone lantern cycles its light. All tests share that state, so the
 * test that changes the tab setting sets it back.
 */
using BepInEx.Configuration;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;
using Xunit;
using static BrareNix.Tests.PluginFixture;

namespace BrareNix.Tests
{
    [Collection("Plugin")]
    public class PluginTests
    {
        private readonly PluginFixture fixture;

        public PluginTests(PluginFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void StartRegistersEachPieceInItsHammerTab()
        {
            Assert.Equal(22, PieceManager.Instance.Pieces.Count);
            CustomPiece gate = Registered("RWE_Japanese_Tori_Gate_Large");
            Piece piece = gate.Piece;
            Assert.Equal(("Japanese Torii Gate Large", "A Syrino exterior relic.", 1), (piece.m_name, piece.m_description, piece.m_comfort));
            ZNetView netView = gate.PiecePrefab.GetComponent<ZNetView>();
            Assert.True(netView.m_persistent && netView.m_syncInitialScale);
            Assert.NotNull(gate.PiecePrefab.GetComponent<ZSyncTransform>());
            WearNTear wearNTear = gate.PiecePrefab.GetComponent<WearNTear>();
            Assert.Equal((1000000f, true), (wearNTear.m_health, wearNTear.m_noRoofWear));
            Assert.Equal(new[] { "vfx_Place_wood", "sfx_build_hammer_wood" }, System.Array.ConvertAll(piece.m_placeEffect.m_effectPrefabs, effect => effect.m_prefab.name));
            Assert.Equal(new[] { "vfx_destroyed", "sfx_wood_break" }, System.Array.ConvertAll(wearNTear.m_destroyedEffect.m_effectPrefabs, effect => effect.m_prefab.name));
            Assert.Equal(("Hammer", "Relics", "piece_workbench"), (gate.Config.PieceTable, gate.Config.Category, gate.Config.CraftingStation));
            // The config file has no line for the gate, and the test expects its recipe in this
            // order.
            Assert.Equal(new[] { "RWc_Deer:100", "RWc_Bear:5", "RWc_Snake:5", "RWc_Wolf:1" }, Recipe("RWE_Japanese_Tori_Gate_Large"));
        }

        [Fact]
        public void RegistrationNeedsABundleAndRunsOnce()
        {
            // The fixture passed a null bundle before the event; it added nothing and did not stop
            // the real registration.
            Assert.Equal(0, fixture.PiecesAfterNullBundle);
            Piece planter = Registered("RWE_PedestalPlanter").Piece;
            EffectList placeEffect = planter.m_placeEffect;

            // Raising the event again must neither add pieces nor rebuild the effects: the count
            // stays 22 and m_placeEffect is the same object.
            PrefabManager.RegisterPrefabs();

            Assert.Equal(22, PieceManager.Instance.Pieces.Count);
            Assert.Same(placeEffect, planter.m_placeEffect);
        }

        [Fact]
        public void ConfigFileOverridesRecipesAndNamesTheTab()
        {
            // From "Wood:5; Stone: 2,Wood5,:3,Iron:,Wood:0,Wood:x" only two entries survive; the
            // rest lack a name, lack an amount, or have an amount that is zero or not a number.
            Assert.Equal(new[] { "Wood:5", "Stone:2" }, Recipe("RWE_ItalianCypress0"));
            // None of Wood5, :3 and Wood:0 is usable, so this piece keeps a recipe of
            // RWc_Deer:100.
            Assert.Equal(new[] { "RWc_Deer:100" }, Recipe("RWE_ItalianCypress1"));
            Assert.Equal(new[] { "Relics" }, PieceManager.Instance.Categories);
            Assert.All(PieceManager.Instance.Pieces, custom => Assert.Equal("Relics", custom.Config.Category));

            // Binding the same section and key returns the plug-in's own entry, so changing its
            // Value changes what GetAllCategories reads.
            ConfigEntry<string> tab = fixture.Plugin.Config.Bind("General", "CustomHammerTab", "", "");
            tab.Value = " Relics ";
            Assert.Equal(new[] { "Relics" }, RelicRegistrar.GetAllCategories());
            tab.Value = " ";
            Assert.Equal(new[] { "Syrino" }, RelicRegistrar.GetAllCategories());
            // Restores the value that the config file gave, since the entry is shared across the
            // collection.
            tab.Value = "Relics";
        }

        [Fact]
        public void PressingEOnTheLanternCyclesItsColours()
        {
            Color[] colours =
            {
                new Color(0.78f, 0.68f, 0.88f), new Color(0.737f, 0.043f, 0.043f), new Color(0.55f, 0.9f, 1f), new Color(0.30f, 1.0f, 0.55f),
                new Color(1f, 1f, 1f), new Color(1f, 0.165f, 0f), new Color(0.18f, 0.85f, 0.30f), new Color(1f, 0.62f, 0.10f),
                new Color(0.20f, 0.9f, 0.55f), new Color(1f, 0.6f, 0.1f), new Color(1f, 0.45f, 0.65f), new Color(0.75f, 0.9f, 0.7f),
                new Color(0.74f, 0.68f, 0.88f), new Color(0.9f, 0.3f, 0.78f), new Color(0.65f, 0.85f, 1f), new Color(0.333f, 0.839f, 0.745f),
            };
            GameObject lantern = Registered("RWE_Japanese_Stone_Lantern_Small").PiecePrefab;
            Interactable lamp = Assert.Single(lantern.GetComponentsInChildren<Interactable>(true));
            Light light = Assert.Single(lantern.GetComponentsInChildren<Light>(true));
            // Reading materials before the first press gets the renderer's own copy, which is the
            // one the lantern tints.
            Material bulb = Assert.Single(Assert.Single(lantern.GetComponentsInChildren<Renderer>(true)).materials);
            Assert.Equal("Japanese Stone Lantern Small\n[<color=yellow><b>E</b></color>] Change Light Color", ((Hoverable)lamp).GetHoverText());

            foreach (Color colour in colours)
            {
                Assert.True(lamp.Interact(null, false, false));
                // For the first press, the emission is (0.78, 0.68, 0.88) times 3, which is
                // RGBA(2.340, 2.040, 2.640, 3.000), because the Color operator scales alpha as
                // well.
                Assert.Equal((colour, 2.5f, true, colour * 3f), (light.color, light.intensity, light.enabled, bulb.GetColor("_EmissionColor")));
                Assert.True(bulb.IsKeywordEnabled("_EMISSION"));
            }

            // The seventeenth press turns the lamp off, so one cycle has sixteen colours and an
            // off state.
            lamp.Interact(null, false, false);
            Assert.Equal((0f, false, Color.black), (light.intensity, light.enabled, bulb.GetColor("_EmissionColor")));
            lamp.Interact(null, false, false);
            Assert.Equal((colours[0], true), (light.color, light.enabled));

            // A held press and an item use both return false and change nothing; the next plain
            // press moves on to the second colour.
            Assert.False(lamp.Interact(null, true, false));
            Assert.False(lamp.UseItem(null, null));
            Assert.Equal(colours[0] * 3f, bulb.GetColor("_EmissionColor"));
            lamp.Interact(null, false, false);
            Assert.Equal(colours[1], light.color);
        }
    }
}
