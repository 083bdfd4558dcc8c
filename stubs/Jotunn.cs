// Small working replacement for the Jotunn modding library, which no package registry here serves.
// It keeps the hammer tabs and pieces that a mod adds, refusing a second piece of one prefab name,
// and raises OnPrefabsRegistered when the host says that the game's prefabs are in place.
using System;
using System.Collections.Generic;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn
{
    public class Main
    {
        public const string ModGuid = "Jotunn";
    }
}

namespace Jotunn.Configs
{
    public class RequirementConfig
    {
        public RequirementConfig(string item, int amount, int amountPerLevel, bool recover)
        {
            Item = item;
            Amount = amount;
            AmountPerLevel = amountPerLevel;
            Recover = recover;
        }

        public string Item { get; set; }
        public int Amount { get; set; }
        public int AmountPerLevel { get; set; }
        public bool Recover { get; set; }
    }

    public class PieceConfig
    {
        public string PieceTable { get; set; }
        public string Category { get; set; }
        public string CraftingStation { get; set; }
        public RequirementConfig[] Requirements { get; set; } = new RequirementConfig[0];
    }
}

namespace Jotunn.Entities
{
    public class CustomPiece
    {
        public CustomPiece(GameObject piecePrefab, bool fixReference, PieceConfig pieceConfig)
        {
            PiecePrefab = piecePrefab;
            FixReference = fixReference;
            Config = pieceConfig;
        }

        public GameObject PiecePrefab { get; }
        public Piece Piece => PiecePrefab.GetComponent<Piece>();
        public bool FixReference { get; }
        public PieceConfig Config { get; }
    }
}

namespace Jotunn.Managers
{
    public class PieceManager
    {
        public static PieceManager Instance { get; } = new PieceManager();

        public List<string> Categories { get; } = new List<string>();
        public List<CustomPiece> Pieces { get; } = new List<CustomPiece>();

        public void AddPieceCategory(string name)
        {
            if (!Categories.Contains(name))
            {
                Categories.Add(name);
            }
        }

        public bool AddPiece(CustomPiece customPiece)
        {
            if (Pieces.Exists(piece => piece.PiecePrefab.name == customPiece.PiecePrefab.name))
            {
                Debug.LogWarning($"Piece {customPiece.PiecePrefab.name} was already added; the second one is refused.");
                return false;
            }

            Pieces.Add(customPiece);
            return true;
        }
    }

    public static class PrefabManager
    {
        public static event Action OnPrefabsRegistered;

        // The host calls this once the game's ZNetScene has woken, as the library does then.
        public static void RegisterPrefabs()
        {
            OnPrefabsRegistered?.Invoke();
        }
    }
}
