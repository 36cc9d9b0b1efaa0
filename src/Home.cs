/*
 * Stores and reads a per-player, per-world home point for the ride home. SetHere writes the
 * player's position as text into the player's custom data, Clear removes it, and TryGet reads it
 * back, falling back to the profile's custom spawn point when nothing usable is stored.
 */
using System.Globalization;
using UnityEngine;

namespace UterPorter
{
    /// <summary>
    /// Where "take me home" leads: a spot you've nominated, otherwise your bed spawn point.
    /// </summary>
    public static class Home
    {
        /// <summary>
        /// The world UID gives each world its own home; with no network instance, every world
        /// shares the key ending in "0".
        /// </summary>
        private static string Key => "uter_home_" + (ZNet.instance ? ZNet.instance.GetWorldUID().ToString() : "0");

        public static bool TryGet(Player player, out Vector3 home)
        {
            home = Vector3.zero;
            if (player && player.m_customData.TryGetValue(Key, out string raw))
            {
                var parts = raw.Split('|');
                var inv = CultureInfo.InvariantCulture;
                // Text that is not exactly three parseable floats is ignored but not removed, and
                // the lookup falls through to the bed.
                if (parts.Length == 3
                    && float.TryParse(parts[0], NumberStyles.Float, inv, out float x)
                    && float.TryParse(parts[1], NumberStyles.Float, inv, out float y)
                    && float.TryParse(parts[2], NumberStyles.Float, inv, out float z))
                {
                    home = new Vector3(x, y, z);
                    return true;
                }
            }

            var profile = Game.instance ? Game.instance.GetPlayerProfile() : null;
            if (profile != null && profile.HaveCustomSpawnPoint())
            {
                home = profile.GetCustomSpawnPoint();
                return true;
            }
            return false;
        }

        public static void SetHere(Player player)
        {
            Vector3 p = player.transform.position;
            var inv = CultureInfo.InvariantCulture;
            // The round-trip format, invariant culture and '|' keep this parseable by TryGet in
            // any locale, e.g. (1.5, 32, -7.25) is stored as "1.5|32|-7.25".
            player.m_customData[Key] = p.x.ToString("R", inv) + "|" + p.y.ToString("R", inv) + "|" + p.z.ToString("R", inv);
        }

        public static void Clear(Player player) => player.m_customData.Remove(Key);
    }
}
