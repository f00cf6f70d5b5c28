/*
 * Keeps the local player's Rested status effect across a save and reload by storing its remaining
 * state in the player's custom data. Before Player.Save, the effect's m_ttl and GetDuration() are
 * written as an invariant "ttl,duration" string, or the entry is removed when no effect is active.
 * Load resets the restore counters and OnSpawned arms them. The first two Update calls after
 * spawning then rebuild the effect from the string and remove the entry.
 */
namespace DALLAVEL.Valheim.SaveRested
{
    using System;
    using System.Globalization;
    using HarmonyLib;
    using UnityEngine;

    [HarmonyPatch]
    public static class Patch_Player
    {

        /// <summary>
        /// Custom data key for the saved rested values; Save_Prefix writes it and the second
        /// restoring Update pass removes it.
        /// </summary>
        public const string RESTED_KEY = "Save Rested";
        /// <summary>
        /// Set by OnSpawned and cleared by Load, so restoring waits until the player has spawned.
        /// </summary>
        static bool spawned = false;
        /// <summary>
        /// Counts restoring Update passes since the last load or spawn; restoring stops once it
        /// exceeds 1, which allows two attempts.
        /// </summary>
        static int updated = 0;

        [HarmonyPatch(typeof(Player), nameof(Player.Save)), HarmonyPrefix]
        public static void Save_Prefix(Player __instance)
        {

            if(!SaveRestedPlugin.Enabled.Value) return;
            if(__instance != Player.m_localPlayer) return;

            SaveRestedPlugin.UnityDebugLog(RESTED_KEY);

            SE_Rested rested = __instance.GetSEMan().GetStatusEffect(SEMan.s_statusEffectRested) as SE_Rested;
            // With no effect, or one with no time left, there is nothing to keep, so any stale
            // entry from an earlier save is dropped.
            if(rested == null || rested.m_ttl <= 0f) {
                if(__instance.m_customData.Remove(RESTED_KEY)) SaveRestedPlugin.UnityDebugLog("Save Rested: Clear");
                return;
            }

            // Invariant formatting keeps '.' as the decimal separator, so the ',' split and
            // invariant parse in Update_Prefix read it back, for example "1200,300".
            string value = FormattableString.Invariant($"{rested.m_ttl},{rested.GetDuration()}");
            SaveRestedPlugin.UnityDebugLog($"Save Rested: {value}");
            __instance.m_customData[RESTED_KEY] = value;
        }

        [HarmonyPatch(typeof(Player), nameof(Player.Load)), HarmonyPostfix]
        public static void Load_Postfix(Player __instance)
        {
          SaveRestedPlugin.UnityDebugLog("Rested Restoring: Load");

          spawned = false;
          updated = 0;

          if(__instance.m_customData.TryGetValue(RESTED_KEY, out string value)) SaveRestedPlugin.UnityDebugLog($"Rested Restoring: Loaded {value}");
        }

        [HarmonyPatch(typeof(Player), nameof(Player.OnSpawned)), HarmonyPostfix]
        public static void OnSpawned_Postfix(Player __instance)
        {
          SaveRestedPlugin.UnityDebugLog("Rested Restoring: Spawn");

          spawned = true;
          updated = 0;
        }

        [HarmonyPatch(typeof(Player), nameof(Player.Update)), HarmonyPrefix]
        public static void Update_Prefix(Player __instance) {

          // Only the local player is handled, only after spawn, and only while fewer than two
          // passes have run; the counter advances even when the mod is disabled.
          if(!(__instance == Player.m_localPlayer && updated <= 1) || !spawned) return;
          updated++;

          if(!SaveRestedPlugin.Enabled.Value) return;

          SaveRestedPlugin.UnityDebugLog("Rested Restoring");

          if(!__instance.m_customData.TryGetValue(RESTED_KEY, out string data) || string.IsNullOrEmpty(data)) return;

          SaveRestedPlugin.UnityDebugLog($"Rested Restoring: Loaded {data}");

          var parts = data.Split(',');

          float ttl = 0f, time = 0f;
          bool error = false;

          if(parts.Length == 2) {
            if(!float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out ttl)) error = true;
            if(!float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out time)) error = true;
          } else error = true;

          if(error) {
            SaveRestedPlugin.UnityDebugLog("Rested Restoring: Bad Data");
            return;
          }

          SaveRestedPlugin.UnityDebugLog($"Rested Restoring: TTL {ttl}");
          SaveRestedPlugin.UnityDebugLog($"Rested Restoring: Time {time}");

          // Rejects non-positive values and a time at or beyond the ttl; for example "1200,300"
          // passes, while "300,1200" is skipped.
          if(ttl <= 0 || time <= 0 || time >= ttl) return;

          SEMan manager = __instance.GetSEMan();
          SE_Rested rested = manager.GetStatusEffect(SEMan.s_statusEffectRested) as SE_Rested;
          bool add = rested == null;
          if(add) {
              // Without an active effect, the ObjectDB template is used, given the saved values,
              // and added with resetTime false so the written m_time is kept.
              rested = ObjectDB.instance.GetStatusEffect(SEMan.s_statusEffectRested) as SE_Rested;
          }
          rested.m_ttl = ttl;
          // m_time is written through Traverse's reflection access.
          Traverse.Create(rested).Field("m_time").SetValue(time);
          if(add) {
              manager.AddStatusEffect(rested, resetTime: false);
              SaveRestedPlugin.UnityDebugLog("Rested Restoring: Added");
          }

          // The key is removed only on the second pass, so restoring can run once more before the
          // saved data is gone.
          if(updated == 2 && __instance.m_customData.Remove(RESTED_KEY)) SaveRestedPlugin.UnityDebugLog("Save Rested: Clear");
        }

    }
}
