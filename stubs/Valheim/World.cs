// Stand-in only, the host's part: starts the world that the game would load, with its singletons,
// the vanilla "Dverger" prefab and the local player on the ground.
using UnityEngine;

public static class World
{
    public static Player Start(float x, float z, long worldUid = 1L)
    {
        Engine.Reset();
        var main = new GameObject("_GameMain");
        ZNet.instance = main.AddComponent<ZNet>();
        ZNet.instance.m_worldUID = worldUid;
        ZNetScene.instance = main.AddComponent<ZNetScene>();
        ZoneSystem.instance = main.AddComponent<ZoneSystem>();
        Game.instance = main.AddComponent<Game>();
        Chat.instance = main.AddComponent<Chat>();
        MessageHud.instance = main.AddComponent<MessageHud>();
        ZDOMan.instance = new ZDOMan();
        WorldGenerator.instance = new WorldGenerator();

        var dverger = new GameObject("Dverger");
        dverger.SetActive(false);
        dverger.AddComponent<ZNetView>();
        var character = dverger.AddComponent<Character>();
        character.m_name = "Dvergr";
        character.m_faction = Character.Faction.Dverger;
        dverger.AddComponent<MonsterAI>();
        dverger.AddComponent<CharacterDrop>();
        dverger.AddComponent<Rigidbody>();
        ZNetScene.instance.m_prefabs.Add(dverger);

        Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
        Player.m_localPlayer.m_name = "Viking";
        Player.m_localPlayer.transform.position = Ground(x, z);
        return Player.m_localPlayer;
    }

    public static Vector3 Ground(float x, float z) => new Vector3(x, WorldGenerator.Ground(x, z), z);

    /// <summary>A gravestone: a ZDO of prefab "Player_tombstone" owned by the dead player.</summary>
    public static ZDO Tombstone(Vector3 position, long owner)
    {
        var zdo = ZDOMan.instance.CreateNewZDO(position, "Player_tombstone");
        zdo.Set("owner", owner);
        return zdo;
    }
}
