/*
 * Plugin entry point. Awake binds the unequip hotkey, applies every Harmony patch in the assembly,
 * runs the helper's setup calls and starts a watcher that reloads the config file when it changes
 * on disk. Each frame in the main scene, Update handles the unequip hotkey. While holsters are on
 * it also handles the shift key that unpairs weaponToSheath, then passes control to
 * WHOHelper.SetControls. Holster state lives in public static fields. OnDestroy removes the
 * patches under the same id and calls the helper's teardown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using WeaponHolsterOverhaul.WHO.Utils;
using Logger = BepInEx.Logging.Logger;
using Object = UnityEngine.Object;

namespace WeaponHolsterOverhaul
{
    [BepInPlugin (modGUID, modName, modVersion)]
    public class WHOPlugin : BaseUnityPlugin {
        private const string modGUID = "seltetor.WeaponHolsterOverhaul";
        public const string modName = "WeaponHolsterOverhaul";
        private const string Author = "seltetor";
        public const string modVersion = "1.0.1";
        private static string configFileName = modGUID + ".cfg";
        /// <summary>
        /// ReadConfigValues checks this path first, so a rename away from the file does not trigger
        /// a reload of a missing file.
        /// </summary>
        private static string configFileFullPath = BepInEx.Paths.ConfigPath + Path.DirectorySeparatorChar + configFileName;
        public static readonly ManualLogSource WHOLogger = Logger.CreateLogSource(modName);

        private static ConfigEntry<KeyCode> unequipKey;

        public static bool weaponSwitch = false;
        public static bool switching = false;
        public static bool sheathWeapon = false;
        public static bool switchRightHolstered = false;
        public static bool weaponHolstered = false;
        public static bool holsterOn = false;
        public static bool setInventoryGrid = false;
        public static bool setPlayerInventory = false;

        public static ItemDrop.ItemData leftHolster;
        public static ItemDrop.ItemData rightHolster;
        public static ItemDrop.ItemData attachLeftHolster;
        public static ItemDrop.ItemData switchLeftHolster;
        public static ItemDrop.ItemData switchRightHolster;
        public static ItemDrop.ItemData weaponToSheath;

        public static InventoryGrid inventoryGrid;

        public static Action OnCharacterRemove;
        public static Action OnCharacterDeactivate;

        /// <summary>
        /// Holsters keyed by item. Update clears the sheathed weapon of every entry holding
        /// weaponToSheath and sets invRemove, which makes WeaponHolster.ToString return an empty
        /// string.
        /// </summary>
        public static Dictionary<ItemDrop.ItemData, WeaponHolster> weaponHolsters = new Dictionary<ItemDrop.ItemData, WeaponHolster>();
        public static List<WeaponHolster> extraWeaponHolster = new List<WeaponHolster>();

        /// <summary>
        /// Empty until the version check reports a mismatch, then appended to the connection-failed
        /// dialog text.
        /// </summary>
        public static string ConnectionError = "";

        private void ConfigWatcher() {
            var ConfigFileWatcher = new FileSystemWatcher(Paths.ConfigPath, configFileName);
            ConfigFileWatcher.Changed += ReadConfigValues;
            ConfigFileWatcher.Created += ReadConfigValues;
            ConfigFileWatcher.Renamed += ReadConfigValues;
            ConfigFileWatcher.IncludeSubdirectories = true;
            // Watcher events arrive on a worker thread. Routing them through this synchronizing
            // object runs ReadConfigValues on Unity's main thread.
            ConfigFileWatcher.SynchronizingObject = ThreadingHelper.SynchronizingObject;
            ConfigFileWatcher.EnableRaisingEvents = true;
        }

        private void ReadConfigValues(object sender, FileSystemEventArgs e) {
            if (!File.Exists(configFileFullPath)) return;
            try {
                WHOLogger.LogDebug("ReadConfigValues called");
                // Any exception from the reload, such as a malformed entry, is caught and logged,
                // so the watcher keeps running.
                Config.Reload();
            } catch {
                WHOLogger.LogError($"There was an issue loading your {configFileName}");
                WHOLogger.LogError("Please check your config entries for spelling and format!");
            }
        }

        public void Awake()
        {
            // Writes the file back whenever an entry's value is set in code.
            Config.SaveOnConfigSet = true;
            unequipKey = Config.Bind("Hotkey", "Unequip Key", KeyCode.BackQuote, "Hotkey to quickly unequip currently equipped weapon.");
            var assembly = Assembly.GetExecutingAssembly();
            Harmony harmony = new(modGUID);
            harmony.PatchAll(assembly);
            WHOHelper.OnAction();

            WHOHelper.HolsterInit();
            ConfigWatcher();
        }

        private void Update() {

            // Input is ignored outside the scene named main and while chat, map text entry, the
            // console, other text input or pause has focus.
            if (SceneManager.GetActiveScene().name != "main") return;

            Chat chat = Chat.instance;
            if ((chat != null) && (chat.IsChatDialogWindowVisible())) return;

            if (Minimap.InTextInput() || Console.IsVisible() || TextInput.IsVisible() || Game.IsPaused()) return;

            Player p = Player.m_localPlayer;
            // The unequip key must go down this frame together with either a movement key going
            // down in the same frame or the player accepting input.
            if (Input.GetKeyDown(unequipKey.Value) && ((Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.A) || Input.GetKeyDown(KeyCode.S) || Input.GetKeyDown(KeyCode.D)) || (Input.GetKeyDown(unequipKey.Value) && p.TakeInput()))) {
                if (p.GetLeftItem() == null && p.GetRightItem() == null) return;

                // With nothing hidden, the press hides the hand items. Otherwise both current hand
                // items are unequipped.
                if (p.m_hiddenLeftItem == null && p.m_hiddenRightItem == null) {
                    p.HideHandItems();
                    return;
                } else {
                    p.UnequipItem(p.GetLeftItem());
                    p.UnequipItem(p.GetRightItem());
                }
            }

            if (!holsterOn) return;
            if (Input.GetKeyDown(KeyCode.LeftShift) && p.TakeInput()) {
                // Matches weaponToSheath by reference. Every holster holding it is emptied and
                // flagged for removal before StoreSheathedWeapon runs.
                foreach (var weaponHolster in weaponHolsters.Where(weaponHolster => weaponHolster.Value.sheathedWeapon == weaponToSheath)) {
                    weaponHolster.Value.sheathedWeapon = null;
                    weaponHolster.Value.invRemove = true;
                }
                WHOHelper.StoreSheathedWeapon();
                p.Message(MessageHud.MessageType.Center, "<size=28><color=red>" + weaponToSheath.m_shared.m_name + "</color> is no longer paired.</size>");
            }
            WHOHelper.SetControls();
        }

        private void OnDestroy() {
            new Harmony(modGUID).UnpatchAll(modGUID);
            WHOHelper.OnDeactivate();
        }
    }
}
