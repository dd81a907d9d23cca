// Stand-in for the game's own classes, which its assembly keeps in the global namespace. It holds what the plug-in
// and its host call: characters with their data, the player and its inventory, items, the HUD, the camera, messages
// and localization. The methods the plug-in patches are kept from inlining, so the patches always run.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

public class Character : MonoBehaviour
{
    public enum Faction { Players, AnimalsVeg, ForestMonsters }

    public string m_name = "";
    public Faction m_faction;
    public int m_level = 1;
    public float m_health;
    public float m_maxHealth;
    private readonly SEMan seman = new SEMan();

    public int GetLevel() => m_level;
    public float GetHealth() => m_health;
    public float GetMaxHealth() => m_maxHealth;
    public virtual bool IsPlayer() => false;
    public SEMan GetSEMan() => seman;
}

public class Humanoid : Character
{
    // The item in hand.
    public ItemDrop.ItemData m_rightItem;

    /// <summary>
    /// Using an item here only puts it in the right hand, whatever its type, while the game's
    /// Humanoid.UseItem equips, unequips or consumes it according to its kind.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UseItem(Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui) => m_rightItem = item;
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    private readonly Inventory inventory = new Inventory();

    public override bool IsPlayer() => true;
    public Inventory GetInventory() => inventory;

    public void Message(MessageHud.MessageType type, string msg)
    {
        if (this == m_localPlayer) MessageHud.instance.ShowMessage(type, msg);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSpawned() { }
}

public class MessageHud
{
    public enum MessageType { TopLeft, Center }

    public static MessageHud instance = new MessageHud();
    // What the centre of the screen shows last.
    public string m_centerText = "";

    /// <summary>
    /// Only centre messages are kept in this stub, and TopLeft messages are dropped, unlike the
    /// game, which queues TopLeft messages and shows them in the top-left corner.
    /// </summary>
    public void ShowMessage(MessageType type, string text)
    {
        if (type == MessageType.Center) m_centerText = text;
    }
}

public class SEMan
{
    private readonly List<StatusEffect> statusEffects = new List<StatusEffect>();
    public List<StatusEffect> GetStatusEffects() => statusEffects;
}

public class StatusEffect
{
    public string m_name = "";
    public Sprite m_icon;
}

public class Tameable : MonoBehaviour
{
    public bool m_tamed;
    public bool IsTamed() => m_tamed;
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> items = new List<ItemDrop.ItemData>();

    public List<ItemDrop.ItemData> GetAllItems() => items;

    public ItemDrop.ItemData AddItem(GameObject prefab)
    {
        ItemDrop.ItemData item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
        item.m_dropPrefab = prefab;
        items.Add(item);
        return item;
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public enum ItemType { None, Material, Tool }

        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;

        // Items of one kind share their SharedData.
        public ItemData Clone() => (ItemData)MemberwiseClone();

        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public ItemType m_itemType;
            public int m_maxStackSize = 1;
            public Sprite[] m_icons = new Sprite[0];
            public StatusEffect m_equipStatusEffect;

            public SharedData Clone() => (SharedData)MemberwiseClone();
        }
    }
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;

    private void Awake() => instance = this;
}

public class Hud : MonoBehaviour
{
    public GameObject m_rootObject;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        m_rootObject = new GameObject("root");
        m_rootObject.transform.SetParent(transform, false);
    }
}

public class Localization
{
    public static Localization instance = new Localization();
    private readonly Dictionary<string, string> words = new Dictionary<string, string>();

    public void AddWord(string key, string word) => words[key] = word;

    // Replaces each $key that has a translation.
    public string Localize(string text) => Regex.Replace(text, @"\$(\w+)", m => words.TryGetValue(m.Groups[1].Value, out string word) ? word : m.Value);
}
