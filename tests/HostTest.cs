using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UterPorter;
using Xunit;

// The stand-in world and the mod's settings are static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the stand-in world and loads the mod as the example's host does, with the settings
    /// given in the config file; the player types what a test says.
    /// </summary>
    public abstract class HostTest : IDisposable
    {
        static readonly string ConfigFile = Path.Combine(Paths.ConfigPath, Plugin.PluginGuid + ".cfg");

        protected static Player Me => Player.m_localPlayer;
        protected static List<string> Shown => MessageHud.instance.m_shown;
        protected static Uter Porter => Uter.All.Single();

        /// <summary>Returns what loading printed.</summary>
        protected static string Start(string config = "")
        {
            Directory.CreateDirectory(Paths.ConfigPath);
            File.WriteAllText(ConfigFile, config);
            return Printed(Host.Start);
        }

        protected static void Type(params string[] lines)
        {
            foreach (var line in lines) Host.Do(line);
        }

        /// <summary>What the host prints meanwhile: chat, HUD and log lines.</summary>
        protected static string Printed(Action act)
        {
            var stdout = System.Console.Out;
            var printed = new StringWriter();
            System.Console.SetOut(printed);
            try
            {
                act();
            }
            finally
            {
                System.Console.SetOut(stdout);
            }
            return printed.ToString();
        }

        /// <summary>Whether he said one of these lines, as spoken by a porter of that name.</summary>
        protected static bool Said(string[] lines, string name = "Uter") =>
            Shown.Any(m => lines.Any(l => m == name + ": " + l.Replace("{name}", name)));

        protected static void AssertStandsNear(float x, float z, float within = 8f) =>
            Assert.True(Vector3.Distance(Me.transform.position, World.Ground(x, z)) < within, "the player stands at " + Me.transform.position);

        public void Dispose()
        {
            new Harmony(Plugin.PluginGuid).UnpatchAll(Plugin.PluginGuid);
            File.Delete(ConfigFile);
        }
    }
}
