// Stand-in for the game's chat, HUD, menus, input and player profile. What a player would see is
// printed a line each. No menu is ever open. Talker, m_hasFocus,
// ZInput.Press and SetCustomSpawnPoint are the host's part.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Talker
{
    public enum Type { Normal }
}

public class Chat : MonoBehaviour
{
    public static Chat instance;
    public bool m_hasFocus;

    public bool HasFocus() => m_hasFocus;

    /// <summary>Sends the player's chat line.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SendText(Talker.Type type, string text) => System.Console.WriteLine("[chat] " + Player.m_localPlayer.m_name + ": " + text);

    /// <summary>Text over a character's head.</summary>
    public void SetNpcText(GameObject talker, Vector3 offset, float cullDistance, float ttl, string topic, string text, bool large)
        => System.Console.WriteLine("[over " + talker.name + "] " + text);
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }

    public static MessageHud instance;
    /// <summary>Every message shown, in order, for tests to read.</summary>
    public readonly List<string> m_shown = new List<string>();

    public void ShowMessage(MessageType type, string text)
    {
        m_shown.Add(text);
        System.Console.WriteLine(text);
    }
}

public static class Console
{
    public static bool IsVisible() => false;
}

public static class InventoryGui
{
    public static bool IsVisible() => false;
}

public static class Menu
{
    public static bool IsVisible() => false;
}

public static class TextInput
{
    public static bool IsVisible() => false;
}

public static class Minimap
{
    public static bool IsOpen() => false;
}

public static class StoreGui
{
    public static bool IsVisible() => false;
}

public static class ZInput
{
    static readonly Dictionary<string, int> s_pressed = new Dictionary<string, int>();

    /// <summary>The button is down for the next frame only.</summary>
    public static void Press(string name) => s_pressed[name] = Time.frameCount + 1;

    public static bool GetButtonDown(string name) => s_pressed.TryGetValue(name, out int frame) && frame == Time.frameCount;
}

public class Game : MonoBehaviour
{
    public static Game instance;
    readonly PlayerProfile _profile = new PlayerProfile();

    public PlayerProfile GetPlayerProfile() => _profile;
}

/// <summary>The bed the player last slept in is their custom spawn point.</summary>
public class PlayerProfile
{
    Vector3? _spawn;

    public bool HaveCustomSpawnPoint() => _spawn.HasValue;
    public Vector3 GetCustomSpawnPoint() => _spawn ?? Vector3.zero;
    public void SetCustomSpawnPoint(Vector3 point) => _spawn = point;
}
