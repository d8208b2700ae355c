using System.IO;
using Xunit;

public class FilesTests : WorldTest
{
    // 13: MHFileManager writes a JsonObject encrypted and reads it back through LibAES256 and MHJsonParser
    [Fact]
    public void WritesJsonEncryptedAndReadsItBack()
    {
        var json = MHJsonParser.Instance.parse("{\"level\":[1,2,3],\"name\":\"한글\"}");
        MHFileManager.Write("Output/game101", json);

        string path = MHFileManager.PathForDocumentsFile("Output/game101");
        Assert.Equal(Path.Combine(Dir, "Output/game101"), path);
        Assert.DoesNotContain("level", File.ReadAllText(path));

        var back = MHJsonParser.Instance.parse(MHFileManager.Read(path));
        Assert.Equal("한글", MHJsonParser.Instance.GetStringValue(back, "name"));
        Assert.Equal("2", MHJsonParser.Instance.GetArrayValue(MHJsonParser.Instance.GetJsonObject(back, "level"), 1));
    }
}
