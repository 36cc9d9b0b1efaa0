using System.Linq;
using HarmonyLib;

namespace UterPorter
{
    /// <summary>
    /// Picks up chat messages that start with the porter's name. The message itself still goes through.
    /// </summary>
    [HarmonyPatch(typeof(Chat), "SendText")]
    public static class ChatPatch
    {
        /// <summary>
        /// Always returns true, so Chat.SendText still runs and the message is sent.
        /// </summary>
        static bool Prefix(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return true;

            string name = Plugin.PorterName.Value.Trim();
            // A leading '@' is dropped, so "@Uter, take me home" works too.
            string msg = text.Trim().TrimStart('@');
            if (!msg.StartsWith(name, System.StringComparison.OrdinalIgnoreCase)) return true;
            // Word boundary check: "Utterly" starts with "Ut" plus letters and is left alone.
            if (msg.Length > name.Length && char.IsLetterOrDigit(msg[name.Length])) return true; // "Utterly right" etc.

            string rest = msg.Substring(name.Length).ToLowerInvariant();
            Player player = Player.m_localPlayer;
            if (!player) return true;

            // Setting and clearing home are checked before the ride keywords, because "set home"
            // and "forget home" contain "home" and would otherwise start a ride. Grave words are
            // also checked before home words.
            if (rest.Contains("this is home") || rest.Contains("set home") || rest.Contains("home is here") || rest.Contains("make this home"))
            {
                Home.SetHere(player);
                Plugin.ShowMessage(name + ": Right, this is home now. I'll bring you here.");
            }
            else if (rest.Contains("use my bed") || rest.Contains("bed is home") || rest.Contains("forget home"))
            {
                Home.Clear(player);
                Plugin.ShowMessage(name + ": Fine, home's your bed again.");
            }
            else if (new[] { "grave", "tomb", "body", "corpse", "where i died" }.Any(rest.Contains))
                Plugin.Call(Destination.Grave);
            else if (new[] { "home", "base", "bed" }.Any(rest.Contains))
                Plugin.Call(Destination.Home);
            else
                Plugin.ShowMessage(name + " only does rides: \"" + name + ", take me home\" or \"" + name + ", take me to my grave\".");

            return true; // the message still goes out as normal
        }
    }

    /// <summary>
    /// The porter takes no damage.
    /// </summary>
    [HarmonyPatch(typeof(Character), "RPC_Damage")]
    public static class UnhurtablePatch
    {
        /// <summary>
        /// Returning false skips the original RPC, so any character carrying Uter ignores damage.
        /// Everyone else takes damage as normal.
        /// </summary>
        static bool Prefix(Character __instance) => !__instance.GetComponent<Uter>();
    }

    /// <summary>
    /// The porter drives his own movement instead of the usual monster AI.
    /// </summary>
    [HarmonyPatch(typeof(MonsterAI), "UpdateAI")]
    public static class PorterMovementPatch
    {
        /// <summary>
        /// For the porter the original UpdateAI never runs, so __result has to be set here. Other
        /// monsters pass straight through.
        /// </summary>
        static bool Prefix(MonsterAI __instance, float dt, ref bool __result)
        {
            var uter = __instance.GetComponent<Uter>();
            if (!uter) return true;
            uter.DriveMovement(dt);
            __result = true;
            return false;
        }
    }
}
