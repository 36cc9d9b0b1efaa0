// A small working replacement of the Jotunn library: custom creatures cloned from the game's
// vanilla prefabs and registered with the game's prefabs. RaiseVanillaCreaturesAvailable is the
// host's part: the game calls it once its vanilla prefabs exist.
using System;
using UnityEngine;

namespace Jotunn
{
    public class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { NotEnforced }

    public enum VersionStrictness { None }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        // One peer plays the stand-in world, so there is no one to check compatibility with.
        public NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion)
        {
        }
    }
}

namespace Jotunn.Configs
{
    public class CreatureConfig
    {
        public string Name { get; set; }
        public Character.Faction Faction { get; set; }
    }
}

namespace Jotunn.Entities
{
    public class CustomCreature
    {
        public GameObject Prefab { get; }

        /// <summary>An inactive clone of the vanilla prefab, so it doesn't wake, named name.</summary>
        public CustomCreature(string name, string basePrefabName, Configs.CreatureConfig creatureConfig)
        {
            Prefab = UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab(basePrefabName));
            Prefab.name = name;
            var character = Prefab.GetComponent<Character>();
            character.m_name = creatureConfig.Name;
            character.m_faction = creatureConfig.Faction;
        }
    }
}

namespace Jotunn.Managers
{
    public class CreatureManager
    {
        public static CreatureManager Instance { get; } = new CreatureManager();
        public static event Action OnVanillaCreaturesAvailable;

        public static void RaiseVanillaCreaturesAvailable() => OnVanillaCreaturesAvailable?.Invoke();

        /// <summary>Registers the creature's prefab with the game's.</summary>
        public bool AddCreature(Entities.CustomCreature customCreature)
        {
            ZNetScene.instance.m_prefabs.Add(customCreature.Prefab);
            return true;
        }
    }

    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new PrefabManager();

        public GameObject GetPrefab(string name) => ZNetScene.instance.GetPrefab(name);
    }
}
