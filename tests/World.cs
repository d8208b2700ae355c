using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test gets a fresh engine world, fresh game singletons and statics, and its own working folder
/// (the scripts write Windows-style relative paths there, never into the repository).
/// </summary>
public abstract class WorldTest : IDisposable
{
    protected readonly string Dir;

    protected WorldTest()
    {
        // Must run before the singleton fields are cleared below, or the previous test's serial
        // instance can no longer be found and its reader thread keeps spinning.
        ReleaseSerial();
        EngineHost.Reset();
        foreach (var t in typeof(Game_Mgr).Assembly.GetTypes())
        {
            var b = t.BaseType;
            if (b == null || !b.IsGenericType) continue;
            var g = b.GetGenericTypeDefinition();
            if (g != typeof(Singleton<>) && g != typeof(SingletonA<>)) continue;
            // Only _instance is required; _bCreateSingleton is reset only on bases that declare
            // it.
            b.GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            b.GetField("_bCreateSingleton")?.SetValue(null, false);
        }
        // Actions queued by the previous test would otherwise run in this test's first frames.
        var queue = typeof(MainThreadDispatcher).GetField("actionQueue", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        queue.GetType().GetMethod("Clear").Invoke(queue, null);
        Define.eNowGameState = Define.eNewGameState = Define.GAMESTATE.GAMESTATE_NONE;
        Define.bSlide = Define.bStopSlide = Define.bDialog_Start = Define.bBtnReadyActive = Define.bTargetSet = Define.bUISound = false;
        Define.bStopTimer = Define.bBtnRetry = false;
        Define.shooterData = null;
        Define.ShooterList_0_5m.Clear();
        Define.BulletList.Clear();
        Define.TargetBulletList.Clear();
        MHSerialInterface.bIsSeriaPort = false;
        MHSerialInterface.strMachineID = MHSerialInterface.userID = "";
        MHSerialMsgSensor.temp = 0;
        MHSerialMsgSensor.nDevVer = 0;

        Dir = Path.Combine(Path.GetTempPath(), "cabinet-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Dir);
        // The scripts' relative paths resolve against the current directory, so they land in this
        // test's folder.
        Directory.SetCurrentDirectory(Dir);
        Application.dataPath = Dir + "/Game/Cabinet_Data";
        Application.persistentDataPath = Dir + "/files";
    }

    /// <summary>Runs frames of the given length until the condition holds (or fails after maxSeconds of game time).</summary>
    protected static void StepUntil(Func<bool> done, float maxSeconds = 10f, float step = 0.05f)
    {
        for (float t = 0; !done(); t += step)
        {
            // Checked before each frame: with the defaults that allows about 200 frames of 0.05
            // seconds.
            Assert.True(t < maxSeconds, "condition not met in time");
            EngineHost.Step(step);
        }
    }

    protected static void Steps(float seconds, float step = 0.05f)
    {
        for (float t = 0; t < seconds; t += step) EngineHost.Step(step);
    }

    /// <summary>MHSerial's reader thread spins until released: release it before the world is thrown away.</summary>
    static void ReleaseSerial()
    {
        var serial = (MHSerialInterface)typeof(Singleton<MHSerialInterface>).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        // The cast compares the reference itself, bypassing any overloaded == on the type.
        if ((object)serial != null) serial.Release();
    }

    public void Dispose()
    {
        ReleaseSerial();
        MHLogManager.Destroy();
        // Leave the folder first so it isn't the current directory while being deleted.
        Directory.SetCurrentDirectory(Path.GetTempPath());
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }
}
