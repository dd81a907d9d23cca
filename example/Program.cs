// The start: this program does the game's and BepInEx's part, and no more, then prints what the plug-in shows.
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx;
using FarSightSpyglass;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;

// The config folder sits beside this program, so a second start finds what the first one saved.
Paths.ConfigPath = Path.Combine(AppContext.BaseDirectory, "BepInEx", "config");
// The spyglass is built from these two prefabs when vanilla prefabs are announced, so they are
// registered first. Each icon is named after its item, so the printed summary shows which icon the
// spyglass took.
PrefabManager.Instance.AddPrefab(ItemPrefab("Wishbone", "Wishbone icon"));
PrefabManager.Instance.AddPrefab(ItemPrefab("DvergrExtractor", "DvergrExtractor icon"));
// These entries resolve the boar's and the wet effect's $ tokens into readable words.
Localization.instance.AddWord("enemy_boar", "Boar");
Localization.instance.AddWord("se_wet", "Wet");

// Adding the component runs its Awake, which loads the plug-in. The printed name, version and GUID
// come from its BepInPlugin attribute.
FarSightSpyglassMod plugin = new GameObject("BepInEx_Manager").AddComponent<FarSightSpyglassMod>();
BepInPlugin info = plugin.GetType().GetCustomAttribute<BepInPlugin>();
Console.WriteLine($"Loaded {info.Name} {info.Version} ({info.GUID}), config {plugin.Config.ConfigFilePath}");

// Here the program plays the game's part by firing Jotunn's two ready events. The item, the recipe
// and the panels read below exist only after these run. Index 0 assumes the plug-in added exactly
// one item and one recipe.
PrefabManager.InvokeOnVanillaPrefabsAvailable();
GUIManager.InvokeOnCustomGUIAvailable();
Jotunn.Entities.CustomItem spyglass = ItemManager.Instance.Items[0];
ItemDrop.ItemData.SharedData shared = spyglass.ItemDrop.m_itemData.m_shared;
Jotunn.Configs.RecipeConfig recipe = ItemManager.Instance.Recipes[0].Recipe;
Console.WriteLine($"Item {spyglass.ItemPrefab.name}: \"{Localization.instance.Localize(shared.m_name)}\" - {Localization.instance.Localize(shared.m_description)}");
Console.WriteLine($"  {shared.m_itemType}, stack {shared.m_maxStackSize}, equip effect {(shared.m_equipStatusEffect == null ? "none" : "set")}, icon {shared.m_icons[0].name}");
Console.WriteLine($"  recipe: {string.Join(", ", recipe.Requirements.ConvertAll(r => $"{r.Amount} {r.Item}"))}, station '{recipe.CraftingStation}'");

// Waking a HUD runs the plug-in's postfix, which adds the toggle button read here.
Hud hud = new GameObject("Hud").AddComponent<Hud>();
GameObject toggle = hud.m_rootObject.transform.Find("SpyglassToggleButton").gameObject;
Console.WriteLine($"HUD woken: {Plain(toggle.GetComponent<Text>().text)}");

// The camera sits at the origin facing +z, so anything placed along +z is straight ahead of it.
GameObject cameraObject = new GameObject("GameCamera");
cameraObject.AddComponent<Camera>();
cameraObject.AddComponent<GameCamera>();
Player player = new GameObject("Player").AddComponent<Player>();
// The changelog postfix ignores any player that is not the local one, so this is set before
// OnSpawned.
Player.m_localPlayer = player;
player.OnSpawned();
// The note shows only when the saved last-seen version differs from the current one. A second
// start of this program therefore reports it as not shown.
Transform changelog = GUIManager.CustomGUIFront.transform.Find("SpyglassChangelogPanel");
Console.WriteLine(NoteShown()
    ? $"Changelog shown: {changelog.Find("Title").GetComponent<Text>().text}"
    : "Changelog not shown: this version's note was seen on an earlier start");
// The spyglass goes straight into the inventory, skipping the recipe. The creature panel shows
// only while the local player carries one.
player.GetInventory().AddItem(spyglass.ItemPrefab);
Console.WriteLine($"Crafted {Localization.instance.Localize(shared.m_name)} into the inventory");

// A level-3 boar 20 units in front of the camera, its collider on a child object.
GameObject boar = new GameObject("Boar");
Character character = boar.AddComponent<Character>();
character.m_name = "$enemy_boar";
character.m_faction = Character.Faction.AnimalsVeg;
// With level 3 and 45 of 180 health, the panel shows two stars and a quarter-full bar, as the
// creature tests expect.
character.m_level = 3;
character.m_health = 45f;
character.m_maxHealth = 180f;
// Tameable makes the status line read Wild / Tameable.
boar.AddComponent<Tameable>();
character.GetSEMan().GetStatusEffects().Add(new StatusEffect { m_name = "$se_wet", m_icon = new Sprite { name = "Wet icon" } });
// The character layer is in the plug-in's raycast mask. Because the collider is on a child, the
// plug-in has to look up the parent to find the Character.
GameObject body = new GameObject("Body") { layer = LayerMask.NameToLayer("character") };
body.transform.SetParent(boar.transform, false);
body.transform.position = new Vector3(0f, 0f, 20f);
// With radius 1 at 20 units, the ray from the camera enters the sphere at distance 19.
body.AddComponent<SphereCollider>().radius = 1f;

