/*
 * Sets up the game's and BepInEx's side once for the whole test run, in a static constructor. It
 * creates a fresh config folder, registers the Wishbone and DvergrExtractor prefabs, loads the
 * plug-in, and adds a camera, the local player and a HUD. The prefabs are registered before
 * anything fires the vanilla-prefab event, which builds the spyglass from them. Spyglass and Gui
 * fire Jotunn's ready events on every call; the item tests expect one item and one recipe even so.
 */
using System;
using System.IO;
using BepInEx;
using FarSightSpyglass;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The game wakes a plug-in once and every Awake patches again, so all tests share one host and run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FarSightSpyglass.Tests
{
    // Does the game's and BepInEx's part once for the whole test run.
    internal static class Host
    {
        /// <summary>
        /// A new folder named by a GUID means each run starts with no saved config and no saved
        /// LastSeenVersion.
        /// </summary>
        public static readonly string ConfigFile = Path.Combine(Path.GetTempPath(), "farsight-tests-" + Guid.NewGuid(), "com.norlafen.farsightspyglass.cfg");
        public static readonly GameObject Wishbone = ItemPrefab("Wishbone");
        public static readonly Sprite ExtractorIcon = new Sprite();
        public static readonly FarSightSpyglassMod Plugin;
        public static readonly Player Player;
        /// <summary>
        /// Not readonly, because the HUD test destroys this HUD and stores its replacement here.
        /// </summary>
        public static Hud Hud;

        static Host()
        {
            Paths.ConfigPath = Path.GetDirectoryName(ConfigFile);
            // The Wishbone gets an equip effect and a stack of 50, so the item tests can check
            // that the spyglass has neither.
            Wishbone.GetComponent<ItemDrop>().m_itemData.m_shared.m_equipStatusEffect = new StatusEffect();
            Wishbone.GetComponent<ItemDrop>().m_itemData.m_shared.m_maxStackSize = 50;
            PrefabManager.Instance.AddPrefab(Wishbone);
            GameObject extractor = ItemPrefab("DvergrExtractor");
            // The icon is kept as a field so a test can check that the spyglass carries this very
            // instance.
            extractor.GetComponent<ItemDrop>().m_itemData.m_shared.m_icons = new[] { ExtractorIcon };
            PrefabManager.Instance.AddPrefab(extractor);
            Plugin = new GameObject("BepInEx_Manager").AddComponent<FarSightSpyglassMod>();
            GameObject camera = new GameObject("GameCamera");
            camera.AddComponent<Camera>();
            camera.AddComponent<GameCamera>();
            Player = new GameObject("Player").AddComponent<Player>();
            // The plug-in only responds to spawns and item use by the local player, so this has to
            // be set before any test spawns or uses items.
            Player.m_localPlayer = Player;
            Hud = new GameObject("Hud").AddComponent<Hud>();
        }

        public static CustomItem Spyglass()
        {
            PrefabManager.InvokeOnVanillaPrefabsAvailable();
            return ItemManager.Instance.Items[0];
        }

        public static Transform Gui(string panelName)
        {
            GUIManager.InvokeOnCustomGUIAvailable();
            return GUIManager.CustomGUIFront.transform.Find(panelName);
        }

        public static Text ToggleLabel() => Hud.m_rootObject.transform.Find("SpyglassToggleButton").GetComponent<Text>();

        private static GameObject ItemPrefab(string name) => new GameObject(name).AddComponent<ItemDrop>().gameObject;
    }
}
