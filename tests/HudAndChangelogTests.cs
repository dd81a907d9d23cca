/*
 * xUnit tests of the HUD toggle button and the once-per-version changelog note, run against the
 * shared Host's HUD, player and plug-in config. Each test first sets Far Sight or the saved
 * LastSeenVersion, because earlier tests can leave either in any state. After each action the
 * tests check the button label, the centre message or the note's visibility.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace FarSightSpyglass.Tests
{
    public class HudAndChangelogTests
    {
        [Fact]
        public void The_hud_button_flips_far_sight_and_relabels()
        {
            FarSightSpyglassMod.IsSpyglassToggled = true;
            // The button and its label sit on the same object.
            Button button = Host.ToggleLabel().GetComponent<Button>();

            button.onClick.Invoke();
            Assert.False(FarSightSpyglassMod.IsSpyglassToggled);
            Assert.Equal("Far Sight Spyglass: <color=#FF0000>INACTIVE (off)</color>", Host.ToggleLabel().text);
            Assert.Equal("Far Sight: OFF", MessageHud.instance.m_centerText);
            button.onClick.Invoke();
            Assert.True(FarSightSpyglassMod.IsSpyglassToggled);
            Assert.Equal("Far Sight Spyglass: <color=#00FF00>ACTIVE (on)</color>", Host.ToggleLabel().text);
            Assert.Equal("Far Sight: ON", MessageHud.instance.m_centerText);
        }

        [Fact]
        public void A_second_hud_gets_a_button_only_after_the_first_is_destroyed()
        {
            // While the first HUD is alive, a newly woken HUD gets no button.
            Hud second = new GameObject("Hud").AddComponent<Hud>();
            Assert.Equal(0, second.m_rootObject.transform.childCount);
            Assert.Equal(1, Host.Hud.m_rootObject.transform.childCount);

            // Both HUDs are destroyed, and the new one is stored in Host.Hud, so later tests find
            // a live toggle label.
            Object.Destroy(Host.Hud.gameObject);
            Object.Destroy(second.gameObject);
            Host.Hud = new GameObject("Hud").AddComponent<Hud>();
            Assert.Equal(1, Host.Hud.m_rootObject.transform.childCount);
            Assert.Contains("Far Sight Spyglass", Host.ToggleLabel().text);
        }

        [Fact]
        public void The_changelog_shows_once_per_version_and_close_hides_it()
        {
            // Binding the same section and key returns the plug-in's existing entry, so this
            // resets what the plug-in saved as the last-seen version.
            Host.Plugin.Config.Bind("Hidden", "LastSeenVersion", "", "").Value = "";
            // Announces the custom GUI, so the note exists before the spawn.
            Host.Gui("SpyglassChangelogPanel");

            Host.Player.OnSpawned();
            Transform note = Host.Gui("SpyglassChangelogPanel");
            Assert.True(note.gameObject.activeSelf);
            Assert.Equal("Far Sight Spyglass v1.1.0 Update", note.Find("Title").GetComponent<Text>().text);
            Assert.NotEmpty(note.Find("Body").GetComponent<Text>().text);
            note.Find("Close").GetComponent<Button>().onClick.Invoke();
            Assert.False(note.gameObject.activeSelf);
            // After the note has been seen, a second spawn does not show it again.
            Host.Player.OnSpawned();
            Assert.False(note.gameObject.activeSelf);
            // The seen version is written to the config file on disk, so a later start would skip
            // the note too.
            Assert.Contains("LastSeenVersion = 1.0.1", File.ReadAllText(Host.ConfigFile));
        }

        [Fact]
        public void Another_players_spawn_shows_nothing_and_another_saved_version_shows_the_note()
        {
            // A saved version that differs from the current one should bring the note back.
            Host.Plugin.Config.Bind("Hidden", "LastSeenVersion", "", "").Value = "1.0.0";
            Host.Gui("SpyglassChangelogPanel")?.gameObject.SetActive(false);

            // A Player that is not the local one spawns without effect. The ?. handles the case
            // where the panel has not been created yet.
            new GameObject("Other").AddComponent<Player>().OnSpawned();
            Assert.False(Host.Gui("SpyglassChangelogPanel")?.gameObject.activeSelf ?? false);
            Host.Player.OnSpawned();
            Assert.True(Host.Gui("SpyglassChangelogPanel").gameObject.activeSelf);
        }
    }
}
