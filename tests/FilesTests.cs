using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>Writes a file as the launcher does: encrypted with the project's LibAES256.</summary>
static class Encrypted
{
    public static void Write(string path, string json)
    {
        string dir = Path.GetDirectoryName(path);
        // A bare file name has no directory part, and CreateDirectory throws on an empty path.
        if (dir != "") Directory.CreateDirectory(dir);
        LibAES256.Instance.Write(path, json);
    }
}

public class FilesTests : WorldTest
{
    static MHJsonParser P => MHJsonParser.Instance;

    // 13: MHFileManager writes a JsonObject encrypted and reads it back through LibAES256 and MHJsonParser
    [Fact]
    public void WritesJsonEncryptedAndReadsItBack()
    {
        var json = MHJsonParser.Instance.parse("{\"level\":[1,2,3],\"name\":\"한글\"}");
        MHFileManager.Write("Output/game101", json);

        string path = MHFileManager.PathForDocumentsFile("Output/game101");
        Assert.Equal(Path.Combine(Dir, "Output/game101"), path);
        // The file on disk is ciphertext, so a plain key name must not show in it.
        Assert.DoesNotContain("level", File.ReadAllText(path));

        var back = MHJsonParser.Instance.parse(MHFileManager.Read(path));
        Assert.Equal("한글", MHJsonParser.Instance.GetStringValue(back, "name"));
        // Array elements come back as strings, numbers included.
        Assert.Equal("2", MHJsonParser.Instance.GetArrayValue(MHJsonParser.Instance.GetJsonObject(back, "level"), 1));
    }

    // 13: paths from Unity's data folder (exe beside <product>_Data) and, on Android, from the persistent folder's parent
    [Fact]
    public void DataPathsOnWindowsAndAndroid()
    {
        // The data path is the folder holding Cabinet.exe, with a trailing slash.
        Assert.Equal(Dir + "/Game/", MHFileManager.GetDataPath(1));
        Assert.Equal(Dir + "/Game/Cabinet.exe", MHFileManager.GetPathExe());
        // The launcher folder is resolved against Dir's grandparent, not Dir.
        Assert.Equal(Path.GetDirectoryName(Path.GetDirectoryName(Dir)) + "/Launcher", MHFileManager.GetPath("Launcher"));

        Application.platform = RuntimePlatform.Android;
        Assert.Equal(Path.Combine(Dir, "Output/level"), MHFileManager.PathForDocumentsFile("Output/level"));
        MHFileManager.CreateDirectory("Output");
        Assert.True(Directory.Exists(Dir + "/Output"));
    }

    // 13: write, read, find, move and delete helpers, with their refusals
    [Fact]
    public void FileHelpers()
    {
        string sub = Dir + "/sub";
        MHFileManager.WriteFile(Dir, "sub", "a.txt", "안녕");
        Assert.Equal("안녕", MHFileManager.ReadFileToString(Dir, "sub", "a.txt"));
        Assert.True(MHFileManager.IsFile(sub, "a.txt") && MHFileManager.IsDirectory(Dir, "sub") && MHFileManager.IsFiles(Dir));
        // A missing file gives null rather than throwing.
        Assert.Null(MHFileManager.ReadFile(sub, "none"));

        MHFileManager.WriteFile(sub, "Game.exe", new byte[] { 1, 2 });
        Assert.Equal(sub + "/Game.exe", MHFileManager.FindExeFile(sub));
        Assert.Equal(sub + "/a.txt", MHFileManager.FindFile(sub, "a.txt"));

        Assert.True(MHFileManager.MoveFile(sub + "/a.txt", sub + "/b.txt"));
        // a.txt is gone after the first move, so a second move reports false.
        Assert.False(MHFileManager.MoveFile(sub + "/a.txt", sub + "/c.txt"));
        // Moving onto an existing file is refused rather than overwriting it.
        Assert.False(MHFileManager.MoveFile(sub + "/Game.exe", sub + "/b.txt"));
        Assert.True(MHFileManager.MoveDir(sub, Dir + "/moved"));

        MHFileManager.DeleteFile(Dir + "/moved/b.txt");
        Directory.CreateDirectory(Dir + "/moved/deep");
        // The deep subfolder goes too, but the folder itself stays until DeleteFolder.
        MHFileManager.DeleteFiles(Dir, "moved");
        Assert.True(MHFileManager.IsDirectory(Dir, "moved"));
        Assert.False(MHFileManager.IsFiles(Dir));
        MHFileManager.DeleteFolder(Dir, "moved");
        Assert.False(MHFileManager.IsDirectory(Dir, "moved"));
    }

