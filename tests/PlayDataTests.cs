using System.IO;
using System.Linq;
using Xunit;

public class PlayDataTests : WorldTest
{
    static string[] Loaded()
    {
        // Cleared first, so the result holds only what was read from the file.
        Define.ShooterList_0_5m.Clear();
        FileMgr.Instance.LoadData(Define.strRankDataPath_0_5m);
        FileMgr.Instance.LoadShooterDataSetting(Define.ShooterList_0_5m);
        return Define.ShooterList_0_5m.Select(s => $"{s.Name}:{s.Score}:{s.Class}").ToArray();
    }

    // 15: SaveAllPlayData writes the shooters encrypted; LoadData and LoadShooterDataSetting read them back as at start
    [Fact]
    public void RankDataSavedAndLoaded()
    {
        Define.shooterData = new Define.ShooterData { Name = "김사수", Score = 95.5f, Class = 1 };
        Define.ShooterList_0_5m.Add(Define.shooterData.DeepCopy());
        Define.ShooterList_0_5m.Add(new Define.ShooterData { Name = "Lee", Score = 80f, Class = 2 });
        Define.SaveAllPlayData();
        // The name does not appear in plain text, because the rank file is encrypted.
        Assert.DoesNotContain("Lee", File.ReadAllText(MHFileManager.PathForDocumentsFile(Define.strRankDataPath_0_5m)));

        // Order, the Korean name and the score 95.5 all come back unchanged.
        Assert.Equal(new[] { "김사수:95.5:1", "Lee:80:2" }, Loaded());
    }

    // 15: nothing is saved without a current shooter; a missing or broken rank file loads no shooters
    [Fact]
    public void RankDataErrorPaths()
    {
        Define.ShooterList_0_5m.Add(new Define.ShooterData { Name = "Lee", Score = 80f, Class = 2 });
        // No Define.shooterData is set here, so the save writes no file.
        Define.SaveAllPlayData();
        string path = MHFileManager.PathForDocumentsFile(Define.strRankDataPath_0_5m);
        Assert.False(File.Exists(path));
        Assert.Empty(Loaded());

        // Text that is not in the encrypted format loads as no shooters.
        File.WriteAllText(path, "broken");
        Assert.Empty(Loaded());
    }
}
