/*
 * Checks what loading the plug-in leaves behind. That is a config file in the Host's folder with
 * the hidden LastSeenVersion entry, and exactly one Harmony patch on each of Humanoid.UseItem,
 * Hud.Awake and Player.OnSpawned. Once Jotunn's events fire, the spyglass item and the creature
 * panel must exist as well.
 */
using System.IO;
using HarmonyLib;
using Jotunn.Managers;
using Xunit;

namespace FarSightSpyglass.Tests
{
    public class LoadTests
    {
        [Fact]
        public void Awake_binds_the_config_patches_the_game_and_joins_jotunns_events()
        {
            FarSightSpyglassMod plugin = Host.Plugin;

            Assert.Equal(plugin.Config.ConfigFilePath, Host.ConfigFile);
            Assert.Contains("[Hidden]", File.ReadAllText(Host.ConfigFile));
            Assert.Contains("LastSeenVersion =", File.ReadAllText(Host.ConfigFile));
            // Assert.Single fails if a second Awake had patched the method again.
            Assert.Equal("UseItemPatch", Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(Humanoid), "UseItem")).Prefixes).PatchMethod.Name);
            Assert.Equal("InjectHudToggle", Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(Hud), "Awake")).Postfixes).PatchMethod.Name);
            Assert.Equal("PlayerOnSpawnedPatch", Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(Player), "OnSpawned")).Postfixes).PatchMethod.Name);
            Assert.Equal("FarSightSpyglass", Host.Spyglass().ItemPrefab.name);
            Assert.NotNull(Host.Gui("SpyglassPanel"));
        }
    }
}
