using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Utils;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Configs;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace FarSightSpyglass
{
    [BepInPlugin("com.norlafen.farsightspyglass", "Far Sight Spyglass", "1.1.0")]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    public class FarSightSpyglassMod : BaseUnityPlugin
    {
        public const string PluginGUID = "com.norlafen.farsightspyglass";
        public const string PluginName = "Far Sight Spyglass";
        public const string PluginVersion = "1.1.0";

        private static GameObject spyglassUI;
        private static Text topText;
        private static RectTransform healthBarFill;
        private static Text healthBarText;
        private static Text bottomText;
        private static GameObject iconContainer;

        // On-Screen Button State Tracking
        public static bool IsSpyglassToggled = true; // Default ON
        private static Text toggleButtonText;

        // Changelog Tracking Data
        private static ConfigEntry<string> LastSeenVersion;
        private static GameObject changelogUI;

        private void Awake()
        {
            LastSeenVersion = Config.Bind("Hidden", "LastSeenVersion", "", "Tracks the last version the changelog was shown for.");
            // All Harmony patches in this class are applied here, including the HUD and spawn
            // postfixes.
            Harmony.CreateAndPatchAll(typeof(FarSightSpyglassMod));
            GUIManager.OnCustomGUIAvailable += CreateCustomUI;
        }

        // --- INJECT THE CLICKABLE TOGGLE BUTTON NEXT TO MINIMAP ---
        [HarmonyPatch(typeof(Hud), "Awake")]
        [HarmonyPostfix]
        public static void InjectHudToggle(Hud __instance)
        {
            // Hud.Awake can run again, for example on a new session; a surviving text object means
            // the button already exists. If the old HUD was destroyed, the stale reference reads
            // as null in Unity, and a new button is built.
            if (toggleButtonText != null) return;

            GameObject buttonObj = new GameObject("SpyglassToggleButton");
            buttonObj.transform.SetParent(__instance.m_rootObject.transform, false);
            
            RectTransform rect = buttonObj.AddComponent<RectTransform>();
            rect.anchorMin = new Vector2(1f, 1f); // Anchor directly next to top right minimap
            rect.anchorMax = new Vector2(1f, 1f);
            rect.pivot = new Vector2(1f, 1f);
            rect.anchoredPosition = new Vector2(-260f, -20f); // Left of default HUD elements
            rect.sizeDelta = new Vector2(300f, 30f);

            toggleButtonText = buttonObj.AddComponent<Text>();
            toggleButtonText.font = GUIManager.Instance.AveriaSerifBold;
            toggleButtonText.fontSize = 14;
            toggleButtonText.alignment = TextAnchor.MiddleRight;

            // This must come after the Text is created, since UpdateToggleTextUI returns early
            // while toggleButtonText is null.
            UpdateToggleTextUI();

            Button btn = buttonObj.AddComponent<Button>();
            btn.onClick.AddListener(() => {
                IsSpyglassToggled = !IsSpyglassToggled;
                UpdateToggleTextUI();
                // Show quick confirmation message in the center of the screen
                Player.m_localPlayer?.Message(MessageHud.MessageType.Center, IsSpyglassToggled ? "Far Sight: ON" : "Far Sight: OFF");
            });
        }

        private static void UpdateToggleTextUI()
        {
            // The toggle may be used before the HUD exists, so the text update quietly does
            // nothing then.
            if (toggleButtonText == null) return;
            if (IsSpyglassToggled)
            {
                toggleButtonText.text = "Far Sight Spyglass: <color=#00FF00>ACTIVE (on)</color>";
            }
            else
            {
                toggleButtonText.text = "Far Sight Spyglass: <color=#FF0000>INACTIVE (off)</color>";
            }
        }

        [HarmonyPatch(typeof(Player), "OnSpawned")]
        [HarmonyPostfix]
        public static void PlayerOnSpawnedPatch(Player __instance)
        {
            // OnSpawned also fires for other players, so only the local player's spawn may trigger
            // the note.
            if (__instance != Player.m_localPlayer) return;

            // The note shows once per version: the stored value is changed right after showing, so
            // later spawns with the same version skip it. An empty default means a first install
            // also sees it.
            if (LastSeenVersion.Value != PluginVersion)
            {
                ShowChangelog();
                LastSeenVersion.Value = PluginVersion;
            }
        }

        private static void ShowChangelog()
        {
            // The panel is built once and then only re-enabled, so repeated calls never stack
            // duplicate panels.
            if (changelogUI != null)
            {
                changelogUI.SetActive(true);
                return;
            }

            GameObject parent = GUIManager.CustomGUIFront;
            changelogUI = new GameObject("SpyglassChangelogPanel");
            changelogUI.transform.SetParent(parent.transform, false);
            
            Image bgImg = changelogUI.AddComponent<Image>();
            bgImg.color = new Color(0.05f, 0.05f, 0.05f, 0.95f);
            RectTransform bgRect = changelogUI.GetComponent<RectTransform>();
            bgRect.anchorMin = new Vector2(0.5f, 0.5f);
            bgRect.anchorMax = new Vector2(0.5f, 0.5f);
            bgRect.sizeDelta = new Vector2(500, 300);
            bgRect.anchoredPosition = Vector2.zero;

            GameObject title = new GameObject("Title");
            title.transform.SetParent(changelogUI.transform, false);
            Text titleText = title.AddComponent<Text>();
            titleText.font = GUIManager.Instance.AveriaSerifBold;
            titleText.fontSize = 24;
            titleText.color = Color.yellow;
            titleText.alignment = TextAnchor.MiddleCenter;
            titleText.text = "Far Sight Spyglass v1.1.0 Update";
            RectTransform titleRect = title.GetComponent<RectTransform>();
            titleRect.anchorMin = new Vector2(0, 1);
            titleRect.anchorMax = new Vector2(1, 1);
            titleRect.pivot = new Vector2(0.5f, 1);
            titleRect.sizeDelta = new Vector2(0, 50);
            titleRect.anchoredPosition = new Vector2(0, -10);

            GameObject body = new GameObject("Body");
            body.transform.SetParent(changelogUI.transform, false);
            Text bodyText = body.AddComponent<Text>();
            bodyText.font = GUIManager.Instance.AveriaSerifBold;
            bodyText.fontSize = 16;
            bodyText.color = Color.white;
            bodyText.alignment = TextAnchor.UpperLeft;
            bodyText.text = "• The craftable Spyglass item has been completely removed from the game.\n\n" +
                            "• Far Sight is now a fully passive system and is turned <color=#00FF00>ON</color> by default.\n\n" +
                            "• You can easily disable or re-enable it at any time by opening up your inventory and then click the new 'Far Sight Spyglass' text button located next to your minimap in the top right corner of the screen.";
            RectTransform bodyRect = body.GetComponent<RectTransform>();
            bodyRect.anchorMin = new Vector2(0, 0);
            bodyRect.anchorMax = new Vector2(1, 1);
            bodyRect.offsetMin = new Vector2(20, 60);
            bodyRect.offsetMax = new Vector2(-20, -60);

            GameObject btnObj = GUIManager.Instance.CreateButton("Close", changelogUI.transform, new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(0, 20), 120, 40);
            btnObj.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0f);
            Button btn = btnObj.GetComponent<Button>();
            btn.onClick.AddListener(() => changelogUI.SetActive(false));
        }

        private void CreateCustomUI()
        {
            // The GUI-available event can fire more than once, so the panel is built only once and
            // its static references stay valid.
            if (spyglassUI != null) return;

            GameObject parent = GUIManager.CustomGUIFront;
            spyglassUI = new GameObject("SpyglassPanel");
            spyglassUI.transform.SetParent(parent.transform, false);
            
            Image bgImg = spyglassUI.AddComponent<Image>();
            bgImg.color = new Color(0.05f, 0.05f, 0.05f, 0.85f);
            RectTransform bgRect = spyglassUI.GetComponent<RectTransform>();
            bgRect.anchorMin = new Vector2(0.5f, 0.5f);
            bgRect.anchorMax = new Vector2(0.5f, 0.5f);
            bgRect.anchoredPosition = new Vector2(200, 0);
            // A height of zero is only a start; the ContentSizeFitter below sets the height from
            // the children on each layout pass.
            bgRect.sizeDelta = new Vector2(250, 0);

            VerticalLayoutGroup vLayout = spyglassUI.AddComponent<VerticalLayoutGroup>();
            vLayout.padding = new RectOffset(10, 10, 10, 10);
            vLayout.spacing = 8f;
            vLayout.childControlWidth = true;
            // Child heights are left to the children themselves: the text rows size themselves,
            // and the bar and icon row keep the fixed heights set below.
            vLayout.childControlHeight = false;

            ContentSizeFitter fitter = spyglassUI.AddComponent<ContentSizeFitter>();
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            GameObject topTextObj = new GameObject("TopText");
            topTextObj.transform.SetParent(spyglassUI.transform, false);
            topText = topTextObj.AddComponent<Text>();
            topText.font = GUIManager.Instance.AveriaSerifBold;
            topText.fontSize = 16;
            topText.color = Color.white;
            topText.alignment = TextAnchor.UpperLeft;
            topTextObj.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            GameObject barBgObj = new GameObject("HealthBarBG");
            barBgObj.transform.SetParent(spyglassUI.transform, false);
            Image barBgImg = barBgObj.AddComponent<Image>();
            barBgImg.color = new Color(0.15f, 0.05f, 0.05f, 1f);
            RectTransform barBgRect = barBgObj.GetComponent<RectTransform>();
            barBgRect.sizeDelta = new Vector2(0, 20);

            GameObject fillObj = new GameObject("HealthBarFill");
            fillObj.transform.SetParent(barBgObj.transform, false);
            Image fillImg = fillObj.AddComponent<Image>();
            fillImg.color = new Color(0.8f, 0.1f, 0.1f, 1f);
            healthBarFill = fillObj.GetComponent<RectTransform>();
            healthBarFill.anchorMin = new Vector2(0, 0);
            healthBarFill.anchorMax = new Vector2(1, 1);
            // With both anchors spanning the parent and a zero sizeDelta, the fill matches the
            // background exactly until UpdateUI narrows anchorMax.x.
            healthBarFill.sizeDelta = Vector2.zero;
            healthBarFill.anchoredPosition = Vector2.zero;

            GameObject barTextObj = new GameObject("HealthBarText");
            barTextObj.transform.SetParent(barBgObj.transform, false);
            healthBarText = barTextObj.AddComponent<Text>();
            healthBarText.font = GUIManager.Instance.AveriaSerifBold;
            healthBarText.fontSize = 14;
            healthBarText.color = Color.white;
            healthBarText.alignment = TextAnchor.MiddleCenter;
            RectTransform barTextRect = barTextObj.GetComponent<RectTransform>();
            barTextRect.anchorMin = new Vector2(0, 0);
            barTextRect.anchorMax = new Vector2(1, 1);
            barTextRect.sizeDelta = Vector2.zero;
            barTextRect.anchoredPosition = Vector2.zero;

            GameObject bottomTextObj = new GameObject("BottomText");
            bottomTextObj.transform.SetParent(spyglassUI.transform, false);
            bottomText = bottomTextObj.AddComponent<Text>();
            bottomText.font = GUIManager.Instance.AveriaSerifBold;
            bottomText.fontSize = 14;
            bottomText.color = Color.white;
            bottomText.alignment = TextAnchor.UpperLeft;
            bottomTextObj.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            iconContainer = new GameObject("IconContainer");
            iconContainer.transform.SetParent(spyglassUI.transform, false);
            RectTransform containerRect = iconContainer.AddComponent<RectTransform>();
            containerRect.sizeDelta = new Vector2(0, 30);
            
            HorizontalLayoutGroup hLayout = iconContainer.AddComponent<HorizontalLayoutGroup>();
            hLayout.childAlignment = TextAnchor.MiddleLeft;
            hLayout.childControlWidth = false;
            hLayout.childControlHeight = false;
            hLayout.spacing = 8f;

            // The panel starts hidden and Update shows it only while a valid non-player target is
            // under the crosshair.
            spyglassUI.SetActive(false);
        }

        private void Update()
        {
            // Nothing runs until both a local player exists and the custom GUI has been built,
            // since UpdateUI writes to the static UI fields.
            if (Player.m_localPlayer == null || spyglassUI == null) return;

            // Check if user has clicked the toggle button setting
            if (!IsSpyglassToggled)
            {
                // The panel is forced hidden every frame while the toggle is off, so a panel left
                // visible when the toggle was switched off does not stay on screen.
                spyglassUI.SetActive(false);
                return;
            }

            // Raycast from Main Camera to check for targeted enemies automatically on screen every frame
            Camera cam = GameCamera.instance?.transform.GetComponent<Camera>();
            if (cam == null) return;

            Ray ray = new Ray(cam.transform.position, cam.transform.forward);
            int layerMask = LayerMask.GetMask("character", "character_net", "character_ghost");
            
            // The ray only hits the character layers within 150 units, so terrain and buildings in
            // between never block it or become the target.
            if (Physics.Raycast(ray, out RaycastHit hit, 150f, layerMask))
            {
                Character character = hit.collider.GetComponentInParent<Character>();
                // The collider may sit on a child object, so the Character is searched upward;
                // players are skipped and the panel is hidden for them.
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
            string rawName = Localization.instance.Localize(character.m_name);
            int level = character.GetLevel();
            float health = character.GetHealth();
            float maxHealth = character.GetMaxHealth();
            string faction = character.m_faction.ToString();
            
            string stars = "";
            if (level > 1)
            {
                // A level-1 creature gets no stars; each level above one adds a star, so level 3
                // shows two.
                stars = new string('★', level - 1);
                stars = $"<color=#FFFF00>{stars}</color> ";
            }
            topText.text = $"<b><color=#00FF00>{rawName}</color></b> {stars}\nFaction: {faction}";

            // Health is clamped before the ratio so the fill never exceeds the bar or goes
            // negative; a maxHealth of zero or less yields an empty bar instead of a division by
            // zero.
            health = Mathf.Clamp(health, 0, maxHealth);
            float percent = maxHealth > 0 ? (health / maxHealth) : 0;
            // The fill is stretched from the left edge by moving only its right anchor, so 45 of
            // 180 health gives anchorMax.x = 0.25, a quarter-width bar, with no width math needed.
            healthBarFill.anchorMax = new Vector2(percent, 1);
            healthBarText.text = $"{Mathf.RoundToInt(health)} / {Mathf.RoundToInt(maxHealth)}";

            // Icons from the previous frame are removed before new ones are added. Destroy is
            // deferred to the end of the frame, so the old children still exist briefly, but they
            // are gone before the next layout pass.
            foreach (Transform child in iconContainer.transform)
            {
                UnityEngine.Object.Destroy(child.gameObject);
            }

            string bottomStr = "";
            bool activeEffectFound = false;

            var sem = character.GetSEMan();
            if (sem != null)
            {
                var statusEffects = sem.GetStatusEffects();
                foreach (var effect in statusEffects)
                {
                    string effectName = Localization.instance.Localize(effect.m_name);
                    // Every effect is listed by name, but only effects with an icon set
                    // activeEffectFound, so the icon row stays hidden when no listed effect has a
                    // sprite.
                    bottomStr += $"<color=#FF8800>• {effectName}</color>\n";

                    if (effect.m_icon != null)
                    {
                        activeEffectFound = true;
                        GameObject iconObj = new GameObject("StatusIcon");
                        iconObj.transform.SetParent(iconContainer.transform, false);
                        Image img = iconObj.AddComponent<Image>();
                        img.sprite = effect.m_icon;
                        iconObj.GetComponent<RectTransform>().sizeDelta = new Vector2(24, 24);
                    }
                }
            }

            string tameStr = "";
            Tameable tame = character.GetComponent<Tameable>();
            if (tame != null)
            {
                if (tame.IsTamed())
                {
                    tameStr = "<color=#00FFFF>Status: Tamed</color>\n";
                }
                else
                {
                    tameStr = "<color=#FFA500>Status: Wild / Tameable</color>\n";
                }
            }

            // The trailing newline is trimmed only from the effect list; if there are no effects,
            // tameStr keeps its own newline.
            bottomText.text = tameStr + bottomStr.TrimEnd('\n');
            // The bottom text hides when there is neither tame state nor any effect, so the layout
            // collapses instead of leaving a blank gap.
            bottomText.gameObject.SetActive(!string.IsNullOrEmpty(bottomText.text));
            iconContainer.gameObject.SetActive(activeEffectFound);
        }
    }
}
