/*
 * Loads an asset bundle embedded in the plugin assembly and, once Jotunn raises its
 * prefabs-registered event, turns each prefab named in a fixed list into a buildable hammer piece.
 * The plugin's Awake binds the config entries and adds the hammer category first. It then finds
 * the embedded resource, loads the bundle from memory and subscribes RegisterNow to
 * PrefabManager.OnPrefabsRegistered. RelicRegistrar holds the shared static state: the bound
 * config entries and a flag that lets registration complete at most once. For each
 * RelicRegistration it loads the prefab, adds networking, Piece and WearNTear setup, effects, an
 * optional icon and a recipe, which comes from the config entry when that parses and from the
 * default list otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace BrareNix
{
    /// <summary>
    /// Declares the plugin to BepInEx and lists Jotunn and the plugin with GUID syrino.currency as
    /// dependencies, so BepInEx loads this plugin after them.
    /// </summary>
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [BepInDependency("syrino.currency")]
    public class BrareNix : BaseUnityPlugin
    {
        public const string PluginGUID = "Syrino.RelicsExteriors";
        public const string PluginName = "BrareNix";
        public const string PluginVersion = "1.0.1";

        /// <summary>
        /// Set only in Awake. It stays null if the resource is missing or fails to load, and
        /// RegisterNow then does nothing.
        /// </summary>
        private AssetBundle exteriorsBundle;

        /// <summary>
        /// Config is bound before GetAllCategories is read, because the category comes from the
        /// CustomHammerTab entry; read before binding, it would fall back to the default. Each
        /// error path returns before the event subscription, so in those cases no piece is ever
        /// registered.
        /// </summary>
        private void Awake()
        {
            RelicRegistrar.InitConfig(Config);
            foreach (string category in RelicRegistrar.GetAllCategories())
            {
                PieceManager.Instance.AddPieceCategory(category);
            }

            Assembly assembly = Assembly.GetExecutingAssembly();
            // Matches the resource by a case-insensitive substring, so any prefix or extension on
            // the manifest name is ignored. If several names contain it, the first one returned
            // wins.
            string resourceName = assembly
                .GetManifestResourceNames()
                .FirstOrDefault(name => name.ToLowerInvariant().Contains("syrinoexteriors"));

            if (string.IsNullOrEmpty(resourceName))
            {
                Logger.LogError("Could not find embedded asset bundle resource containing 'syrinoexteriors'.");
                return;
            }

            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    Logger.LogError($"Embedded asset bundle stream was null for '{resourceName}'.");
                    return;
                }

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    // The resource stream is copied into a byte array because
                    // AssetBundle.LoadFromMemory takes bytes, not a stream.
                    stream.CopyTo(memoryStream);
                    exteriorsBundle = AssetBundle.LoadFromMemory(memoryStream.ToArray());
                }
            }

            // LoadFromMemory gives null for data it cannot read as a bundle, and setup ends here
            // in that case.
            if (exteriorsBundle == null)
            {
                Logger.LogError("Failed to load Syrino Exteriors AssetBundle from embedded resource.");
                return;
            }

            // The bundle is loaded now, but the pieces are built only when Jotunn raises this
            // event.
            PrefabManager.OnPrefabsRegistered += RegisterNow;
        }

        /// <summary>
        /// Unsubscribes itself after the first run, so later raises of the event do not call it
        /// again. RegisterAllRelics also has its own guard against repeats.
        /// </summary>
        private void RegisterNow()
        {
            if (exteriorsBundle == null) return;

            RelicRegistrar.RegisterAllRelics(exteriorsBundle);
            PrefabManager.OnPrefabsRegistered -= RegisterNow;
            Logger.LogInfo($"{PluginName} {PluginVersion} loaded. Exterior prefabs registered.");
        }
    }

    /// <summary>
    /// Plain data for one piece: the bundle prefab name, shown name, default recipe, description
    /// and comfort value, with comfort defaulting to 0.
    /// </summary>
    public class RelicRegistration
    {
        public string PrefabName;
        public string DisplayName;
        /// <summary>
        /// Default recipe. It is used whenever the matching config entry is missing, blank or
        /// yields no valid entry, and it also seeds that entry's default text.
        /// </summary>
        public RequirementConfig[] Requirements;
        public string Description;
        public int Comfort;

        public RelicRegistration(string prefab, string display, RequirementConfig[] reqs, string desc, int comfort = 0)
        {
            PrefabName = prefab;
            DisplayName = display;
            Requirements = reqs;
            Description = desc;
            Comfort = comfort;
        }
    }

    /// <summary>
    /// Static holder of config and registration state. InitConfig must run before
    /// RegisterAllRelics, or every piece gets its default recipe and the default category.
    /// </summary>
    public static class RelicRegistrar
    {
        /// <summary>
        /// Set after the first completed run of RegisterAllRelics, so later calls return at once. A
        /// run stopped by a null bundle leaves it false.
        /// </summary>
        private static bool wasAlreadyRegistered = false;
        private static ConfigEntry<string> customHammerTabConfig;
        /// <summary>
        /// Keyed by prefab name, ignoring case, and filled by InitConfig. GetConfiguredRequirements
        /// reads from it.
        /// </summary>
        private static readonly Dictionary<string, ConfigEntry<string>> recipeConfigs = new Dictionary<string, ConfigEntry<string>>(StringComparer.OrdinalIgnoreCase);

        // Default recipes; the config file can override them per prefab.
        public static readonly List<RelicRegistration> AllRegistrations = new List<RelicRegistration>
        {
            new RelicRegistration("RWE_Japanese_Hanging_Lamp", "Japanese Hanging Lamp",
                new[] { new RequirementConfig("RWc_Bear", 5, 0, true) },
                "A Syrino exterior relic.", 0),

            new RelicRegistration("RWE_Japanese_Stone_Lantern_Small", "Japanese Stone Lantern Small",
                new[] { new RequirementConfig("RWc_Snake", 3, 0, true) },
                "A Syrino exterior relic.", 1),

            new RelicRegistration("RWE_Japanese_Stone_Lantern_Large", "Japanese Stone Lantern Large",
                new[] { new RequirementConfig("RWc_Snake", 5, 0, true) },
                "A Syrino exterior relic.", 0),

            new RelicRegistration("RWE_Japanese_Tori_Gate_Large", "Japanese Torii Gate Large",
                new[]
                {
                    new RequirementConfig("RWc_Deer", 100, 0, true),
                    new RequirementConfig("RWc_Bear", 5, 0, true),
                    new RequirementConfig("RWc_Snake", 5, 0, true),
                    new RequirementConfig("RWc_Wolf", 1, 0, true)
                },
                "A Syrino exterior relic.", 1),

            new RelicRegistration("RWE_Japanese_Tori_Gate_Tall", "Japanese Torii Gate Tall",
                new[]
                {
                    new RequirementConfig("RWc_Deer", 100, 0, true),
                    new RequirementConfig("RWc_Bear", 5, 0, true),
                    new RequirementConfig("RWc_Snake", 5, 0, true),
                    new RequirementConfig("RWc_Wolf", 1, 0, true)
                },
                "A Syrino exterior relic.", 0),

            new RelicRegistration("RWE_PedestalPlanter", "Pedestal Planter",
                new[] { new RequirementConfig("RWc_Deer", 12, 0, true) },
                "A Syrino exterior relic.", 0),

            new RelicRegistration("RWE_ItalianCypress0", "Italian Cypress 0",
                new[] { new RequirementConfig("RWc_Deer", 100, 0, true) },
                "A Syrino exterior relic.", 0),

            new RelicRegistration("RWE_ItalianCypress1", "Italian Cypress 1",
                new[] { new RequirementConfig("RWc_Deer", 100, 0, true) },
                "A Syrino exterior relic.", 0),

            new RelicRegistration("RWE_ItalianCypress2", "Italian Cypress 2",
                new[] { new RequirementConfig("RWc_Deer", 50, 0, true) },
                "A Syrino exterior relic.", 0),

            new RelicRegistration("RWE_ItalianCypress3", "Italian Cypress 3",
                new[] { new RequirementConfig("RWc_Deer", 25, 0, true) },
                "A Syrino exterior relic.", 0),

            new RelicRegistration("RWE_ItalianCypress4", "Italian Cypress 4",
                new[] { new RequirementConfig("RWc_Deer", 25, 0, true) },
                "A Syrino exterior relic.", 0),

            new RelicRegistration("RWE_ItalianCypress5", "Italian Cypress 5",
                new[] { new RequirementConfig("RWc_Deer", 25, 0, true) },
                "A Syrino exterior relic.", 0),

            new RelicRegistration("RWE_ItalianCypress6", "Italian Cypress 6",
                new[] { new RequirementConfig("RWc_Deer", 100, 0, true) },
                "A Syrino exterior relic.", 0),

            new RelicRegistration("RWE_ItalianCypress7", "Italian Cypress 7",
                new[] { new RequirementConfig("RWc_Deer", 100, 0, true) },
                "A Syrino exterior relic.", 0),

            new RelicRegistration("RWE_SM_ItalianCypress_Growing_A", "Italian Cypress Growing A",
                new[] { new RequirementConfig("RWc_Deer", 10, 0, true) },
                "A Syrino exterior relic.", 0),

            new RelicRegistration("RWE_SM_ItalianCypress_Growing_C", "Italian Cypress Growing C",
                new[] { new RequirementConfig("RWc_Deer", 15, 0, true) },
                "A Syrino exterior relic.", 0),

            new RelicRegistration("RWE_SM_ItalianCypress_Growing_E", "Italian Cypress Growing E",
                new[] { new RequirementConfig("RWc_Deer", 10, 0, true) },
                "A Syrino exterior relic.", 0),

            new RelicRegistration("RWE_SM_ItalianCypress_Large_A", "Italian Cypress Large A",
                new[] { new RequirementConfig("RWc_Deer", 40, 0, true) },
                "A Syrino exterior relic.", 0),

            new RelicRegistration("RWE_SM_ItalianCypress_Large_B", "Italian Cypress Large B",
                new[] { new RequirementConfig("RWc_Deer", 30, 0, true) },
                "A Syrino exterior relic.", 0),

            new RelicRegistration("RWE_SM_ItalianCypress_Large_B1", "Italian Cypress Large B1",
                new[] { new RequirementConfig("RWc_Deer", 80, 0, true) },
                "A Syrino exterior relic.", 0),

            new RelicRegistration("RWE_SM_ItalianCypress_Massive", "Italian Cypress Massive",
                new[] { new RequirementConfig("RWc_Deer", 70, 0, true) },
                "A Syrino exterior relic.", 0),

            new RelicRegistration("RWE_SM_ItalianCypress_Medium_B", "Italian Cypress Medium B",
                new[] { new RequirementConfig("RWc_Deer", 20, 0, true) },
                "A Syrino exterior relic.", 0)
        };

        /// <summary>
        /// A null config leaves both settings unbound. The tab entry and the recipe entries are
        /// each bound at most once, so a repeated call keeps the entries from the first call.
        /// </summary>
        public static void InitConfig(ConfigFile config)
        {
            if (config == null)
            {
                return;
            }

            if (customHammerTabConfig == null)
            {
                customHammerTabConfig = config.Bind(
                    "General",
                    "CustomHammerTab",
                    "Syrino",
                    "Hammer tab/category used by BrareNix pieces. Restart Valheim after changing this setting.");
            }

            if (recipeConfigs.Count > 0)
            {
                return;
            }

            foreach (RelicRegistration registration in AllRegistrations)
            {
                // The default value is the default recipe written back as Item:Amount pairs. For
                // the tall gate that gives RWc_Deer:100,RWc_Bear:5,RWc_Snake:5,RWc_Wolf:1.
                recipeConfigs[registration.PrefabName] = config.Bind(
                    "Recipes",
                    registration.PrefabName,
                    string.Join(",", Array.ConvertAll(registration.Requirements, requirement => $"{requirement.Item}:{requirement.Amount}")),
                    "Build recipe for this prefab. Format: ItemPrefab:Amount. Separate multiple requirements with commas, for example: Coins:1,Wood:5. Restart Valheim after changing this setting.");
            }
        }

        /// <summary>
        /// Loads and registers every entry in list order. A failed entry is logged and counted but
        /// does not stop the rest.
        /// </summary>
        public static void RegisterAllRelics(AssetBundle bundle)
        {
            if (wasAlreadyRegistered) return;

            if (bundle == null)
            {
                Debug.LogError("[BrareNix] AssetBundle is null. Registration stopped.");
                return;
            }

            int success = 0;
            int failed = 0;

            foreach (RelicRegistration reg in AllRegistrations)
            {
                if (RegisterRelic(bundle, reg))
                    success++;
                else
                    failed++;
            }

            wasAlreadyRegistered = true;

            // With the 22 listed entries and one prefab absent from the bundle, this logs
            // Registered 21/22 relics. Failed: 1.
            Debug.Log($"[BrareNix] Registered {success}/{AllRegistrations.Count} relics. Failed: {failed}.");
        }

        /// <summary>
        /// Returns false without registering when the bundle or entry is unusable or the prefab is
        /// absent. Otherwise it changes the loaded prefab object directly and hands it to Jotunn.
        /// </summary>
        private static bool RegisterRelic(AssetBundle bundle, RelicRegistration reg)
        {
            if (bundle == null) return false;

            if (reg == null || string.IsNullOrWhiteSpace(reg.PrefabName))
            {
                Debug.LogWarning("[BrareNix] Skipped a null or empty relic registration.");
                return false;
            }

            GameObject prefab = bundle.LoadAsset<GameObject>(reg.PrefabName);

            if (prefab == null)
            {
                Debug.LogWarning("[BrareNix] Missing prefab in AssetBundle: " + reg.PrefabName);
                return false;
            }

            // AttachTo below matches on prefab.name, so the name must be set before that call.
            prefab.name = reg.PrefabName;

            ZNetView netView = prefab.GetComponent<ZNetView>();
            if (netView == null)
            {
                netView = prefab.AddComponent<ZNetView>();
            }

            // A persistent view makes placed instances save with the world, and the initial scale
            // is synced to other clients.
            netView.m_persistent = true;
            netView.m_syncInitialScale = true;

            // Adds transform syncing only when it is absent, so an existing component is not
            // duplicated.
            if (!prefab.GetComponent<ZSyncTransform>())
            {
                prefab.AddComponent<ZSyncTransform>();
            }

            // An existing Piece is reused and only a missing one is added. The same pattern
            // applies to WearNTear below.
            Piece piece = prefab.GetComponent<Piece>() ?? prefab.AddComponent<Piece>();

            // Visible piece metadata.
            piece.m_name = reg.DisplayName;
            piece.m_description = reg.Description;
            piece.m_comfort = reg.Comfort;
            // Allows placement on built pieces as well as on the ground.
            piece.m_groundOnly = false;

            // Japanese lantern bulb color cycler. No-op on non-lantern prefabs.
            JapaneseStoneLampColorCycler.AttachTo(prefab);

            // Placement/destruction effects, added only when the game prefabs exist. If
            // ZNetScene.instance is null, every lookup yields null and the effect lists stay empty.
            GameObject placeDustVfx = ZNetScene.instance?.GetPrefab("vfx_Place_wood");
            GameObject placeSfx = ZNetScene.instance?.GetPrefab("sfx_build_hammer_wood");
            GameObject destroyedVfx = ZNetScene.instance?.GetPrefab("vfx_destroyed");
            GameObject destroyedSfx = ZNetScene.instance?.GetPrefab("sfx_wood_break");

            // When no lookup succeeds, the array stays empty and placing plays no effects.
            EffectList placeEffect = new EffectList();
            List<EffectList.EffectData> placeEffects = new List<EffectList.EffectData>();

            if (placeDustVfx != null)
            {
                placeEffects.Add(new EffectList.EffectData
                {
                    m_prefab = placeDustVfx,
                    m_enabled = true
                });
            }

            if (placeSfx != null)
            {
                placeEffects.Add(new EffectList.EffectData
                {
                    m_prefab = placeSfx,
                    m_enabled = true
                });
            }

            // The array holds the dust effect and then the sound, including only those that were
            // found.
            placeEffect.m_effectPrefabs = placeEffects.ToArray();
            piece.m_placeEffect = placeEffect;

            // Custom WearNTear settings.
            WearNTear wearNTear = prefab.GetComponent<WearNTear>() ?? prefab.AddComponent<WearNTear>();

            // Huge health number so the piece is practically indestructible.
            wearNTear.m_health = 1000000f;

            // Keeps rain/environment wear off.
            wearNTear.m_noRoofWear = true;

            // Built the same way as the place effects, but from the destruction prefabs.
            EffectList destroyedEffect = new EffectList();
            List<EffectList.EffectData> destroyedEffects = new List<EffectList.EffectData>();

            if (destroyedVfx != null)
            {
                destroyedEffects.Add(new EffectList.EffectData
                {
                    m_prefab = destroyedVfx,
                    m_enabled = true
                });
            }

            if (destroyedSfx != null)
            {
                destroyedEffects.Add(new EffectList.EffectData
                {
                    m_prefab = destroyedSfx,
                    m_enabled = true
                });
            }

            destroyedEffect.m_effectPrefabs = destroyedEffects.ToArray();
            wearNTear.m_destroyedEffect = destroyedEffect;

            // Optional icon, only if the bundle contains a Sprite with the same name. Otherwise
            // the prefab keeps whatever icon it already had.
            Sprite icon = bundle.LoadAsset<Sprite>(reg.PrefabName);
            if (icon != null)
            {
                piece.m_icon = icon;
            }

            // Hammer tab and recipe.
            PieceConfig pieceConfig = new PieceConfig
            {
                PieceTable = "Hammer",
                Category = GetConfiguredCategory(),
                CraftingStation = "piece_workbench",
                Requirements = GetConfiguredRequirements(reg)
            };

            // The category string matches the one added in Awake through GetAllCategories, since
            // both read the same setting.
            PieceManager.Instance.AddPiece(new CustomPiece(prefab, true, pieceConfig));

            return true;
        }

        /// <summary>
        /// Parses the config entry for this prefab. Any path that cannot produce at least one valid
        /// requirement returns the registration's default array. Example: "Coins:1; Wood:x,
        /// Stone:3" splits into three entries; Wood:x fails to parse and is skipped, leaving Coins
        /// 1 and Stone 3.
        /// </summary>
        private static RequirementConfig[] GetConfiguredRequirements(RelicRegistration reg)
        {
            if (reg == null || string.IsNullOrWhiteSpace(reg.PrefabName))
            {
                // A null registration yields null. A blank prefab name has no config key, so the
                // default is returned.
                return reg != null ? reg.Requirements : null;
            }

            if (!recipeConfigs.TryGetValue(reg.PrefabName, out ConfigEntry<string> recipeConfig) || recipeConfig == null)
            {
                return reg.Requirements;
            }

            string configuredRecipe = recipeConfig.Value;
            if (string.IsNullOrWhiteSpace(configuredRecipe))
            {
                Debug.LogWarning($"[BrareNix] Empty recipe config for {reg.PrefabName}. Using the default recipe.");
                return reg.Requirements;
            }

            List<RequirementConfig> requirements = new List<RequirementConfig>();
            // Commas and semicolons both separate entries, and empty pieces, such as those left by
            // a trailing comma, are dropped.
            string[] entries = configuredRecipe.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string entry in entries)
            {
                string trimmedEntry = entry.Trim();
                int separatorIndex = trimmedEntry.IndexOf(':');

                // Rejects a missing colon (index -1), a leading colon as in ":5" (index 0) and a
                // trailing colon as in "Wood:".
                if (separatorIndex <= 0 || separatorIndex >= trimmedEntry.Length - 1)
                {
                    Debug.LogWarning($"[BrareNix] Invalid recipe entry '{trimmedEntry}' for {reg.PrefabName}. Expected ItemPrefab:Amount.");
                    continue;
                }

                // Everything after the first colon is the amount, so "A:B:3" gives the amount text
                // "B:3", which then fails to parse.
                string itemName = trimmedEntry.Substring(0, separatorIndex).Trim();
                string amountText = trimmedEntry.Substring(separatorIndex + 1).Trim();

                // The amount must parse as a positive int. Text such as "0", "-2" or a value
                // beyond the int range is skipped.
                if (string.IsNullOrWhiteSpace(itemName) || !int.TryParse(amountText, out int amount) || amount <= 0)
                {
                    Debug.LogWarning($"[BrareNix] Invalid recipe entry '{trimmedEntry}' for {reg.PrefabName}. Expected ItemPrefab:Amount with an amount greater than zero.");
                    continue;
                }

                // Built with the same extra arguments as the defaults: 0 and true.
                requirements.Add(new RequirementConfig(itemName, amount, 0, true));
            }

            // The default applies only when every entry was rejected. A partly valid string keeps
            // just its valid entries.
            if (requirements.Count == 0)
            {
                Debug.LogWarning($"[BrareNix] No valid configured requirements for {reg.PrefabName}. Using the default recipe.");
                return reg.Requirements;
            }

            return requirements.ToArray();
        }

        /// <summary>
        /// Read both by GetAllCategories in Awake and by each RegisterRelic call, so both see the
        /// same value while the setting is unchanged.
        /// </summary>
        private static string GetConfiguredCategory()
        {
            // Yields null before InitConfig has bound the entry, which leads to the fallback
            // below.
            string configuredCategory = customHammerTabConfig?.Value;

            // A blank or missing setting falls back to "Syrino". Other values are trimmed.
            return string.IsNullOrWhiteSpace(configuredCategory)
                ? "Syrino"
                : configuredCategory.Trim();
        }

        /// <summary>
        /// Has a single element, so Awake adds exactly one hammer category.
        /// </summary>
        public static IEnumerable<string> GetAllCategories()
        {
            return new[] { GetConfiguredCategory() };
        }
    }
}
