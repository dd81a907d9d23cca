/*
 * Tests of the spyglass item: what the vanilla-prefab event builds from the Wishbone and the
 * extractor icon, and how Humanoid.UseItem treats the item. Used by the local player, the spyglass
 * flips Far Sight and updates the centre message and the HUD label, but it is never equipped.
 * Other items, and a spyglass used by another humanoid, go through unchanged.
 */
using Jotunn.Managers;
using Xunit;

namespace FarSightSpyglass.Tests
{
    public class SpyglassItemTests
    {
        [Fact]
        public void Vanilla_prefabs_bring_one_spyglass_cloned_from_the_wishbone_and_its_recipe()
        {
            // The event fires twice here, so Assert.Single below shows that a repeat adds no
            // second item.
            Host.Spyglass();
            ItemDrop.ItemData.SharedData shared = Host.Spyglass().ItemDrop.m_itemData.m_shared;

            Assert.Single(ItemManager.Instance.Items);
            Assert.Equal("Far Sight Spyglass", Localization.instance.Localize(shared.m_name));
            Assert.StartsWith("Reveals health", Localization.instance.Localize(shared.m_description));
            Assert.Equal(ItemDrop.ItemData.ItemType.Tool, shared.m_itemType);
            // These two values differ from the Wishbone's stack of 50 and its equip effect, which
            // Host set up, so the clone has had them replaced.
            Assert.Equal(1, shared.m_maxStackSize);
            Assert.Null(shared.m_equipStatusEffect);
            Assert.Same(Host.ExtractorIcon, Assert.Single(shared.m_icons));
            Jotunn.Configs.RecipeConfig recipe = Assert.Single(ItemManager.Instance.Recipes).Recipe;
            Assert.Equal("FarSightSpyglass", recipe.Item);
            Assert.Equal("", recipe.CraftingStation);
            Assert.Equal(new[] { "4 Stone", "4 Flint" }, recipe.Requirements.ConvertAll(r => $"{r.Amount} {r.Item}"));
        }

        [Fact]
        public void The_local_player_using_the_spyglass_flips_far_sight_and_never_holds_it()
        {
            FarSightSpyglassMod.IsSpyglassToggled = true;
            ItemDrop.ItemData spyglass = Host.Player.GetInventory().AddItem(Host.Spyglass().ItemPrefab);

            Host.Player.UseItem(Host.Player.GetInventory(), spyglass, true);
            Assert.False(FarSightSpyglassMod.IsSpyglassToggled);
            Assert.Equal("Far Sight: OFF", MessageHud.instance.m_centerText);
            Assert.Contains("INACTIVE (off)", Host.ToggleLabel().text);
            // A second use flips Far Sight back, so each use toggles rather than switching on.
            Host.Player.UseItem(Host.Player.GetInventory(), spyglass, true);
            Assert.True(FarSightSpyglassMod.IsSpyglassToggled);
            Assert.Equal("Far Sight: ON", MessageHud.instance.m_centerText);
            Assert.Contains("ACTIVE (on)", Host.ToggleLabel().text);
            Assert.Null(Host.Player.m_rightItem);
        }

        [Fact]
        public void Other_items_go_to_hand_and_another_humanoids_spyglass_flips_nothing()
        {
            FarSightSpyglassMod.IsSpyglassToggled = true;
            Humanoid other = new UnityEngine.GameObject("Other").AddComponent<Humanoid>();
            ItemDrop.ItemData spyglass = new Inventory().AddItem(Host.Spyglass().ItemPrefab);
            ItemDrop.ItemData wishbone = new Inventory().AddItem(Host.Wishbone);

            // Used by a humanoid that is not the local player, the spyglass leaves Far Sight alone
            // and is still not put in the hand.
            other.UseItem(new Inventory(), spyglass, false);
            Assert.True(FarSightSpyglassMod.IsSpyglassToggled);
            Assert.Null(other.m_rightItem);
            Host.Player.UseItem(Host.Player.GetInventory(), wishbone, true);
            Assert.Same(wishbone, Host.Player.m_rightItem);
            // Empties the shared player's hand so later tests start without a held item.
            Host.Player.m_rightItem = null;
        }
    }
}
