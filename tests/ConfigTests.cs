using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

public class ConfigTests : WorldTest
{
    // a fresh SingletonA, as on the cabinet's next start
    static void Fresh<T>() where T : class =>
        typeof(SingletonA<T>).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);

    // 12: without a launcher file Config reads the bundled encrypted setting: typed getters and array values
    [Fact]
    public void ConfigReadsBundledSetting()
    {
        var c = Config.Instance;
        Assert.Equal(80, c.GetValueInt("effectvolume"));
        Assert.Equal("sensor_55", c.GetValueString("warningtype"));
        Assert.False(c.GetValueBool("SB"));
        // The second argument picks an element of an array value, here from "screen".
        Assert.Equal(0.634166, c.GetValueDouble("screen", 4));
        Assert.Equal(0, c.GetValueInt("offset_1", 1));
        // An index past the array's end reads as 0 rather than throwing, as an absent key does
        // below.
        Assert.Equal(0, c.GetValueDouble("screen", 7));
        Assert.Equal(0, c.GetValueInt("absent"));
    }

    // 12: the launcher's file comes first (documents folder, then C:\FentaDor\...); a broken one gives the bundle; Android has its own folder
    [Fact]
    public void ConfigPrefersLauncherFile()
    {
        Encrypted.Write(@"C:\FentaDor\FentaDor\Launcher\Output\setting", "{\"effectvolume\":30}");
        Assert.Equal(30, Config.Instance.GetValueInt("effectvolume"));

        Fresh<Config>();
        Encrypted.Write(Dir + "/Launcher/Output/setting", "{\"effectvolume\":40,\"screen\":[1,2]}");
        Assert.Equal(40, Config.Instance.GetValueInt("effectvolume"));
        Assert.Equal(2, Config.Instance.GetValueInt("screen", 1));

        Fresh<Config>();
        // A broken documents-folder file is not skipped for the C:\ file, which still holds 30.
        // The bundled 80 comes back instead.
        File.WriteAllText(Dir + "/Launcher/Output/setting", "broken");
        Assert.Equal(80, Config.Instance.GetValueInt("effectvolume"));

        Fresh<Config>();
        Application.platform = RuntimePlatform.Android;
        // On Android the setting is found under Output beside the persistent folder, in the parent
        // of "files".
        Application.persistentDataPath = Dir + "/Android/data/com.fentador.smt/files";
        Encrypted.Write(Dir + "/Android/data/com.fentador.smt/Output/setting", "{\"effectvolume\":50}");
        Assert.Equal(50, Config.Instance.GetValueInt("effectvolume"));
    }

    // 12: Setting.Load of a game config (bundled on the first run), its setters, and Save read back by the next Load
    [Fact]
    public void SettingSavesChangesAndLoadsThem()
    {
        var s = Setting.Instance;
        s.Load("setting");
        Assert.Equal(55, s.GetValueInt("nMoSize"));
        s.SetObjectValue("effectvolume", 35);
        s.SetObjectValue("nMoSize", 65.5f);
        s.SetArrayValue("screen", 4, 0.5f);
        s.SetArrayValue("op", 1, true);
        s.Save();
        // Release drops the loaded data, so the next Load has to read what Save wrote.
        s.Release();

        s.Load("setting");
        Assert.Equal(35, s.GetValueInt("effectvolume"));
        Assert.Equal(65.5f, s.GetValueFloat("nMoSize"));
        Assert.Equal(0.5f, s.GetValueFloat("screen", 4));
        Assert.True(s.GetValueBool("op", 1));
        // mn was never set, so untouched values survive the save round trip.
        Assert.Equal(1217.6, s.GetValueDouble("mn", 1));
    }

    // 12: Warning reads the sensor config named by the setting's warningtype (bundled, or the launcher's) and the monitor size
    [Fact]
    public void WarningLoadsSensorConfigOfWarningType()
    {
        Assert.Equal(684.9, Warning.Instance.GetValueDouble("width"));
        Assert.Equal(1920, Warning.Instance.GetValueInt("resolution", 1));
        Assert.Equal(55f, Define.eSmt_Inch);

        // Warning takes its sensor file name from Config's warningtype, so both must be reset for
        // sensor_65 to be read.
        Fresh<Config>();
        Fresh<Warning>();
        Encrypted.Write(Dir + "/Launcher/Output/setting", "{\"warningtype\":\"sensor_65\",\"nMoSize\":65}");
        Encrypted.Write(@"C:\FentaDor\FentaDor\Launcher\Output\sensor_65", "{\"width\":800.5}");
        Assert.Equal(800.5, Warning.Instance.GetValueDouble("width"));
        Assert.Equal(65f, Define.eSmt_Inch);

        // Save writes the sensor config back to the launcher's file it is read from, not over the setting's "config"
        Warning.Instance.SetObjectValue("width", 900);
        Warning.Instance.Save();
        // Only Warning is reset, so 900 must come from the saved file.
        Fresh<Warning>();
        Assert.Equal(900, Warning.Instance.GetValueInt("width"));
        Assert.False(File.Exists(Dir + "/config"));
    }
}
