/*
 * xUnit tests of the plug-in's creature panel, run against the shared Host. Each test starts with
 * Far Sight on and a spyglass in the local player's inventory, builds creatures in front of the
 * camera, runs one frame and then reads the panel's texts. Creatures are always built the same
 * way: a root holding the Character and a child body holding the collider, at a chosen distance
 * and layer. Dispose destroys every creature and empties the inventory, so no test leaves
 * something for the next test's ray to hit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace FarSightSpyglass.Tests
{
    public class CreaturePanelTests : IDisposable
    {
        /// <summary>
        /// Holds every root this test creates, so Dispose can destroy it. A creature left alive
        /// would stay in the camera's line of sight for later tests.
        /// </summary>
        private readonly List<GameObject> made = new List<GameObject>();
        private readonly Transform panel = Host.Gui("SpyglassPanel");

        public CreaturePanelTests()
        {
            // Earlier tests may have switched Far Sight off or emptied the inventory. Both are
            // needed for the panel to show, so both are restored here.
            FarSightSpyglassMod.IsSpyglassToggled = true;
            Host.Player.GetInventory().AddItem(Host.Spyglass().ItemPrefab);
        }

        public void Dispose()
        {
            made.ForEach(Object.Destroy);
            Host.Player.GetInventory().GetAllItems().Clear();
        }

        // A creature whose collider sits on a child object, that far in front of the camera.
        private T Creature<T>(float distance, int level = 1, float health = 10f, float maxHealth = 10f, string layer = "character") where T : Character
        {
            // The collider is on the child, not on the root. To reach the Character, the plug-in
            // has to go from the hit body up to its parent.
            GameObject root = new GameObject("Creature");
            made.Add(root);
            T character = root.AddComponent<T>();
            character.m_name = "$enemy_boar";
            character.m_level = level;
            character.m_health = health;
            character.m_maxHealth = maxHealth;
            GameObject body = new GameObject("Body") { layer = LayerMask.NameToLayer(layer) };
            body.transform.SetParent(root.transform, false);
            body.transform.position = new Vector3(0f, 0f, distance);
            body.AddComponent<SphereCollider>();
            return character;
        }

        /// <summary>
        /// Runs one frame so the plug-in refreshes the panel, then returns one part of it. A part
        /// with a Text gives its text, a part without one gives its child count as a string, and a
        /// hidden part gives null. Parts not found directly under the panel are looked up inside
        /// HealthBarBG. The panel itself must be visible, or the assertion fails.
        /// </summary>
        private string Shown(string child)
        {
            GameObject.RunFrame();
            Assert.True(panel.gameObject.activeSelf);
            Transform part = panel.Find(child) ?? panel.Find("HealthBarBG").Find(child);
            return part.gameObject.activeSelf ? part.GetComponent<Text>()?.text ?? part.childCount.ToString() : null;
        }

        /// <summary>
        /// The fill's right anchor is the filled fraction of the bar, from 0 to 1.
        /// </summary>
        private float Fill() => ((RectTransform)panel.Find("HealthBarBG").Find("HealthBarFill")).anchorMax.x;

        [Fact]
        public void The_panel_describes_the_creature_under_the_crosshair()
        {
            Localization.instance.AddWord("enemy_boar", "Boar");
            // Level 3 shows two stars. 45 of 180 health gives a fill of 45 / 180 = 0.25. The
            // AnimalsVeg faction is printed by name.
            Character boar = Creature<Character>(20f, 3, 45f, 180f);
            boar.m_faction = Character.Faction.AnimalsVeg;
            Tameable tameable = boar.gameObject.AddComponent<Tameable>();
            // This effect's name has no leading $, so it appears unchanged as the bullet line, and
            // its icon gives one child in IconContainer.
            boar.GetSEMan().GetStatusEffects().Add(new StatusEffect { m_name = "Wet", m_icon = new Sprite() });

            Assert.Equal("<b><color=#00FF00>Boar</color></b> <color=#FFFF00>★★</color> \nFaction: AnimalsVeg", Shown("TopText"));
            Assert.Equal(0.25f, Fill());
            Assert.Equal("45 / 180", Shown("HealthBarText"));
            Assert.Equal("<color=#FFA500>Status: Wild / Tameable</color>\n<color=#FF8800>• Wet</color>", Shown("BottomText"));
            Assert.Equal("1", Shown("IconContainer"));
            // Only the tamed flag changes, and the next frame switches the status line from Wild /
            // Tameable to Tamed.
            tameable.m_tamed = true;
            Assert.StartsWith("<color=#00FFFF>Status: Tamed</color>", Shown("BottomText"));
        }

        [Fact]
        public void Levels_health_and_empty_details_are_shown_within_bounds()
        {
            // Health 250 over a maximum of 200 is shown as 200 / 200 with a full bar. Level 1
            // shows no stars. Without Tameable or status effects, both the bottom text and the
            // icon row are hidden.
            Character creature = Creature<Character>(20f, 1, 250f, 200f);
            Assert.DoesNotContain("#FFFF00", Shown("TopText"));
            Assert.Equal(1f, Fill());
            Assert.Equal("200 / 200", Shown("HealthBarText"));
            Assert.Null(Shown("BottomText"));
            Assert.Null(Shown("IconContainer"));
            // A maximum of zero gives 0 / 0 and an empty bar, so the fraction is never taken over
            // zero.
            creature.m_maxHealth = 0f;
            Assert.Equal("0 / 0", Shown("HealthBarText"));
            Assert.Equal(0f, Fill());
        }

        [Fact]
        public void The_panel_hides_without_far_sight_a_carried_spyglass_or_a_creature_in_reach()
        {
            Character creature = Creature<Character>(20f);
            // Confirms the panel is visible, applies one change, runs a frame and expects the
            // panel hidden. It then undoes the change so the next case starts visible again.
            void HiddenWhile(Action change, Action undo)
            {
                Shown("TopText");
                change();
                GameObject.RunFrame();
                Assert.False(panel.gameObject.activeSelf);
                undo();
            }

            HiddenWhile(() => FarSightSpyglassMod.IsSpyglassToggled = false, () => FarSightSpyglassMod.IsSpyglassToggled = true);
            HiddenWhile(() => Host.Player.GetInventory().GetAllItems().Clear(), () => Host.Player.GetInventory().AddItem(Host.Spyglass().ItemPrefab));
            HiddenWhile(() => creature.gameObject.SetActive(false), () => creature.gameObject.SetActive(true));
            // At 200 units the creature is beyond the ray's reach, while 20 units is within it.
            HiddenWhile(() => creature.transform.Find("Body").position = new Vector3(0f, 0f, 200f), () => creature.transform.Find("Body").position = new Vector3(0f, 0f, 20f));
            // The terrain layer is not in the mask the plug-in casts with.
            HiddenWhile(() => creature.transform.Find("Body").gameObject.layer = LayerMask.NameToLayer("terrain"), () => creature.transform.Find("Body").gameObject.layer = LayerMask.NameToLayer("character"));
            // A Player 10 units away is nearer than the boar, so the ray stops on it, and a player
            // hides the panel. Dispose removes this Player, so nothing needs undoing.
            HiddenWhile(() => Creature<Player>(10f), () => { });
        }
    }
}
