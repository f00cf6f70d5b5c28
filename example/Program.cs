// Plays the host's part, the plug-in loader's and the game's, with the rested total and elapsed
// seconds given as the two arguments.
using System;
using System.Globalization;
using System.Reflection;
using DALLAVEL.Valheim.SaveRested;
using HarmonyLib;

// Saves a local player carrying ObjectDB's Rested effect, with the total and elapsed seconds taken
// from the arguments. It then loads that package into a new local player, spawns it and runs three
// updates. Finally it prints the effect that was restored and what is left in m_customData, and
// unloads the plug-in.
var plugin = new SaveRestedPlugin();
plugin.Awake();

StatusEffect rested = ObjectDB.instance.GetStatusEffect(SEMan.s_statusEffectRested);
rested.m_ttl = float.Parse(args[0], CultureInfo.InvariantCulture);
Traverse.Create(rested).Field("m_time").SetValue(float.Parse(args[1], CultureInfo.InvariantCulture));
var package = new Package();
Player saved = Player.m_localPlayer = new Player();
saved.GetSEMan().AddStatusEffect(rested, resetTime: false);
saved.Save(package);
Console.WriteLine($"Saved m_customData: {string.Join(", ", saved.m_customData)}");

Player loaded = Player.m_localPlayer = new Player();
loaded.Load(package);
loaded.OnSpawned();
// For a valid record, the tests expect the first update to restore the effect and the second to
// drop the record, so three updates leave m_customData empty.
for (int i = 0; i < 3; i++) loaded.Update();
StatusEffect restored = loaded.GetSEMan().GetStatusEffect(SEMan.s_statusEffectRested);
Console.WriteLine(restored == null ? "Restored rested effect: none"
    : FormattableString.Invariant($"Restored rested effect: total {restored.m_ttl}, elapsed {restored.GetDuration()}"));
Console.WriteLine($"Left in m_customData: {string.Join(", ", loaded.m_customData)}");

typeof(SaveRestedPlugin).GetMethod("OnDestroy", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(plugin, null);
