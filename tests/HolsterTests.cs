/*
 * Checks the holster behaviour of the loaded plug-in through Host. Each test starts in the main
 * scene with the player's hands empty, drives hotbar use, frames of key presses and direct equip
 * calls, and compares the four names shown in the hands and on the back. Config edits made while
 * frames run are picked up later, so those checks poll. Unloading is tested by destroying the
 * manager object: the patches and hooks must go, and the game's own equip rule applies again.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using ItemType = ItemDrop.ItemData.ItemType;
using Object = UnityEngine.Object;

namespace WeaponHolsterOverhaul.Tests;

public class HolsterTests : Host {
    [Fact]
    public void LoadBindsTheUnequipKeyAppliesEveryPatchAndJoinsTheHolsterEvents() {
        // Host deletes the config before loading, so these entries show that the load wrote a
        // fresh file with BackQuote as the unequip key.
        Assert.Contains("[Hotkey]", File.ReadAllText(ConfigFile));
        Assert.Contains("Unequip Key = BackQuote", File.ReadAllText(ConfigFile));
        // Names are written as Type.Method and sorted, so the order in which patches were applied
        // does not matter; the list must match exactly.
        var patched = new Harmony("seltetor.WeaponHolsterOverhaul").GetPatchedMethods().Select(m => $"{m.DeclaringType.Name}.{m.Name}").OrderBy(name => name);
        Assert.Equal(new[] {
            "FejdStartup.ShowConnectError", "Humanoid.EquipItem", "Humanoid.HideHandItems", "Humanoid.Pickup", "InventoryGrid.UpdateGui",
            "Player.OnDestroy", "Player.OnSpawned", "Player.UseHotbarItem", "ZNet.Disconnect", "ZNet.OnNewConnection", "ZNet.RPC_PeerInfo", "ZNetScene.Awake",
        }, patched);
        // Both static hooks name these handlers while loaded; UnloadRemovesThePatchesAndTheHooks
        // expects both null afterwards.
        Assert.Equal("HolsterInit", WHOPlugin.OnCharacterRemove.Method.Name);
        Assert.Equal("ResetHolster", WHOPlugin.OnCharacterDeactivate.Method.Name);
    }

    [Fact]
    public void ChangedUnequipKeyTakesEffectAndAnUnreadableOneIsLoggedWhileTheGameGoesOn() {
        // Standard output is captured because the config error is expected there; the finally
        // block restores it even when an assertion fails.
        var stdout = System.Console.Out;
        var log = new StringWriter();
        System.Console.SetOut(log);
        try {
            m_player.UseHotbarItem(1);
            File.WriteAllText(ConfigFile, File.ReadAllText(ConfigFile).Replace("= BackQuote", "= D"));
            // The changed file is not read at once, so frames pressing D repeat until the sword
            // leaves the hand.
            WaitFor(() => {
                Frame(KeyCode.D);
                return m_player.GetRightItem() == null;
            });
            // D acted as the unequip key: the sword moved from the hand to the back.
            AssertShown("", "", "Iron sword", "");

            // "Dee" is no key name, so the file can't be read; the loop waits for the logged
            // message.
            File.WriteAllText(ConfigFile, File.ReadAllText(ConfigFile).Replace("= D", "= Dee"));
            WaitFor(() => {
                Frame();
                return log.ToString().Contains("There was an issue loading your seltetor.WeaponHolsterOverhaul.cfg");
            });
            Assert.Contains("Please check your config entries for spelling and format!", log.ToString());
            // Hotbar 2 puts the axe in hand with the sword still holstered, and D then empties the
            // hand. The unreadable value left the D binding in effect.
            m_player.UseHotbarItem(2);
            Frame(KeyCode.D);
            AssertShown("", "", "Iron sword", "");
        } finally {
            System.Console.SetOut(stdout);
        }
    }

    /// <summary>
    /// Polls at most 200 times, 25 ms apart (about five seconds), then asserts once more so a
    /// timeout fails with the last state.
    /// </summary>
    private static void WaitFor(Func<bool> done) {
        for (int i = 0; i < 200 && !done(); i++) Thread.Sleep(25);
        Assert.True(done());
    }

    [Fact]
    public void UnequipKeyHolstersTheHandItemsOrEmptiesTheHandsWhenSomethingIsHolstered() {
        // The first key press holsters the sword. With it holstered, the axe from hotbar 2 goes to
        // the hand, and the second key press empties the hand instead of replacing what is on the
        // back.
        m_player.UseHotbarItem(1);
        Frame(KeyCode.BackQuote);
        AssertShown("", "", "Iron sword", "");
        m_player.UseHotbarItem(2);
        AssertShown("Bronze axe", "", "Iron sword", "");
        Frame(KeyCode.BackQuote);
        AssertShown("", "", "Iron sword", "");
    }

    [Fact]
    public void UnequipKeyIsNotTakenOutsideMainOrWhileAWindowHasTheKeyboard() {
        var chat = new GameObject("Chat").AddComponent<Chat>();
        // Each entry opens or closes one thing that holds the keyboard; the last one switches to
        // the start scene and back to main.
        Action<bool>[] windows = {
            open => chat.m_chatWindowVisible = open, open => Console.m_visible = open, open => TextInput.m_visible = open,
            open => Minimap.m_inTextInput = open, open => Game.m_paused = open, open => SceneManager.LoadScene(open ? "start" : "main"),
        };
        m_player.UseHotbarItem(1);
        foreach (var window in windows) {
            window(true);
            // BackQuote is pressed together with W while each one is open, and the sword must stay
            // in hand every time.
            Frame(KeyCode.BackQuote, KeyCode.W);
            window(false);
            AssertShown("Iron sword", "", "", "");
        }
    }

    [Fact]
    public void EquippingAnotherWeaponHolstersTheHeldOneAndEquippingThatSwapsThemBack() {
        m_player.UseHotbarItem(1);
        // Equipping the axe holsters the sword; hotbar 1 then swaps them, with the sword back in
        // hand and the axe on the back.
        m_player.UseHotbarItem(2);
        AssertShown("Bronze axe", "", "Iron sword", "");
        m_player.UseHotbarItem(1);
        AssertShown("Iron sword", "", "Bronze axe", "");
    }

    [Fact]
    public void ATwoHandedWeaponHolstersBothHandsAndTheWeaponBringsBackItsShield() {
        Item("Crude bow", ItemType.Bow, 2, 0);
        m_player.UseHotbarItem(1);
        m_player.EquipItem(m_shield);
        // The bow, in hotbar slot 3, takes both hands, so sword and shield go to the right and
        // left holsters. Hotbar 1 brings the shield back with the sword and holsters the bow on
        // the left.
        m_player.UseHotbarItem(3);
        AssertShown("", "Crude bow", "Iron sword", "Wood shield");
        m_player.UseHotbarItem(1);
        AssertShown("Iron sword", "Wood shield", "", "Crude bow");
    }

    [Fact]
    public void AToolInHandIsUnequippedNotHolstered() {
        Item("Hammer", ItemType.Tool, 2, 0);
        m_player.UseHotbarItem(3);
        // The hammer is not shown on the back after the sword replaces it.
        m_player.UseHotbarItem(1);
        AssertShown("Iron sword", "", "", "");
    }

    [Fact]
    public void HidingHandItemsWhileSwimmingOffTheGroundDoesNotBringTheHolsteredOnesBack() {
        m_player.UseHotbarItem(1);
        m_player.UseHotbarItem(2);
        m_player.m_swimming = true;
        m_player.m_groundContact = false;
        // Hiding the hands while swimming off the ground puts the axe on the back in place of the
        // sword, and the sword is not brought back.
        m_player.HideHandItems();
        AssertShown("", "", "Bronze axe", "");
        m_player.UseHotbarItem(1);
        m_player.UseHotbarItem(2);
        // A Humanoid that is not the local player still equips by the game's rule.
        var skeleton = new GameObject("Skeleton").AddComponent<Humanoid>();
        var club = new ItemDrop.ItemData();
        club.m_shared.m_itemType = ItemType.OneHandedWeapon;
        skeleton.EquipItem(club);
        Assert.Same(club, skeleton.GetRightItem());
    }

    [Fact]
    public void HotbarKeyOfTheEquippedWeaponLeavesItEquipped() {
        m_player.UseHotbarItem(1);
        // Humanoid's own UseHotbarItem unequips an equipped item, but here the sword stays in
        // hand.
        m_player.UseHotbarItem(1);
        AssertShown("Iron sword", "", "", "");
    }

    [Fact]
    public void PickingUpAWeaponWithOneHolsteredAndEmptyHandsEquipsIt() {
        m_player.UseHotbarItem(1);
        Frame(KeyCode.BackQuote);
        var club = new GameObject("Club").AddComponent<ItemDrop>();
        club.m_itemData.m_shared.m_name = "Club";
        club.m_itemData.m_shared.m_itemType = ItemType.OneHandedWeapon;
        // The club is equipped even though a sword is holstered, and the sword stays on the back.
        m_player.Pickup(club.gameObject);
        AssertShown("Club", "", "Iron sword", "");
    }

    [Fact]
    public void UnloadRemovesThePatchesAndTheHooks() {
        // Destroying the manager unloads the plug-in: inventory and grid slots lose their
        // handlers.
        Object.Destroy(m_manager);
        Assert.Empty(new Harmony("seltetor.WeaponHolsterOverhaul").GetPatchedMethods());
        Assert.Null(WHOPlugin.OnCharacterRemove);
        Assert.Null(WHOPlugin.OnCharacterDeactivate);
        Assert.Null(m_player.GetInventory().m_onChanged);
        Assert.All(m_grid.m_elements, slot => Assert.Null(slot.m_onPointerEnter));
        // Hotbar 2 then replaces the sword outright, as Humanoid.EquipItem does, leaving nothing
        // on the back.
        m_player.UseHotbarItem(1);
        m_player.UseHotbarItem(2);
        AssertShown("Bronze axe", "", "", "");
    }
}