    // 13: ReadLevel takes the bundled level on the first run and keeps it in Output/level, which later runs read
    [Fact]
    public void ReadLevelFromBundleThenOutput()
    {
        var level = MHFileManager.ReadLevel();
        Assert.Equal((5, "5"), (level.Count, P.GetArrayValue(level, 4)));
        // The first run keeps the bundle in Output/level, so the edit below is what the next call
        // reads.
        Assert.True(File.Exists(Dir + "/Output/level"));

        MHFileManager.Write("Output/level", P.parse("{\"level\":[7,8]}"));
        level = MHFileManager.ReadLevel();
        Assert.Equal((2, "8"), (level.Count, P.GetArrayValue(level, 1)));
    }

    // 13: ReadGameConfig: the Output file, else StreamingAssets copied to Output; a missing, broken or "0" one gives the bundle and CreateFile
    [Fact]
    public void GameConfigFallbacks()
    {
        Func<string> first = () => P.GetArrayValue(P.GetJsonObject(MHFileManager.ReadGameConfig("level"), "level"), 0);
        Encrypted.Write(Application.dataPath + "/StreamingAssets/level", "{\"level\":[9]}");
        Assert.Equal("9", first());
        // A file was found, so CreateFile stays false.
        Assert.False(MHFileManager.CreateFile);
        Assert.True(File.Exists(Dir + "/Output/level"));

        // A broken Output file gives the bundle, whose first level is 1, not StreamingAssets,
        // which still holds 9.
        File.WriteAllText(Dir + "/Output/level", "broken");
        Assert.Equal("1", first());
        Assert.True(MHFileManager.CreateFile);

        // Well-encrypted content of "0" counts as broken too.
        Encrypted.Write(Dir + "/Output/level", "0");
        Assert.Equal("1", first());
        Assert.True(MHFileManager.CreateFile);
    }

    // 13: LoadATS: Output/ats.bin, else the launcher's file, else the bundled default; a broken file is removed
    [Fact]
    public void LoadAtsWithFallbacks()
    {
        Func<string> user = () => P.GetStringValue(MHFileManager.LoadATS(), "UserID");
        Assert.Equal("player1", user());
        // With no file on disk, the bundled default is used and CreateFile is set.
        Assert.True(MHFileManager.CreateFile);

        Encrypted.Write(@"C:\FentaDor\FentaDor\Launcher\Output\ats.bin", "{\"UserID\":\"kim\"}");
        Assert.Equal("kim", user());
        Assert.False(MHFileManager.CreateFile);
        // Output/ats.bin takes precedence over the launcher's file.
        Encrypted.Write(Dir + "/Output/ats.bin", "{\"UserID\":\"lee\"}");
        Assert.Equal("lee", user());

        // A broken Output file falls back to the bundled default, not to the launcher's "kim", and
        // is deleted.
        File.WriteAllText(Dir + "/Output/ats.bin", "broken");
        Assert.Equal("player1", user());
        Assert.True(MHFileManager.CreateFile);
        Assert.False(File.Exists(Dir + "/Output/ats.bin"));
    }

    // 13: ProcessCheck finds a running process by (part of) its name
    [Fact]
    public void ProcessCheckFindsRunningProcess()
    {
        Assert.True(MHFileManager.ProcessCheck(Process.GetCurrentProcess().ProcessName));
        // A fresh GUID name cannot match any running process.
        Assert.False(MHFileManager.ProcessCheck(Guid.NewGuid().ToString("N")));
    }
}
