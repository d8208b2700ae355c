/*
 * Tests, on a fresh engine world, the handler's play-count bookkeeping against a JSON count file
 * and its local fallback when results cannot reach a server. Both tests first write the same count
 * JSON, then inspect the files the handler leaves behind, parsed with MHJsonParser.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Json;
using System.Threading;
using UnityEngine;
using Xunit;

public class PlayCountTests : WorldTest
{
    /// <summary>
    /// Each test overwrites this file with Count first, so every run starts at playCount 10 and
    /// gpcIndex 3.
    /// </summary>
    const string CountFile = @"C:\FentaDor\FentaDor\Launcher\Output\69302b7568.qsx";
    const string Count = "{\"playCount\":10,\"gpcIndex\":3,\"pcbNO\":\"PCB1\",\"user\":\"u1\",\"serial\":\"S1\"}";
    static MHJsonParser P => MHJsonParser.Instance;
    static JsonObject Json(string path) => P.parse(File.ReadAllText(path));

    // 16: ReadCount reads the launcher's file; WriteCount lowers the count and raises gpcIndex there; ReadPcbNo stores the pcb number
    [Fact]
    public void PlayCountReadAndWritten()
    {
        File.WriteAllText(CountFile, Count);
        var h = HttpHandler.Instance;
        h.ReadCount();
        Assert.Equal(10, h.playCount);
        h.WriteCount(2);
        h.ReadPcbNo("PCB2");

        var f = Json(CountFile);
        // WriteCount(2) takes playCount from 10 to 8 and gpcIndex from 3 to 4, so both memory and
        // file are checked together.
        Assert.Equal((8, 8, 4, "PCB2", "u1"), (h.playCount, P.GetIntegerValue(f, "playCount"), P.GetIntegerValue(f, "gpcIndex"),
            P.GetStringValue(f, "pcbNO"), P.GetStringValue(f, "user")));
    }

    // 16: with no server the answers are "err": game and counting data are kept locally, and the next run's ReadLocalData finds them
    [Fact]
    public void GameDataKeptLocallyWhenServerFails()
    {
        const string Local = @"C:\FentaDor\FentaDor\Launcher\Output\Captsq\7.gvj";
        File.WriteAllText(CountFile, Count);
        // Gives the length of the named array in the local file, or 0 when the file or key is
        // absent.
        Func<string, int> kept = key => File.Exists(Local) ? ((JsonCollection)P.GetJsonObject(Json(Local), key))?.Count ?? 0 : 0;
        for (int run = 1; run <= 2; run++)
        {
            var h = HttpHandler.Instance;
            h.ReadCount();
            h.ReadLocalData("7");
            var shots = new BetterList<float[]>();
            shots.Add(new[] { 1.5f, 2f });
            // A per-iteration copy, so the posted lambda sees this run's number rather than the
            // shared loop variable.
            int n = run;
            EngineHost.Post(() => h.SendDataServer("G101", 90 + n, 30, n, shots));
            var clock = Stopwatch.StartNew();
            // Steps the engine until both arrays hold at least run entries, failing after 20 real
            // seconds.
            while (kept("gd") < run || kept("ca") < run)
            {
                Assert.True(clock.Elapsed.TotalSeconds < 20, "no answer from GPHttp");
                EngineHost.Step(0.05f);
                Thread.Sleep(10);
            }
            // Destroying the handler and clearing the flag makes the next Instance a new handler,
            // which must reload run one's entries from the file.
            UnityEngine.Object.Destroy(h.gameObject);
            EngineHost.Step(0.05f);
            Singleton<HttpHandler>._bCreateSingleton = false;
        }

        var local = Json(Local);
        var gd = (JsonCollection)P.GetJsonObject(local, "gd");
        var ca = (JsonCollection)P.GetJsonObject(local, "ca");
        Assert.Equal((2, 2), (gd.Count, ca.Count));
        // Scores are 90 + run, so 91 then 92.
        Assert.Equal((91, 92, "u1", "PCB1"), (P.GetIntegerValue(gd[0], "gamescore"), P.GetIntegerValue(gd[1], "gamescore"),
            P.GetStringValue(gd[1], "user"), P.GetStringValue(gd[1], "pcb")));
        Assert.Equal("[1.5,2]", P.GetArrayValue(P.GetJsonObject(gd[0], "data"), 0));
        Assert.Equal((1, 2), (P.GetIntegerValue(ca[0], "counting"), P.GetIntegerValue(ca[1], "counting")));
        Assert.Null(P.GetJsonObject(ca[0], "gamescore"));
    }
}
