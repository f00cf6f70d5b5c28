/*
 * Registers the plugin with BepInEx and binds the Enabled setting that the patches read. Awake
 * applies the Harmony patches from Patch_Player, and OnDestroy removes them again.
 */
namespace DALLAVEL.Valheim.SaveRested
{
    using BepInEx;
    using BepInEx.Configuration;
    using HarmonyLib;
    using System;
    using UnityEngine;

    [BepInPlugin("SaveRested.ModAuthor", "Save Rested", "0.2.0")]
    public class SaveRestedPlugin : BaseUnityPlugin
    {
        public const string logColor = "blue";

        private static Harmony _harmony;

        // Configs

        public static ConfigEntry<bool> Enabled;

        public static void UnityDebugLog(string message, UnityEngine.Object context = null)
        {
          // Every message is prefixed with the Harmony id, so _harmony must be set first; when a
          // context object is given, it is passed to Unity's log.
          if(context == null) Debug.Log($"{_harmony.Id} {message}"); else Debug.LogFormat($"{_harmony.Id} {message}", context);
        }


        public SaveRestedPlugin() {
            // Created in the constructor so the id is already available when Awake logs.
            _harmony = new Harmony("ModAuthor.Valheim.SaveRested");
        }

        public void Awake() {
            UnityDebugLog("Save Rested, Awake!");

            // Writes the config file whenever a setting changes.
            Config.SaveOnConfigSet = true;
            Enabled = Config.Bind("Rested", "Enabled", true, new ConfigDescription("Is the mod enabled?"));

            _harmony.CreateClassProcessor(typeof(Patch_Player)).Patch();
        }

        private void OnDestroy()
        {
            // Removes only the patches under this id, then drops the instance.
            _harmony?.UnpatchAll(_harmony.Id);
            _harmony = null;
        }
    }
}
