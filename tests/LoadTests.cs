/*
 * Starts the plugin once and checks what loading leaves behind: the banner, the SpeedBoost
 * default, a registered porter prefab and a Harmony patch on Chat.SendText owned by the plugin.
 */
using HarmonyLib;
using Jotunn.Managers;
using UterPorter;
using Xunit;

namespace Tests
{
    public class LoadTests : HostTest
    {
        [Fact]
        public void LoadingRegistersAFriendlyDvergerPorterAndPatchesChat()
        {
            Assert.Contains("Uter the Porter 1.0.0 loaded", Start());
            Assert.Equal(1.3f, Plugin.SpeedBoost.Value);
            var prefab = PrefabManager.Instance.GetPrefab(Plugin.PrefabName);
            // Unity-style bool conversion, so this fails on a null or destroyed prefab.
            Assert.True(prefab);
            // The prefab is kept inactive, so it only serves as a template for spawned porters.
            Assert.False(prefab.activeSelf);
            var character = prefab.GetComponent<Character>();
            Assert.Equal("Uter", character.m_name);
            Assert.Equal(Character.Faction.Players, character.m_faction);
            Assert.Null(prefab.GetComponent<CharacterDrop>());
            Assert.False(prefab.GetComponent<MonsterAI>().m_enableHuntPlayer);
            Assert.NotNull(prefab.GetComponent<Uter>());
            // The patch is found by its owner id, so it must be applied under Plugin.PluginGuid.
            Assert.Contains(Plugin.PluginGuid, Harmony.GetPatchInfo(AccessTools.Method(typeof(Chat), "SendText")).Owners);
        }
    }
}
