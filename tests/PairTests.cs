/*
 * Tests pairing a shield or torch to a one-handed weapon from the inventory grid. PressOn points
 * at an item's slot and presses a hotbar number to pair or LeftShift to unpair, and the HUD's last
 * message reports the result. A paired item comes to the left hand when its weapon is equipped
 * from the hotbar. Pairs are saved in the player's known texts under WeaponSheath, so handing
 * those texts to Spawn shows whether they survive a respawn.
 */
using UnityEngine;
using Xunit;
using ItemType = ItemDrop.ItemData.ItemType;

namespace WeaponHolsterOverhaul.Tests;

public class PairTests : Host {
    [Fact]
    public void PointingAtAShieldAndPressingASlotNumberPairsItToTheOneHandedWeaponThere() {
        // Alpha1 names hotbar slot 1, where the sword lies at 0,0.
        PressOn(m_shield, KeyCode.Alpha1);
        Assert.Equal("Wood shield will be equipped with Iron sword.", LastMessage);
        m_player.UseHotbarItem(1);
        AssertShown("Iron sword", "Wood shield", "", "");
    }

    [Fact]
    public void OnlyAShieldOrTorchPairsAndOnlyToAOneHandedWeapon() {
        Item("Crude bow", ItemType.Bow, 2, 0);
        // The bow in slot 3 takes both hands, so the shield is refused.
        PressOn(m_shield, KeyCode.Alpha3);
        Assert.Equal("Wood shield can only be paired to one-handed weapon.", LastMessage);
        PressOn(m_axe, KeyCode.Alpha1);
        Assert.Equal("Wood shield can only be paired to one-handed weapon.", LastMessage);
        // Neither attempt stores a pair, so no saved entry exists and hotbar 1 leaves the left
        // hand empty.
        Assert.False(m_player.m_knownTexts.ContainsKey("WeaponSheath"));
        m_player.UseHotbarItem(1);
        AssertShown("Iron sword", "", "", "");
    }

    [Fact]
    public void LeftShiftOnThePairedShieldUnpairsIt() {
        PressOn(m_shield, KeyCode.Alpha1);
        PressOn(m_shield, KeyCode.LeftShift);
        Assert.Equal("Wood shield is no longer paired.", LastMessage);
        m_player.UseHotbarItem(1);
        AssertShown("Iron sword", "", "", "");
        // The torch goes to the left hand beside the sword. After the sword is unequipped and
        // equipped again from hotbar 1, the torch is kept there: the unpaired shield does not
        // replace it.
        m_player.EquipItem(m_torch);
        m_player.UnequipItem(m_sword);
        m_player.UseHotbarItem(1);
        AssertShown("Iron sword", "Torch", "", "");
    }

    [Fact]
    public void PairsAreBackWhenThePlayerSpawnsAgainAndItsNewGridPairsToo() {
        PressOn(m_shield, KeyCode.Alpha1);
        // Spawn builds a new player and a new grid from the saved texts; the pair still holds, and
        // the new grid takes pair presses too.
        Spawn(m_player.m_knownTexts);
        m_player.UseHotbarItem(1);
        AssertShown("Iron sword", "Wood shield", "", "");
        PressOn(m_torch, KeyCode.Alpha2);
        Assert.Equal("Torch will be equipped with Bronze axe.", LastMessage);
    }

    [Fact]
    public void AfterUnpairingTheOtherPairsAreKeptAndAPairMadeAgainIsSaved() {
        PressOn(m_shield, KeyCode.Alpha1);
        PressOn(m_torch, KeyCode.Alpha2);
        PressOn(m_shield, KeyCode.LeftShift);
        // Unpairing the shield keeps the torch pair through a respawn.
        Spawn(m_player.m_knownTexts);
        m_player.UseHotbarItem(2);
        AssertShown("Bronze axe", "Torch", "", "");

        PressOn(m_shield, KeyCode.Alpha1);
        PressOn(m_shield, KeyCode.LeftShift);
        // Pairing the shield again after unpairing it must also be saved.
        PressOn(m_shield, KeyCode.Alpha1);
        Spawn(m_player.m_knownTexts);
        m_player.UseHotbarItem(1);
        AssertShown("Iron sword", "Wood shield", "", "");
    }

    [Fact]
    public void MovingThePairedShieldDropsThePair() {
        PressOn(m_shield, KeyCode.Alpha1);
        // Moving the shield to 5,2 through the inventory fires m_onChanged. The pair is dropped
        // and the saved entry becomes empty.
        m_player.GetInventory().AddItem(m_shield, 5, 2);
        Assert.Equal("Iron sword to Wood shield pairing remove.", LastMessage);
        Assert.Equal("", m_player.m_knownTexts["WeaponSheath"]);
        m_player.UseHotbarItem(1);
        AssertShown("Iron sword", "", "", "");
    }
}
