/*
 * Loads the mod's settings, registers the porter creature once the game's base creatures exist,
 * and turns hotkeys into a summons. Call either hands a new destination to a porter already
 * serving the local player or spawns one from the registered prefab, setting Uter.Pending before
 * the spawn. ShowMessage is the shared way to tell the player something.
 */
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace UterPorter
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.NotEnforced, VersionStrictness.None)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid = "com.zenmetor.uterporter";
        public const string PluginName = "Uter the Porter";
        public const string PluginVersion = "1.0.0";
        public const string PrefabName = "UterPorter";

        public static ManualLogSource Log;

        /// <summary>
        /// Read once at registration for the creature's name, but read again on every Call message,
        /// so changing it later changes those messages and not the registered creature's name.
        /// </summary>
        public static ConfigEntry<string> PorterName;    // the chat name that summons him
        public static ConfigEntry<KeyboardShortcut> HomeKey;
        public static ConfigEntry<KeyboardShortcut> GraveKey;
        public static ConfigEntry<float> SpeedBoost;     // how much faster than a normal run he goes with you aboard
        public static ConfigEntry<bool> Chatty;          // the grumbling
        public static ConfigEntry<float> SeatHeight;
        public static ConfigEntry<float> SeatBehind;

        Harmony _harmony;

        void Awake()
        {
            Log = Logger;

            PorterName = Config.Bind("General", "Name", "Uter",
                "What the porter is called. Start a chat message with this name to call him, e.g. \"Uter, take me home\".");
            HomeKey = Config.Bind("Hotkeys", "TakeMeHome", new KeyboardShortcut(KeyCode.None),
                "Optional key to call him for a ride home. Unset by default.");
            GraveKey = Config.Bind("Hotkeys", "TakeMeToMyGrave", new KeyboardShortcut(KeyCode.None),
                "Optional key to call him for a ride to your nearest gravestone. Unset by default.");
            SpeedBoost = Config.Bind("Ride", "SpeedBoost", 1.3f,
                "How much faster than a normal run he goes with you on his back (1 = normal running speed).");
            Chatty = Config.Bind("Ride", "Grumbling", true,
                "Sarcastic remarks while he carries you. Turn off for a quiet ride.");
            SeatHeight = Config.Bind("Ride", "SeatHeight", 0.75f,
                "How high (metres) you sit on his back.");
            SeatBehind = Config.Bind("Ride", "SeatBehind", -0.18f,
                "How far behind him (metres) you sit. Below 0 moves you forward, onto his back as he leans into a run.");

            // Registration waits for this event because the clone below needs the vanilla Dverger
            // prefab to exist; the patches go in at once.
            CreatureManager.OnVanillaCreaturesAvailable += RegisterPorter;
            _harmony = new Harmony(PluginGuid);
            _harmony.PatchAll();
            Log.LogInfo(PluginName + " " + PluginVersion + " loaded");
        }

        void RegisterPorter()
        {
            try
            {
                // Built on the Dverger, made friendly to players.
                var config = new CreatureConfig
                {
                    Name = PorterName.Value,
                    Faction = Character.Faction.Players
                };
                // Clones the Dverger prefab under PrefabName, which is the name Call looks up
                // later.
                var custom = new CustomCreature(PrefabName, "Dverger", config);
                GameObject prefab = custom.Prefab;

                Character ch = prefab.GetComponent<Character>();
                // Set on the cloned prefab directly as well as through the config, so the clone is
                // sure to carry the name, the player faction and non-boss status.
                ch.m_name = PorterName.Value;
                ch.m_faction = Character.Faction.Players;
                ch.m_boss = false;

                var drop = prefab.GetComponent<CharacterDrop>();
                // Without CharacterDrop, the porter has no loot table.
                if (drop) Object.DestroyImmediate(drop);

                var ai = prefab.GetComponent<MonsterAI>();
                if (ai)
                {
                    // These flags stop the Dverger's AI from hunting players, attacking their
                    // buildings or being angered.
                    ai.m_enableHuntPlayer = false;
                    ai.m_attackPlayerObjects = false;
                    ai.m_aggravatable = false;
                }

                prefab.AddComponent<Uter>();
                CreatureManager.Instance.AddCreature(custom);
                Log.LogInfo("Registered the porter '" + PrefabName + "'");
            }
            catch (System.Exception e)
            {
                Log.LogError("Couldn't register the porter: " + e);
            }
            finally
            {
                // Unsubscribing in finally means this handler runs only once, even when it throws;
                // after a failure the prefab is never added, and Call keeps answering that the
                // porter isn't ready.
                CreatureManager.OnVanillaCreaturesAvailable -= RegisterPorter;
            }
        }

        void Update()
        {
            Player player = Player.m_localPlayer;
            // No summons without a living local player, and none while typing or in a menu, so a
            // hotkey letter typed into chat doesn't fire.
            if (!player || player.IsDead()) return;
            if (TypingOrInMenu()) return;

            // KeyCode.None is the default and means unset; checking it first keeps an unset
            // shortcut from ever counting as pressed.
            if (HomeKey.Value.MainKey != KeyCode.None && HomeKey.Value.IsDown())
                Call(Destination.Home);

            if (GraveKey.Value.MainKey != KeyCode.None && GraveKey.Value.IsDown())
                Call(Destination.Grave);
        }

        static bool TypingOrInMenu()
        {
            if (Chat.instance && Chat.instance.HasFocus()) return true;
            return Console.IsVisible() || InventoryGui.IsVisible() || Menu.IsVisible()
                || TextInput.IsVisible() || Minimap.IsOpen() || StoreGui.IsVisible();
        }

        // Called from the chat patch and the hotkeys. If he's already out, sort it out with him;
        // otherwise bring him up.
        public static void Call(Destination to)
        {
            Player player = Player.m_localPlayer;
            if (!player) return;

            // One porter per player: if one already serves this player, it is sent to the new
            // destination instead of a second one spawning. Destroyed entries in All fail the
            // Unity null check and are skipped.
            Uter existing = Uter.All.FirstOrDefault(u => u && u.IsFor(player));
            if (existing)
            {
                existing.Begin(to);
                return;
            }

            // Missing until RegisterPorter has succeeded, so early calls only get a message.
            var prefab = PrefabManager.Instance.GetPrefab(PrefabName);
            if (!prefab)
            {
                ShowMessage(PorterName.Value + " isn't ready yet. Try again in a moment.");
                return;
            }

            // Set the intent before spawning, so he already knows it when he wakes up.
            Uter.Pending = to;
            // Example: a player at (0, 32, 0) facing +z gives (1, 32, -2.5), which is 2.5 m behind
            // and 1 m to the right.
            Vector3 spot = player.transform.position - player.transform.forward * 2.5f
                         + player.transform.right * 1f;
            // Put him on the ground, a step or two behind you.
            if (Heightmap.GetHeight(spot, out float ground))
                spot.y = Mathf.Max(ground, player.transform.position.y - 1f) + 0.2f;
            var porter = Object.Instantiate(prefab, spot, Quaternion.LookRotation(player.transform.forward));
            var uter = porter.GetComponent<Uter>();
            // Skipped only if the prefab lacks the Uter component that RegisterPorter adds.
            if (uter) uter.SetRider(player);
        }

        public static void ShowMessage(string text)
        {
            // Does nothing when there is no HUD instance.
            if (MessageHud.instance)
                MessageHud.instance.ShowMessage(MessageHud.MessageType.TopLeft, text);
        }
    }
}
