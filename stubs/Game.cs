// Stand-in for the game's classes that Patch_Player uses: only the members it calls. A player's
// status effects are found by name hash; Save and Load carry m_customData through a plain Package.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

/// <summary>
/// Keeps status effects in lists searched by name hash, gives ObjectDB one Rested effect, and
/// copies m_customData between Player and Package on Save and Load.
/// </summary>
public class StatusEffect
{
    public string m_name;
    public float m_ttl;
    internal float m_time;

    public float GetDuration() => m_time;
}

public class SE_Rested : StatusEffect { }

public class SEMan
{
    public static int s_statusEffectRested = "Rested".GetHashCode();

    readonly List<StatusEffect> m_statusEffects = new();

    public StatusEffect GetStatusEffect(int nameHash) => m_statusEffects.Find(effect => effect.m_name.GetHashCode() == nameHash);

    public void AddStatusEffect(StatusEffect statusEffect, bool resetTime)
    {
        if (resetTime) statusEffect.m_time = 0f;
        m_statusEffects.Add(statusEffect);
    }
}

public class ObjectDB
{
    public static ObjectDB instance = new();

    readonly SEMan m_StatusEffects = new();

    public ObjectDB() => m_StatusEffects.AddStatusEffect(new SE_Rested { m_name = "Rested" }, resetTime: true);

    public StatusEffect GetStatusEffect(int nameHash) => m_StatusEffects.GetStatusEffect(nameHash);
}

public class Package
{
    public Dictionary<string, string> m_customData = new();
}

public class Player
{
    public static Player m_localPlayer;

    public Dictionary<string, string> m_customData = new();
    readonly SEMan m_seman = new();

    public SEMan GetSEMan() => m_seman;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Save(Package pkg) => pkg.m_customData = new(m_customData);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Load(Package pkg) => m_customData = new(pkg.m_customData);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSpawned() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update() { }
}
