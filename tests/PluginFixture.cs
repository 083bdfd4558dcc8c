/*
 * Builds the state that every test in the Plugin collection shares: an edited config file in a
 * fresh temporary folder, a ZNetScene holding the four effect prefabs, the plug-in, a call of
 * RegisterAllRelics with a null bundle whose piece count is kept, and then OnPrefabsRegistered.
 * Registered and Recipe read pieces back from PieceManager.
 */
using System.IO;
using System.Linq;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

namespace BrareNix.Tests
{
    // The registrar's state is static and binds once a process, so the plug-in starts once for the
    // whole collection, in a new game folder whose config file a user has edited.
    public class PluginFixture
    {
        public PluginFixture()
        {
            // The stub's config path is relative, so the folder is changed before the plug-in is
            // made.
            Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("game").FullName);
            Directory.CreateDirectory("BepInEx/config");
            // The tab name has spaces around it, and the recipes mix good entries with malformed
            // ones that the tests expect to be dropped.
            File.WriteAllLines("BepInEx/config/Syrino.RelicsExteriors.cfg", new[]
            {
                "[General]",
                "CustomHammerTab =  Relics ",
                "[Recipes]",
                "RWE_ItalianCypress0 = Wood:5; Stone: 2,Wood5,:3,Iron:,Wood:0,Wood:x",
                "RWE_ItalianCypress1 = Wood5,:3,Wood:0",
            });

            ZNetScene scene = new GameObject("_NetScene").AddComponent<ZNetScene>();
            foreach (string effect in new[] { "vfx_Place_wood", "sfx_build_hammer_wood", "vfx_destroyed", "sfx_wood_break" })
            {
                scene.m_prefabs.Add(new GameObject(effect));
            }

            Plugin = new GameObject("BepInEx_Manager").AddComponent<BrareNix>();
            RelicRegistrar.RegisterAllRelics(null);
            PiecesAfterNullBundle = PieceManager.Instance.Pieces.Count;
            PrefabManager.RegisterPrefabs();
        }

        public BrareNix Plugin { get; }

        public int PiecesAfterNullBundle { get; }

        public static CustomPiece Registered(string prefabName)
        {
            // Single throws when no piece, or more than one, has this name.
            return PieceManager.Instance.Pieces.Single(custom => custom.PiecePrefab.name == prefabName);
        }

        public static string[] Recipe(string prefabName)
        {
            return Registered(prefabName).Config.Requirements.Select(requirement => requirement.Item + ":" + requirement.Amount).ToArray();
        }
    }

    [CollectionDefinition("Plugin")]
    public class PluginCollection : ICollectionFixture<PluginFixture>
    {
    }
}
