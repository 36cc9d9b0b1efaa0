// The host's part, and no more: starts the stand-in world, loads the mod as BepInEx would, and
// reads what the player types, a line at a time (see README.md).
using System;
using System.Globalization;
using System.Linq;
using BepInEx.Bootstrap;
using Jotunn.Managers;
using UnityEngine;
using UterPorter;

public static class Host
{
    public static void Main()
    {
        Start();
        for (string line; (line = System.Console.ReadLine()) != null;) Do(line);
        Finish();
    }

    /// <summary>The player on the ground at x 0, z 0, with no bed or gravestone; then the mod.</summary>
    public static void Start()
    {
        World.Start(0f, 0f);
        Chainloader.LoadPlugins(typeof(Plugin).Assembly);
        CreatureManager.RaiseVanillaCreaturesAvailable();
    }

    public static void Do(string line)
    {
        var player = Player.m_localPlayer;
        var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        float Number(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
        switch (words.FirstOrDefault())
        {
            case "/at":
                player.transform.position = World.Ground(Number(1), Number(2));
                break;
            case "/bed":
                Game.instance.GetPlayerProfile().SetCustomSpawnPoint(World.Ground(Number(1), Number(2)));
                break;
            case "/grave":
                World.Tombstone(World.Ground(Number(1), Number(2)), player.GetPlayerID());
                break;
            case "/key":
                Input.Press(Enum.Parse<KeyCode>(words[1], true));
                break;
            case "/jump":
                ZInput.Press("Jump");
                break;
            case "/hit":
                // The porter when he is out, else the player.
                var target = Uter.All.Select(u => u.GetComponent<Character>()).FirstOrDefault() ?? player;
                target.Damage(new HitData { m_damage = Number(1) });
                Print($"{target.m_name}'s health: {target.m_health}");
                break;
            case "/wait":
                Engine.Run(Number(1));
                PrintWhere();
                break;
            default:
                Chat.instance.SendText(Talker.Type.Normal, line);
                break;
        }
    }

    /// <summary>Game time passes until no porter is out, 10 minutes at most.</summary>
    public static void Finish()
    {
        for (float end = Time.time + 600f; Uter.All.Count > 0 && Time.time < end;) Engine.Frame();
        PrintWhere();
    }

    static void PrintWhere()
    {
        var p = Player.m_localPlayer.transform.position;
        Print($"You stand at x {p.x:0.0}, z {p.z:0.0} ({Time.time:0.0} s)");
    }

    static void Print(FormattableString text) => System.Console.WriteLine(FormattableString.Invariant(text));
}
