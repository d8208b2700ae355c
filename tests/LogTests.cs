using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Xunit;

public class LogTests : WorldTest
{
    /// <summary>
    /// MHLogManager's log file. SensorTests.SavedLog reads the same path, so both classes see one
    /// log.
    /// </summary>
    const string LogFile = "C:/Fentador/Fentador/Launcher/Output/444F4E4F54455241534554484546494C452E.bin";

    // MHLogManager's counters are internal: called as MHSerialInterface calls them
    static object Log(string name, params object[] args) =>
        typeof(MHLogManager).GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Invoke(null, args);

    /// <summary>
    /// Saved ends the manager first, so the file read back holds everything added since LoadLog.
    /// </summary>
    static JObject Saved()
    {
        MHLogManager.Destroy();
        return JObject.Parse(LibAES256.Instance.Read(LogFile));
    }

    // 14: detections, errors and messages are counted, saved encrypted and found again by LoadLog
    [Fact]
    public void LogCountsSavedAndLoaded()
    {
        MHLogManager.LoadLog();
        Log("AddDetection");
        Log("AddDetection");
        Log("AddError");
        Log("AddLog", "{\"T\":[1,2,3,4]}");
        MHLogManager.Destroy();
        // The key name never shows in plain text, because the file is written encrypted.
        Assert.DoesNotContain("detection", File.ReadAllText(LogFile));

        // Loading again after Destroy is what proves the counts survive a restart.
        MHLogManager.LoadLog();
        Assert.Equal(2, Log("GetDetection"));
        Assert.Equal(1, Log("GetError"));
        Log("AddLog", "second");
        // The earlier message is kept and the new one goes after it.
        Assert.Equal(new[] { "{\"T\":[1,2,3,4]}", "second" }, Saved()["log"].Select(t => (string)t));
    }

    // 14: the oldest message goes only once more than 5000 are kept, so the log holds at most 5001; a broken file starts afresh
    [Fact]
    public void LogBoundAndBrokenFile()
    {
        // Starts with exactly 5000 messages, which is the bound, so the next two adds show when
        // trimming begins.
        Encrypted.Write(LogFile, new JObject { ["detection"] = 7, ["error"] = 0, ["etc"] = 0,
            ["log"] = new JArray(Enumerable.Range(0, 5000).Select(i => "m" + i)) }.ToString());
        MHLogManager.LoadLog();
        Log("AddLog", "a");
        var log = (JArray)Saved()["log"];
        // 5000 + 1 = 5001 kept, and m0 is still first: nothing is dropped at 5001.
        Assert.Equal((5001, "m0"), (log.Count, (string)log[0]));
        Log("AddLog", "b");
        log = (JArray)Saved()["log"];
        // The next add drops m0, so the count stays 5001 and "b" is last at index 5000.
        Assert.Equal((5001, "m1", "b"), (log.Count, (string)log[0], (string)log[5000]));

        // Plain text cannot be decrypted, so LoadLog starts with zero counts and an empty log.
        File.WriteAllText(LogFile, "broken");
        MHLogManager.LoadLog();
        Assert.Equal(0, Log("GetDetection"));
        Assert.Empty(Saved()["log"]);
    }
}
