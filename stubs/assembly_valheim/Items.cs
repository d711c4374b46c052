// Stand-in for Valheim's assembly_valheim: items, the inventory with its places, and the inventory grid on screen.
using System;
using System.Collections.Generic;
using UnityEngine;

public struct Vector2i {
    public int x;
    public int y;

    public Vector2i(int x, int y) {
        this.x = x;
        this.y = y;
    }
}

public class ItemDrop : MonoBehaviour {
    public ItemData m_itemData = new();

    public class ItemData {
        public SharedData m_shared = new();
        public Vector2i m_gridPos;

        public bool IsWeapon() => m_shared.m_itemType is ItemType.OneHandedWeapon or ItemType.Bow or ItemType.TwoHandedWeapon or ItemType.TwoHandedWeaponLeft or ItemType.Torch;

        public bool IsTwoHanded() => m_shared.m_itemType is ItemType.Bow or ItemType.TwoHandedWeapon or ItemType.TwoHandedWeaponLeft;

        public enum ItemType { None, OneHandedWeapon, Bow, Shield, TwoHandedWeapon, TwoHandedWeaponLeft, Torch, Tool }

        public class SharedData {
            public string m_name = "";
            public ItemType m_itemType;
        }
    }
}

public class Inventory {
    private readonly List<ItemDrop.ItemData> m_inventory = new();
    private readonly int m_width;
    private readonly int m_height;

    public Action m_onChanged;

    public Inventory(int width, int height) {
        m_width = width;
        m_height = height;
    }

    public int GetWidth() => m_width;

    public int GetHeight() => m_height;

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    public ItemDrop.ItemData GetItemAt(int x, int y) => m_inventory.Find(item => item.m_gridPos.x == x && item.m_gridPos.y == y);

    // Puts the item at that place: adds it, or moves it there when it is in this inventory already.
    public void AddItem(ItemDrop.ItemData item, int x, int y) {
        if (!m_inventory.Contains(item)) m_inventory.Add(item);
        item.m_gridPos = new Vector2i(x, y);
        m_onChanged?.Invoke();
    }

    // Puts the item at the first free place, row by row; false when there is none.
    public bool AddItem(ItemDrop.ItemData item) {
        for (int i = 0; i < m_width * m_height; i++) {
            if (GetItemAt(i % m_width, i / m_width) != null) continue;
            AddItem(item, i % m_width, i / m_width);
            return true;
        }
        return false;
    }
}

public class InventoryGrid : MonoBehaviour {
    public GameObject m_gridRoot;
    public readonly List<UIInputHandler> m_elements = new();
    private Inventory m_inventory;

    public void UpdateInventory(Inventory inventory) {
        m_inventory = inventory;
        UpdateGui();
    }

    // One slot under m_gridRoot for each place of the inventory, row by row.
    public void UpdateGui() {
        // This only adds missing slots, while Valheim's UpdateGui also refreshes each slot's icon
        // and text.
        while (m_elements.Count < m_inventory.GetWidth() * m_inventory.GetHeight()) {
            var slot = new GameObject("slot");
            slot.transform.SetParent(m_gridRoot.transform);
            m_elements.Add(slot.AddComponent<UIInputHandler>());
        }
    }

    public Vector2i GetButtonPos(GameObject go) {
        int index = m_elements.FindIndex(element => element.gameObject == go);
        return new Vector2i(index % m_inventory.GetWidth(), index / m_inventory.GetWidth());
    }
}

public class UIInputHandler : MonoBehaviour {
    public Action<UIInputHandler> m_onPointerEnter;
    public Action<UIInputHandler> m_onPointerExit;

    public void OnPointerEnter() => m_onPointerEnter?.Invoke(this);

    public void OnPointerExit() => m_onPointerExit?.Invoke(this);
}
