/*
 * Adds a craftable spyglass item to Valheim through Jotunn and, while the local player carries it
 * and the toggle is on, shows a panel about the creature under the camera's centre. Awake
 * registers callbacks that build the item once prefabs exist and build the hidden panel once the
 * custom GUI canvas exists. A Harmony prefix on Humanoid.UseItem flips the static toggle instead
 * of equipping the item. Each frame, Update checks toggle, inventory and a camera raycast, then
 * either hides the panel or calls UpdateUI to fill the shared text, bar and icon references.
 */
using UnityEngine;
using UnityEngine.UI;
using BepInEx;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using System.Collections.Generic;

namespace FarSightSpyglass
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    public partial class FarSightSpyglassMod : BaseUnityPlugin
    {
        /// <summary>
        /// These constants feed the BepInPlugin attribute, and with EveryoneMustHaveMod and Minor
        /// strictness Jotunn expects every peer to run this mod with the same major and minor
        /// version, so changing the middle part of PluginVersion affects who can play together.
        /// </summary>
        public const string PluginGUID = "com.norlafen.farsightspyglass";
        public const string PluginName = "Far Sight Spyglass";
        public const string PluginVersion = "1.0.1";

        /// <summary>
        /// Created by CreateCustomUI and rewritten by UpdateUI every frame a creature is targeted;
        /// they stay null until the GUI callback runs, which Update guards through spyglassUI.
        /// </summary>
        private GameObject spyglassUI;
        private Text topText;
        private RectTransform healthBarFill;
        private Text healthBarText;
        private Text bottomText;
        private GameObject iconContainer;
        
        /// <summary>
        /// Static so the static Harmony prefix can flip it; it starts true, so the panel works as
        /// soon as the item is in the inventory.
        /// </summary>
        public static bool IsSpyglassToggled = true;

        private void Awake()
        {
            LastSeenVersion = Config.Bind("Hidden", "LastSeenVersion", "", "Tracks the last version the changelog was shown for.");
            // Applies the Harmony attributes declared on this class, which here is UseItemPatch.
            Harmony.CreateAndPatchAll(typeof(FarSightSpyglassMod));

            PrefabManager.OnVanillaPrefabsAvailable += AddSpyglassItem;
            GUIManager.OnCustomGUIAvailable += CreateCustomUI;
        }

        /// <summary>
        /// Returning false skips the game's own UseItem for this item whoever uses it, but only the
        /// local player's use flips the toggle and shows the message.
        /// </summary>
        [HarmonyPatch(typeof(Humanoid), "UseItem")]
        [HarmonyPrefix]
        public static bool UseItemPatch(Humanoid __instance, ItemDrop.ItemData item)
        {
            // The prefab name must match the one given to the CustomItem in AddSpyglassItem and
            // the one Update searches for.
            if (item != null && item.m_dropPrefab != null && item.m_dropPrefab.name == "FarSightSpyglass")
            {
                Player player = __instance as Player;
                if (player != null && player == Player.m_localPlayer)
                {
                    IsSpyglassToggled = !IsSpyglassToggled;
                    player.Message(MessageHud.MessageType.Center, IsSpyglassToggled ? "Far Sight: ON" : "Far Sight: OFF");
                    UpdateToggleTextUI();
                }
                return false; // Prevent the game from putting the item in hand
            }
            return true;
        }

        private void AddSpyglassItem()
        {
            // Unsubscribes first so the item and recipe are registered only once even if the event
            // fires again.
            PrefabManager.OnVanillaPrefabsAvailable -= AddSpyglassItem;

            CustomLocalization localization = new CustomLocalization();
            string english = "English";
            localization.AddTranslation(ref english, new Dictionary<string, string>
            {
                { "item_farsightspyglass", PluginName },
                { "item_farsightspyglass_desc", "Reveals health, information and stats about creatures from a distance." }
            });
            LocalizationManager.Instance.AddLocalization(localization);

            RecipeConfig recipeConfig = new RecipeConfig();
            recipeConfig.Item = "FarSightSpyglass";
            // Each requirement takes four of the material, adds nothing per upgrade level and is
            // recovered when the item is taken apart.
            recipeConfig.AddRequirement(new RequirementConfig("Stone", 4, 0, true));
            recipeConfig.AddRequirement(new RequirementConfig("Flint", 4, 0, true));
            recipeConfig.CraftingStation = string.Empty; // Hand-craftable

            ItemConfig spyglassConfig = new ItemConfig();
            spyglassConfig.Name = "$item_farsightspyglass";
            spyglassConfig.Description = "$item_farsightspyglass_desc";

            // Clones the vanilla Wishbone; the next lines remove its equip status effect, mark it
            // as a tool and stop it stacking.
            CustomItem spyglassItem = new CustomItem("FarSightSpyglass", "Wishbone", spyglassConfig);
            spyglassItem.ItemDrop.m_itemData.m_shared.m_equipStatusEffect = null;
            spyglassItem.ItemDrop.m_itemData.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Tool;
            spyglassItem.ItemDrop.m_itemData.m_shared.m_maxStackSize = 1;

            // Use the Dvergr extractor's icon
            GameObject extractorPrefab = PrefabManager.Instance.GetPrefab("DvergrExtractor");
            // If the extractor prefab is not found, the item keeps the icon it copied from the
            // Wishbone.
            if (extractorPrefab != null)
            {
                Sprite icon = extractorPrefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_icons[0];
                spyglassItem.ItemDrop.m_itemData.m_shared.m_icons = new Sprite[] { icon };
            }

            ItemManager.Instance.AddItem(spyglassItem);
            ItemManager.Instance.AddRecipe(new CustomRecipe(recipeConfig));
        }

        private void CreateCustomUI()
        {
            // Keeps a second GUI callback from building a duplicate panel; a destroyed panel
            // compares equal to null in Unity, so it would be rebuilt.
            if (spyglassUI != null) return;

            GameObject canvas = GUIManager.CustomGUIFront;
            spyglassUI = new GameObject("SpyglassPanel");
            spyglassUI.transform.SetParent(canvas.transform, false);

            Image bg = spyglassUI.AddComponent<Image>();
            bg.color = new Color(0.05f, 0.05f, 0.05f, 0.85f);
            RectTransform panRt = spyglassUI.GetComponent<RectTransform>();
            panRt.anchorMin = new Vector2(0.5f, 0.5f);
            panRt.anchorMax = new Vector2(0.5f, 0.5f);
            // Anchored to the screen centre and shifted 200 units right, so it sits beside the
            // crosshair.
            panRt.anchoredPosition = new Vector2(200f, 0f);
            panRt.sizeDelta = new Vector2(250f, 0f); // Fixed width, height fits content

            // With childControlHeight off, each child keeps its own height (text fitters, the
            // 20-high bar, the 30-high icon row) while widths are stretched to 230, the panel
            // width minus padding.
            VerticalLayoutGroup vLayout = spyglassUI.AddComponent<VerticalLayoutGroup>();
            vLayout.padding = new RectOffset(10, 10, 10, 10);
            vLayout.spacing = 8f;
            vLayout.childControlWidth = true;
            vLayout.childControlHeight = false;
            
            ContentSizeFitter fit = spyglassUI.AddComponent<ContentSizeFitter>();
            fit.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            // Top Text: Name & Faction & Level
            GameObject topObj = new GameObject("TopText");
            topObj.transform.SetParent(spyglassUI.transform, false);
            topText = topObj.AddComponent<Text>();
            topText.font = GUIManager.Instance.AveriaSerifBold;
            topText.fontSize = 16;
            topText.color = Color.white;
            topText.alignment = TextAnchor.UpperLeft;
            
            ContentSizeFitter topFit = topObj.AddComponent<ContentSizeFitter>();
            topFit.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            // Health Bar Background
            GameObject hbBg = new GameObject("HealthBarBG");
            hbBg.transform.SetParent(spyglassUI.transform, false);
            Image hbBgImg = hbBg.AddComponent<Image>();
            hbBgImg.color = new Color(0.15f, 0.05f, 0.05f, 1f);
            hbBg.GetComponent<RectTransform>().sizeDelta = new Vector2(0f, 20f);

            // Health Bar Fill
            GameObject hbFill = new GameObject("HealthBarFill");
            hbFill.transform.SetParent(hbBg.transform, false);
            Image hbFillImg = hbFill.AddComponent<Image>();
            hbFillImg.color = new Color(0.8f, 0.1f, 0.1f, 1f);
            healthBarFill = hbFill.GetComponent<RectTransform>();
            // The fill spans from the left edge to anchorMax.x of its parent; UpdateUI changes
            // only that x, so zero size and offset make the bar width exactly the health fraction.
            healthBarFill.anchorMin = new Vector2(0f, 0f);
            healthBarFill.anchorMax = new Vector2(1f, 1f); // Will adjust based on health
            healthBarFill.sizeDelta = Vector2.zero;
            healthBarFill.anchoredPosition = Vector2.zero;

            // Health Bar Text
            GameObject hbText = new GameObject("HealthBarText");
            hbText.transform.SetParent(hbBg.transform, false);
            healthBarText = hbText.AddComponent<Text>();
            healthBarText.font = GUIManager.Instance.AveriaSerifBold;
            healthBarText.fontSize = 14;
            healthBarText.color = Color.white;
            healthBarText.alignment = TextAnchor.MiddleCenter;
            RectTransform hbTextRt = hbText.GetComponent<RectTransform>();
            hbTextRt.anchorMin = new Vector2(0f, 0f);
            hbTextRt.anchorMax = new Vector2(1f, 1f);
            hbTextRt.sizeDelta = Vector2.zero;
            hbTextRt.anchoredPosition = Vector2.zero;

            // Bottom Text: Stats & Status Effects List
            GameObject bottomObj = new GameObject("BottomText");
            bottomObj.transform.SetParent(spyglassUI.transform, false);
            bottomText = bottomObj.AddComponent<Text>();
            bottomText.font = GUIManager.Instance.AveriaSerifBold;
            bottomText.fontSize = 14;
            bottomText.color = Color.white;
            bottomText.alignment = TextAnchor.UpperLeft;
            ContentSizeFitter botFit = bottomObj.AddComponent<ContentSizeFitter>();
            botFit.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            // Icon Container for status effects
            iconContainer = new GameObject("IconContainer");
            iconContainer.transform.SetParent(spyglassUI.transform, false);
            RectTransform iconRt = iconContainer.AddComponent<RectTransform>();
            // The width of 0 is overridden by the parent layout; only the fixed height of 30
            // matters.
            iconRt.sizeDelta = new Vector2(0f, 30f); // Fixed height for icons area
            HorizontalLayoutGroup hLayout = iconContainer.AddComponent<HorizontalLayoutGroup>();
            hLayout.childAlignment = TextAnchor.MiddleLeft;
            hLayout.childControlWidth = false;
            hLayout.childControlHeight = false;
            hLayout.spacing = 8f;

            // Hidden until Update finds a target.
            spyglassUI.SetActive(false);
        }

        private void Update()
        {
            // Runs every frame; nothing happens until a local player exists and the panel has been
            // built.
            if (Player.m_localPlayer == null || spyglassUI == null) return;

            if (!IsSpyglassToggled)
            {
                spyglassUI.SetActive(false);
                return;
            }

            bool holdingSpyglass = false;
            // Searches the whole inventory, so carrying the spyglass anywhere is enough; it does
            // not have to be equipped.
            foreach (var item in Player.m_localPlayer.GetInventory().GetAllItems())
            {
                if (item.m_dropPrefab != null && item.m_dropPrefab.name == "FarSightSpyglass")
                {
                    holdingSpyglass = true;
                    break;
                }
            }

            if (!holdingSpyglass)
            {
                spyglassUI.SetActive(false);
                return;
            }

            // Raycast from the main camera
            Camera mainCam = GameCamera.instance?.transform.GetComponent<Camera>();
            if (mainCam == null) return;

            Ray ray = new Ray(mainCam.transform.position, mainCam.transform.forward);
            // Only these character layers are tested, so colliders on other layers never stop the
            // ray.
            int layerMask = LayerMask.GetMask("character", "character_net", "character_ghost");

            if (Physics.Raycast(ray, out RaycastHit hit, 150f, layerMask))
            {
                // The collider may sit on a child object, so the Character is looked up through
                // its parents; players are skipped and leave the panel hidden.
                Character character = hit.collider.GetComponentInParent<Character>();
                if (character != null && !character.IsPlayer())
                {
                    UpdateUI(character);
                    spyglassUI.SetActive(true);
                    return;
                }
            }

            spyglassUI.SetActive(false);
        }

        private void UpdateUI(Character character)
        {
            // Top Info
            string name = Localization.instance.Localize(character.m_name);
            int level = character.GetLevel();
            float hp = character.GetHealth();
            float maxHp = character.GetMaxHealth();
            string faction = character.m_faction.ToString();

            string stars = "";
            if (level > 1)
            {
                // One star per level above 1, so a level 3 creature shows two stars and a level 1
                // creature none.
                stars = new string('★', level - 1);
                stars = $"<color=#FFFF00>{stars}</color> ";
            }

            topText.text = $"<b><color=#00FF00>{name}</color></b> {stars}\nFaction: {faction}";

            // Health Bar
            hp = Mathf.Clamp(hp, 0, maxHp);
            float hpPercent = maxHp > 0 ? hp / maxHp : 0f;
            healthBarFill.anchorMax = new Vector2(hpPercent, 1f);
            healthBarText.text = $"{Mathf.RoundToInt(hp)} / {Mathf.RoundToInt(maxHp)}";

            // Icons & Status Effects
            foreach (Transform child in iconContainer.transform)
            {
                Destroy(child.gameObject);
            }

            string statusList = "";
            bool hasIcons = false;

            SEMan seMan = character.GetSEMan();
            if (seMan != null)
            {
                // Every status effect is listed by name, but only those with an icon add an image
                // to the icon row.
                foreach (StatusEffect se in seMan.GetStatusEffects())
                {
                    string seName = Localization.instance.Localize(se.m_name);
                    statusList += $"<color=#FF8800>• {seName}</color>\n";

                    if (se.m_icon != null)
                    {
                        hasIcons = true;
                        GameObject iconObj = new GameObject("StatusIcon");
                        iconObj.transform.SetParent(iconContainer.transform, false);
                        Image img = iconObj.AddComponent<Image>();
                        img.sprite = se.m_icon;
                        iconObj.GetComponent<RectTransform>().sizeDelta = new Vector2(24f, 24f);
                    }
                }
            }

            // Tameable Info
            string extraInfo = "";
            // Creatures without a Tameable component get no status line; any that have one are
            // labelled tamed or wild.
            if (character.TryGetComponent<Tameable>(out Tameable tame))
            {
                if (tame.IsTamed())
                {
                    extraInfo = "<color=#00FFFF>Status: Tamed</color>\n";
                }
                else
                {
                    extraInfo = "<color=#FFA500>Status: Wild / Tameable</color>\n";
                }
            }

            // The trailing newline is trimmed so the text has no empty last line, and the text
            // object is hidden when there is nothing to list, so the layout leaves no gap for it.
            bottomText.text = extraInfo + statusList.TrimEnd('\n');
            bottomText.gameObject.SetActive(!string.IsNullOrEmpty(bottomText.text));
            iconContainer.gameObject.SetActive(hasIcons);
        }
    }
}
