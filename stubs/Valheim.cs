// Plain stand-in for the game's own types, in the global namespace as the game has them. It holds
// only the fields and calls that the plug-in, the example and the tests use; none of the game runs.
using System.Collections.Generic;
using UnityEngine;

public interface Hoverable
{
    string GetHoverText();
}

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);

    bool UseItem(Humanoid user, ItemDrop.ItemData item);
}

public class Humanoid : MonoBehaviour
{
}

public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
    }
}

public class Piece : MonoBehaviour
{
    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public int m_comfort;
    public bool m_groundOnly;
    public EffectList m_placeEffect = new EffectList();
}

public class ZNetView : MonoBehaviour
{
    public bool m_persistent;
    public bool m_syncInitialScale;
}

public class ZSyncTransform : MonoBehaviour
{
}

public class WearNTear : MonoBehaviour
{
    public float m_health = 100f;
    public bool m_noRoofWear;
    public EffectList m_destroyedEffect = new EffectList();
}

public class EffectList
{
    public EffectData[] m_effectPrefabs = new EffectData[0];

    public class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled = true;
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    public List<GameObject> m_prefabs = new List<GameObject>();

    private void Awake()
    {
        instance = this;
    }

    public GameObject GetPrefab(string name)
    {
        return m_prefabs.Find(prefab => prefab.name == name);
    }
}
