// Stand-in for Jotunn, the mod library that the game loads beside BepInEx. It holds what the plug-in calls: the two
// events (raised here by the host), the game's prefabs, custom items cloned from them, the items and recipes added,
// translations handed to the game's Localization, the custom GUI canvas and buttons, and the compatibility attribute.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Jotunn
{
    public class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { NotEnforced, EveryoneMustHaveMod }

    public enum VersionStrictness { None, Major, Minor, Patch }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion) { }
    }
}

namespace Jotunn.Configs
{
    public class ItemConfig
    {
        public string Name;
        public string Description;
    }

    public class RequirementConfig
    {
        public string Item;
        public int Amount;
        public int AmountPerLevel;
        public bool Recover;

        public RequirementConfig(string item, int amount, int amountPerLevel, bool recover)
        {
            Item = item;
            Amount = amount;
            AmountPerLevel = amountPerLevel;
            Recover = recover;
        }
    }

    public class RecipeConfig
    {
        public string Item;
        public string CraftingStation;
        public List<RequirementConfig> Requirements { get; } = new List<RequirementConfig>();

        public void AddRequirement(RequirementConfig requirement) => Requirements.Add(requirement);
    }
}

namespace Jotunn.Entities
{
    using Jotunn.Configs;
    using Jotunn.Managers;

    public class CustomLocalization
    {
        internal readonly Dictionary<string, Dictionary<string, string>> Translations = new Dictionary<string, Dictionary<string, string>>();

        public void AddTranslation(ref string language, Dictionary<string, string> localization) => Translations[language] = localization;
    }

    public class CustomItem
    {
        public GameObject ItemPrefab { get; }
        public ItemDrop ItemDrop { get; }

        // A new prefab under the given name whose item is a copy of the base prefab's, with the config's texts.
        public CustomItem(string name, string basePrefabName, ItemConfig itemConfig)
        {
            ItemDrop.ItemData baseItem = PrefabManager.Instance.GetPrefab(basePrefabName).GetComponent<ItemDrop>().m_itemData;
            ItemPrefab = new GameObject(name);
            ItemDrop = ItemPrefab.AddComponent<ItemDrop>();
            ItemDrop.m_itemData = baseItem.Clone();
            ItemDrop.m_itemData.m_shared = baseItem.m_shared.Clone();
            ItemDrop.m_itemData.m_dropPrefab = ItemPrefab;
            ItemDrop.m_itemData.m_shared.m_name = itemConfig.Name;
            ItemDrop.m_itemData.m_shared.m_description = itemConfig.Description;
        }
    }

    public class CustomRecipe
    {
        public RecipeConfig Recipe { get; }

        public CustomRecipe(RecipeConfig recipeConfig) => Recipe = recipeConfig;
    }
}

namespace Jotunn.Managers
{
    using Jotunn.Entities;

    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new PrefabManager();
        public static event Action OnVanillaPrefabsAvailable;
        private readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        // The game's prefabs, as the host registers them.
        public void AddPrefab(GameObject prefab) => prefabs[prefab.name] = prefab;
        public GameObject GetPrefab(string name) => prefabs.TryGetValue(name, out GameObject prefab) ? prefab : null;

        // Raised by the host once the game's prefabs are loaded.
        public static void InvokeOnVanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();
    }

    public class ItemManager
    {
        public static ItemManager Instance { get; } = new ItemManager();
        public List<CustomItem> Items { get; } = new List<CustomItem>();
        public List<CustomRecipe> Recipes { get; } = new List<CustomRecipe>();

        public void AddItem(CustomItem customItem) => Items.Add(customItem);
        public void AddRecipe(CustomRecipe customRecipe) => Recipes.Add(customRecipe);
    }

    public class LocalizationManager
    {
        public static LocalizationManager Instance { get; } = new LocalizationManager();

        // The game plays in English here, so the English translations are the ones handed on.
        public void AddLocalization(CustomLocalization customLocalization)
        {
            if (!customLocalization.Translations.TryGetValue("English", out Dictionary<string, string> words)) return;
            foreach (KeyValuePair<string, string> word in words) Localization.instance.AddWord(word.Key, word.Value);
        }
    }

    public class GUIManager
    {
        public static GUIManager Instance { get; } = new GUIManager();
        public static GameObject CustomGUIFront { get; private set; }
        public static event Action OnCustomGUIAvailable;
        public Font AveriaSerifBold { get; } = new Font { name = "AveriaSerifBold" };

        // Raised by the host once the game's GUI exists; the canvas is made on the first call.
        public static void InvokeOnCustomGUIAvailable()
        {
            if (CustomGUIFront == null) CustomGUIFront = new GameObject("CustomGUIFront");
            OnCustomGUIAvailable?.Invoke();
        }

        // A button with its label, placed on the parent as asked.
        public GameObject CreateButton(string text, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, float width, float height)
        {
            GameObject button = new GameObject(text);
            button.transform.SetParent(parent, false);
            RectTransform rect = button.GetComponent<RectTransform>();
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.anchoredPosition = position;
            rect.sizeDelta = new Vector2(width, height);
            button.AddComponent<Image>();
            button.AddComponent<Button>();
            GameObject label = new GameObject("Text");
            label.transform.SetParent(button.transform, false);
            Text labelText = label.AddComponent<Text>();
            labelText.font = AveriaSerifBold;
            labelText.text = text;
            return button;
        }
    }
}
