/*
 * Adds a clickable text label to the game HUD that flips the shared IsSpyglassToggled flag, and
 * shows a changelog panel once per plugin version when the local player spawns. The HUD patch runs
 * after Hud.Awake and keeps the label in a static field that UpdateToggleTextUI reads, so that
 * method must run after every flag change to keep the label in step. The changelog panel is built
 * on first show and later reused by toggling its active state. LastSeenVersion must be bound
 * before a player spawns, since the spawn patch reads its Value.
 */
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace FarSightSpyglass
{
    public partial class FarSightSpyglassMod
    {
        // On-Screen Button State Tracking
        private static Text toggleButtonText;

        // Changelog Tracking Data
        private static ConfigEntry<string> LastSeenVersion;
        private static GameObject changelogUI;

        // --- INJECT THE CLICKABLE TOGGLE BUTTON NEXT TO MINIMAP ---
        [HarmonyPatch(typeof(Hud), "Awake")]
        [HarmonyPostfix]
        public static void InjectHudToggle(Hud __instance)
        {
            // Once the label exists, later Hud.Awake calls build nothing. A destroyed label
            // compares equal to null under Unity's operator, so a new HUD gets a new label.
            if (toggleButtonText != null) return;

            GameObject buttonObj = new GameObject("SpyglassToggleButton");
            // Passing false keeps the layout values set below local to the HUD root instead of
            // adjusting them to preserve world position.
            buttonObj.transform.SetParent(__instance.m_rootObject.transform, false);
            
            RectTransform rect = buttonObj.AddComponent<RectTransform>();
            rect.anchorMin = new Vector2(1f, 1f); // Anchor directly next to top right minimap
            rect.anchorMax = new Vector2(1f, 1f);
            rect.pivot = new Vector2(1f, 1f);
            // With the anchor and pivot both at the top right, the box's right edge sits 260 units
            // left of the parent's right edge and 20 units below its top. Being 300 wide, it spans
            // from -560 to -260 horizontally.
            rect.anchoredPosition = new Vector2(-260f, -20f); // Left of default HUD elements
            rect.sizeDelta = new Vector2(300f, 30f);

            toggleButtonText = buttonObj.AddComponent<Text>();
            toggleButtonText.font = GUIManager.Instance.AveriaSerifBold;
            toggleButtonText.fontSize = 14;
            toggleButtonText.alignment = TextAnchor.MiddleRight;

            // Sets the initial text from the current flag before any click happens.
            UpdateToggleTextUI();

            Button btn = buttonObj.AddComponent<Button>();
            // The listener flips the flag and refreshes the label before messaging. When there is
            // no local player, the null-conditional call skips the message.
            btn.onClick.AddListener(() => {
                IsSpyglassToggled = !IsSpyglassToggled;
                UpdateToggleTextUI();
                // Show quick confirmation message in the center of the screen
                Player.m_localPlayer?.Message(MessageHud.MessageType.Center, IsSpyglassToggled ? "Far Sight: ON" : "Far Sight: OFF");
            });
        }

        private static void UpdateToggleTextUI()
        {
            // Returns early if called before the HUD label has been created.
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
            // OnSpawned also fires for other players' characters, so only the local one can
            // trigger the changelog.
            if (__instance != Player.m_localPlayer) return;

            // Any mismatch triggers the panel, including a downgrade. The version is saved right
            // after, so the panel shows once per version.
            if (LastSeenVersion.Value != PluginVersion)
            {
                ShowChangelog();
                LastSeenVersion.Value = PluginVersion;
            }
        }

        private static void ShowChangelog()
        {
            // Re-shows the existing panel instead of building a duplicate.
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
            // Adding the Image also adds a RectTransform, so this lookup finds one.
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
            // Stretches across the panel's width, is 50 units tall, and is pinned 10 units below
            // the top edge.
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
            // The body fills the panel inset 20 on each side and 60 at the top and bottom, leaving
            // 460 by 180 between the title and the Close button.
            bodyRect.offsetMin = new Vector2(20, 60);
            bodyRect.offsetMax = new Vector2(-20, -60);

            // The button is anchored at bottom centre, 20 units up, and is 120 by 40.
            GameObject btnObj = GUIManager.Instance.CreateButton("Close", changelogUI.transform, new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(0, 20), 120, 40);
            btnObj.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0f);
            Button btn = btnObj.GetComponent<Button>();
            // Hides the panel rather than destroying it, so ShowChangelog can reactivate it.
            btn.onClick.AddListener(() => changelogUI.SetActive(false));
        }
    }
}
