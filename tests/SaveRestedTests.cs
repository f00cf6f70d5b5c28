/*
 * Drives the plug-in's patches on the stub Player. Saving the local player while rested should
 * leave a "total,elapsed" record under Patch_Player.RESTED_KEY. Loading that record should bring
 * back ObjectDB's Rested effect on the first Update and drop the record on the next. Each test
 * starts with a fresh config and ObjectDB and ends by unloading the plug-in. Other tests cover the
 * Enabled setting, unpatching, stale records, and records that can't or shouldn't be restored.
 */
using System;
using System.IO;
using System.Reflection;
using DALLAVEL.Valheim.SaveRested;
using HarmonyLib;
using Xunit;

// One class, so Harmony's process-wide patches are never shared by tests running in parallel.
public class SaveRestedTests : IDisposable
{
    const string Key = Patch_Player.RESTED_KEY;
    static readonly int Rested = SEMan.s_statusEffectRested;
    readonly SaveRestedPlugin plugin;

    // Joins the plug-in as the loader does, in a fresh working directory and so a fresh config file.
    public SaveRestedTests()
    {
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
        // A new ObjectDB is needed because restoring changes the shared Rested instance's total
        // and elapsed times, which would otherwise carry into later tests.
        ObjectDB.instance = new ObjectDB();
        plugin = new SaveRestedPlugin();
        plugin.Awake();
    }

    // Unity calls the private OnDestroy on unload.
    public void Dispose() => typeof(SaveRestedPlugin).GetMethod("OnDestroy", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(plugin, null);

    static Package SaveWhileRested(Player player)
    {
        var rested = new SE_Rested { m_name = "Rested", m_ttl = 480f };
        // m_time is internal, so it is set through Traverse; the save should record these values
        // as "480,120.5".
        Traverse.Create(rested).Field("m_time").SetValue(120.5f);
        player.GetSEMan().AddStatusEffect(rested, resetTime: false);
        var package = new Package();
        player.Save(package);
        return package;
    }

    static Player Load(string record)
    {
        var package = new Package { m_customData = { [Key] = record } };
        Player player = Player.m_localPlayer = new Player();
        player.Load(package);
        player.OnSpawned();
        player.Update();
        return player;
    }

    [Fact]
    public void SaveRecordsTheLocalPlayersRestedTimesOnly()
    {
        Player.m_localPlayer = new Player();
        Assert.Equal("480,120.5", SaveWhileRested(Player.m_localPlayer).m_customData[Key]);
        // A player other than Player.m_localPlayer gets no record.
        Assert.Empty(SaveWhileRested(new Player()).m_customData);
    }

    [Fact]
    public void UpdatesRestoreTheEffectFromObjectDBAndTheSecondDropsTheRecord()
    {
        Player player = Load("480,120.5");
        StatusEffect rested = player.GetSEMan().GetStatusEffect(Rested);
        // The restored effect is the ObjectDB instance itself, not a copy.
        Assert.Same(ObjectDB.instance.GetStatusEffect(Rested), rested);
        Assert.Equal((480f, 120.5f), (rested.m_ttl, rested.GetDuration()));
        Assert.True(player.m_customData.ContainsKey(Key));
        player.Update();
        Assert.Empty(player.m_customData);
    }

    [Fact]
    public void DisabledInTheConfigFileStopsSavingAndRestoring()
    {
        SaveRestedPlugin.Enabled.Value = false;
        // The stub writes the file only when SaveOnConfigSet is true, so this check also shows
        // that it has been turned on.
        Assert.Contains("Enabled = False", File.ReadAllText("BepInEx/config/SaveRested.ModAuthor.cfg"));
        Assert.Empty(SaveWhileRested(Player.m_localPlayer = new Player()).m_customData);
        Assert.Null(Load("480,120.5").GetSEMan().GetStatusEffect(Rested));
    }

    [Fact]
    public void OnDestroyRemovesThePatches()
    {
        Dispose();
        Assert.Empty(SaveWhileRested(Player.m_localPlayer = new Player()).m_customData);
    }

    [Fact]
    public void SaveWithNoRestedEffectDropsAStaleRecord()
    {
        var package = new Package();
        Player player = Player.m_localPlayer = new Player();
        player.m_customData[Key] = "480,120.5";
        player.Save(package);
        Assert.Empty(package.m_customData);
    }

    /// <summary>
    /// "abc" has no comma, "480,x" has no number after the comma, and "480,480" has no time left,
    /// since its elapsed time equals the total.
    /// </summary>
    [Theory]
    [InlineData("abc")]
    [InlineData("480,x")]
    [InlineData("480,480")]
    public void MalformedOrUsedUpRecordsRestoreNothing(string record) =>
        Assert.Null(Load(record).GetSEMan().GetStatusEffect(Rested));
}
