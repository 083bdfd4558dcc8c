// Plays the host's part: the game's ZNetScene with its effect prefabs, the loader that starts the
// plug-in in the folder it is run from, and a player who aims at a stone lantern and presses E.
using System;
using System.Linq;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        // Its Awake, run at once by the stub's AddComponent, sets ZNetScene.instance, and the four
        // names are the prefabs that the tests find in the gate's place and destroyed effect
        // lists.
        ZNetScene scene = new GameObject("_NetScene").AddComponent<ZNetScene>();
        foreach (string effect in new[] { "vfx_Place_wood", "sfx_build_hammer_wood", "vfx_destroyed", "sfx_wood_break" })
        {
            scene.m_prefabs.Add(new GameObject(effect));
        }

        new GameObject("BepInEx_Manager").AddComponent<BrareNix.BrareNix>();
        // Raising OnPrefabsRegistered is what fills PieceManager; the fixture counts no pieces
        // before it, so this call must follow the plug-in's creation and come before the listing
        // below.
        PrefabManager.RegisterPrefabs();

        // The RWc_* recipe items belong to another plug-in, so they are shown by name only.
        Console.WriteLine("Hammer tabs: " + string.Join(", ", PieceManager.Instance.Categories));
        foreach (CustomPiece custom in PieceManager.Instance.Pieces)
        {
            Piece piece = custom.Piece;
            WearNTear wearNTear = custom.PiecePrefab.GetComponent<WearNTear>();
            Console.WriteLine($"{custom.PiecePrefab.name} | {piece.m_name} | {piece.m_description} | {custom.Config.PieceTable} tab {custom.Config.Category}"
                + $" | {custom.Config.CraftingStation} | comfort {piece.m_comfort}"
                + $" | recipe {string.Join(", ", custom.Config.Requirements.Select(requirement => requirement.Item + " " + requirement.Amount))}"
                + $" | persistent {custom.PiecePrefab.GetComponent<ZNetView>().m_persistent} | health {wearNTear.m_health}"
                + $" | effects: {piece.m_placeEffect.m_effectPrefabs.Length} place, {wearNTear.m_destroyedEffect.m_effectPrefabs.Length} destroyed");
        }

        string lanternName = args.Length > 0 ? args[0] : "RWE_Japanese_Stone_Lantern_Small";
        // The first argument picks the piece by prefab name; FirstOrDefault gives null when
        // nothing matches, and the ?. on the next line carries that null into target.
        GameObject lantern = PieceManager.Instance.Pieces.Select(custom => custom.PiecePrefab).FirstOrDefault(prefab => prefab.name == lanternName);
        // GetComponentsInChildren lists the prefab itself before its children, and only an
        // Interactable that is also Hoverable is taken, which the cast in the prompt line relies
        // on.
        Interactable target = lantern?.GetComponentsInChildren<Interactable>(true).FirstOrDefault(found => found is Hoverable);
        if (target == null)
        {
            Console.WriteLine($"{lanternName} is no registered lantern.");
            return;
        }

        Console.WriteLine($"Aiming at {lanternName}. Type e to press E, hold for a held-key repeat.");
        Humanoid player = new GameObject("Player").AddComponent<Humanoid>();
        Light light = lantern.GetComponentsInChildren<Light>(true).First();
        // Reading materials now makes the renderer's own copies, and later reads return those same
        // copies, so bulb shows the emission that each press sets.
        Material bulb = lantern.GetComponentsInChildren<Renderer>(true).SelectMany(renderer => renderer.materials).First(material => material.name.Contains("Bolb"));
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string command = line.Trim();
            if (command == "e" || command == "hold")
            {
                // hold is sent as a held key; the tests show that a held press returns false and
                // leaves the colour as it was.
                target.Interact(player, command == "hold", false);
            }

            Console.WriteLine($"> {command}: {((Hoverable)target).GetHoverText().Replace("\n", " ")} | light {light.color} intensity {light.intensity} on {light.enabled}"
                + $" | bulb emission {bulb.GetColor("_EmissionColor")}");
        }
    }
}