// The frame titles assume Far Sight starts on. The click and the use of the spyglass below each
// flip it.
Transform panel = GUIManager.CustomGUIFront.transform.Find("SpyglassPanel");
Frame("Looking at the boar");
toggle.GetComponent<Button>().onClick.Invoke();
Console.WriteLine($"HUD button clicked: {Plain(toggle.GetComponent<Text>().text)}; centre: {MessageHud.instance.m_centerText}");
Frame("Far Sight off");
// Using the spyglass flips Far Sight back on and leaves the right hand empty.
player.UseItem(player.GetInventory(), player.GetInventory().GetAllItems()[0], true);
Console.WriteLine($"Spyglass used: centre: {MessageHud.instance.m_centerText}; HUD: {Plain(toggle.GetComponent<Text>().text)}; in hand: {(player.m_rightItem == null ? "nothing" : "the spyglass")}");
Frame("Far Sight on again");
if (NoteShown())
{
    changelog.Find("Close").GetComponent<Button>().onClick.Invoke();
    Console.WriteLine($"Changelog closed: {(changelog.gameObject.activeSelf ? "still shown" : "hidden")}");
}

// Announcing vanilla prefabs a second time should add no second item or recipe; the printed counts
// show whether it does.
PrefabManager.InvokeOnVanillaPrefabsAvailable();
Console.WriteLine($"Vanilla prefabs again: {ItemManager.Instance.Items.Count} item, {ItemManager.Instance.Recipes.Count} recipe");
// The close above saved the version, so this spawn should not show the note.
player.OnSpawned();
Console.WriteLine($"Spawned again: changelog {(NoteShown() ? "shown" : "not shown")}");
Humanoid other = new GameObject("Other").AddComponent<Humanoid>();
// This humanoid is not the local player, so Far Sight is unaffected and the spyglass is not put in
// its hand.
other.UseItem(new Inventory(), player.GetInventory().GetAllItems()[0], false);
Console.WriteLine($"Another humanoid used the spyglass: Far Sight {(FarSightSpyglassMod.IsSpyglassToggled ? "still on" : "off")}, in its hand: {(other.m_rightItem == null ? "nothing" : "the spyglass")}");
// Any other item goes into the hand as usual.
player.UseItem(player.GetInventory(), new Inventory().AddItem(PrefabManager.Instance.GetPrefab("Wishbone")), true);
Console.WriteLine($"Wishbone used: in hand: {player.m_rightItem?.m_dropPrefab.name ?? "nothing"}");
// While the first HUD is alive, a second HUD gets no button; once the first is destroyed, a new
// HUD gets one.
Hud second = new GameObject("Hud").AddComponent<Hud>();
Console.WriteLine($"A second HUD woke: {second.m_rootObject.transform.childCount} new buttons");
UnityEngine.Object.Destroy(hud.gameObject);
Hud next = new GameObject("Hud").AddComponent<Hud>();
Console.WriteLine($"After the first HUD was destroyed, a new HUD woke: {Plain(next.m_rootObject.transform.Find("SpyglassToggleButton").GetComponent<Text>().text)}");
// At 200 units the boar is out of the ray's reach, so the panel hides.
body.transform.position = new Vector3(0f, 0f, 200f);
Frame("The boar 200 units away");

bool NoteShown() => changelog != null && changelog.gameObject.activeSelf;

void Frame(string title)
{
    // Runs one frame so the plug-in's Update refreshes the panel, then prints it.
    GameObject.RunFrame();
    if (!panel.gameObject.activeSelf)
    {
        Console.WriteLine($"{title}: panel hidden");
        return;
    }
    Transform bar = panel.Find("HealthBarBG");
    // The fill's anchorMax.x is the filled fraction of the health bar.
    Console.WriteLine($"{title}: panel shown\n  {Plain(panel.Find("TopText").GetComponent<Text>().text).Replace("\n", "\n  ")}"
        + $"\n  health bar {((RectTransform)bar.Find("HealthBarFill")).anchorMax.x:0.00} full, {bar.Find("HealthBarText").GetComponent<Text>().text}"
        + $"\n  {Plain(panel.Find("BottomText").GetComponent<Text>().text).Replace("\n", "\n  ")}\n  status icons: {panel.Find("IconContainer").childCount}");
}

static GameObject ItemPrefab(string name, string iconName)
{
    GameObject prefab = new GameObject(name);
    prefab.AddComponent<ItemDrop>().m_itemData.m_shared.m_icons = new[] { new Sprite { name = iconName } };
    return prefab;
}

// Removes everything between angle brackets, so <color=#00FF00>Boar</color> becomes Boar.
static string Plain(string richText) => Regex.Replace(richText, "<[^>]+>", "");
