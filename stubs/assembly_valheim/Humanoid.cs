// Stand-in for Valheim's assembly_valheim: the humanoid and the local player, their hands, the holsters on their back,
// the hotbar, pickup, and the messages shown on the HUD.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class Humanoid : MonoBehaviour {
    public ItemDrop.ItemData m_rightItem;
    public ItemDrop.ItemData m_leftItem;
    public ItemDrop.ItemData m_hiddenRightItem;
    public ItemDrop.ItemData m_hiddenLeftItem;
    public VisEquipment m_visEquipment = new();
    public bool m_swimming;
    public bool m_groundContact = true;
    protected Inventory m_inventory = new(8, 4);

    public Inventory GetInventory() => m_inventory;

    public ItemDrop.ItemData GetRightItem() => m_rightItem;

    public ItemDrop.ItemData GetLeftItem() => m_leftItem;

    public bool IsSwiming() => m_swimming;

    public bool IsOnGround() => m_groundContact;

    public bool IsItemEquiped(ItemDrop.ItemData item) => item != null && (item == m_rightItem || item == m_leftItem);

    // A shield, a bow, a left-handed weapon, or a torch beside a right hand item goes in the left hand; the rest in the right.
    // What that hand held is unequipped, and so is the other hand's item when either of them takes both hands.
    // The hidden items are forgotten.
    public bool EquipItem(ItemDrop.ItemData item) {
        if (item == null || IsItemEquiped(item)) return false;
        var type = item.m_shared.m_itemType;
        bool left = type is ItemDrop.ItemData.ItemType.Shield or ItemDrop.ItemData.ItemType.Bow or ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft ||
            type == ItemDrop.ItemData.ItemType.Torch && m_rightItem != null;
        var other = left ? m_rightItem : m_leftItem;
        UnequipItem(left ? m_leftItem : m_rightItem);
        if (item.IsTwoHanded() || (other != null && other.IsTwoHanded())) UnequipItem(other);
        if (left) m_leftItem = item;
        else m_rightItem = item;
        m_hiddenLeftItem = null;
        m_hiddenRightItem = null;
        SetupVisEquipment(m_visEquipment, false);
        return true;
    }

    public void UnequipItem(ItemDrop.ItemData item) {
        if (item == null) return;
        if (m_rightItem == item) m_rightItem = null;
        if (m_leftItem == item) m_leftItem = null;
        SetupVisEquipment(m_visEquipment, false);
    }

    // The hand items go to the holsters on the back, in place of what was there.
    public void HideHandItems() {
        if (m_leftItem == null && m_rightItem == null) return;
        var left = m_leftItem;
        var right = m_rightItem;
        UnequipItem(left);
        UnequipItem(right);
        m_hiddenLeftItem = left;
        m_hiddenRightItem = right;
        SetupVisEquipment(m_visEquipment, false);
    }

    // Hand items are shown in the hands, hidden ones on the back.
    public void SetupVisEquipment(VisEquipment visEq, bool isRagdoll) {
        visEq.m_rightItem = m_rightItem?.m_shared.m_name ?? "";
        visEq.m_leftItem = m_leftItem?.m_shared.m_name ?? "";
        visEq.m_rightBackItem = m_hiddenRightItem?.m_shared.m_name ?? "";
        visEq.m_leftBackItem = m_hiddenLeftItem?.m_shared.m_name ?? "";
    }

    // A picked up weapon is equipped when the right hand and its holster are empty.
    public bool Pickup(GameObject go, bool autoequip = true) {
        var item = go.GetComponent<ItemDrop>().m_itemData;
        if (!m_inventory.AddItem(item)) return false;
        if (autoequip && item.IsWeapon() && m_rightItem == null && m_hiddenRightItem == null) EquipItem(item);
        return true;
    }
}

public class Player : Humanoid {
    public static Player m_localPlayer;
    public Dictionary<string, string> m_knownTexts = new();

    public void OnSpawned() => SetupVisEquipment(m_visEquipment, false);

    public void OnDestroy() {
        if (m_localPlayer == this) m_localPlayer = null;
    }

    public bool TakeInput() => !Console.IsVisible() && !TextInput.IsVisible() && !Game.IsPaused();

    // Equips the item in that hotbar slot, or unequips it when it is equipped.
    public void UseHotbarItem(int index) {
        var item = m_inventory.GetItemAt(index - 1, 0);
        if (item == null) return;
        if (IsItemEquiped(item)) UnequipItem(item);
        else EquipItem(item);
    }

    // The HUD shows the text without its rich text tags.
    public void Message(MessageHud.MessageType type, string msg) {
        string shown = Regex.Replace(msg, "<[^>]*>", "");
        // The text is stored in a list and written to the console instead of being shown on the
        // HUD as in Valheim.
        MessageHud.m_messages.Add(shown);
        System.Console.WriteLine(shown);
    }
}

public class VisEquipment {
    public string m_rightItem = "";
    public string m_leftItem = "";
    public string m_rightBackItem = "";
    public string m_leftBackItem = "";
}

public class MessageHud {
    public enum MessageType { Center }

    public static readonly List<string> m_messages = new();
}
