using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class SensorTests : WorldTest
{
    /// <summary>
    /// Filled by the serial callbacks, so each test can check what reached the game.
    /// </summary>
    readonly List<(float x, float y)> touches = new List<(float, float)>();
    readonly List<string> keys = new List<string>();

    void StartSerial()
    {
        // The math and the log are set up before StartA, because shots go through the math and are
        // counted in the log.
        CabinetScene.InstallNewMath();
        MHLogManager.LoadLog();
        var serial = Singleton<MHSerialInterface>.Instance;
        serial.StartA();
        serial.SetCallbackTouchEnded((x, y, mouse) => touches.Add((x, y)));
        serial.SetCallbackKeypadBegan(k => keys.Add(k));
    }

    /// <summary>What the board sends for a shot at pixel (x, y from the top): microseconds after the first sensor heard it.</summary>
    internal static string Shot(double x, double yTop, double temp)
    {
        // The board spans w × h, scaled from 1080 × 1920 pixels. The speed of sound, 331.3 + 0.606
        // × temp m/s, is divided by 1000 to give a distance per microsecond. At 25 degrees that is
        // 346.45 m/s, or 0.34645.
        double w = 684.9, h = 1217.6, px = x * w / 1080, py = yTop * h / 1920, speed = (331.3 + 0.606 * temp) / 1000;
        // Distances to the corners in the order C1 to C4: top left, bottom left, bottom right, top
        // right.
        var d = new[] { Math.Sqrt(px * px + py * py), Math.Sqrt(px * px + (h - py) * (h - py)),
                        Math.Sqrt((w - px) * (w - px) + (h - py) * (h - py)), Math.Sqrt((w - px) * (w - px) + py * py) };
        double first = Math.Min(Math.Min(d[0], d[1]), Math.Min(d[2], d[3]));
        // Times are measured from the nearest corner, so one time is always 0. They are rounded to
        // whole microseconds.
        Func<int, long> t = i => (long)Math.Round((d[i] - first) / speed);
        return $"{{\"C1\":{t(0)},\"C2\":{t(1)},\"C3\":{t(2)},\"C4\":{t(3)},\"T\":{temp}}}";
    }

    /// <summary>The sensor log as MHLogManager saved it (encrypted under the launcher's folder).</summary>
    static JObject SavedLog()
    {
        MHLogManager.Destroy();
        return JObject.Parse(Singleton<LibAES256>.Instance.Read("C:/Fentador/Fentador/Launcher/Output/444F4E4F54455241534554484546494C452E.bin"));
    }

    // 5: a shot's four times, arriving in two pieces on the sensor port, become a touch at the point through the
    // launcher's sensor math (screen y from the top, negated: Game_Mgr adds Screen.height), counted and logged
    [Fact]
    public void ShotOnTheSensorPortBecomesATouchAtItsPoint()
    {
        StartSerial();
        var port = new SSerial { nId = 1, nCheckPort = 1, strPortName = "COM3" };
        string shot = Shot(300, 500, 25);
        // Split at character 10, so the port must join the two pieces before parsing.
        Singleton<MHSerialInterface>.Instance.OnRecv(shot.Substring(0, 10), port);
        Singleton<MHSerialInterface>.Instance.OnRecv(shot.Substring(10), port);
        EngineHost.Step(0.05f);

        var (x, y) = Assert.Single(touches);
        Assert.InRange(x, 299, 301);
        // 500 from the top arrives as -500. Adding a 1920 screen height gives 1420.
        Assert.InRange(y + Screen.height, 1419, 1421);
        Assert.Equal(25, MHSerialMsgSensor.temp);
        var log = SavedLog();
        Assert.Equal(1, (int)log["detection"]);
        Assert.EndsWith("\"T\":25}", (string)Assert.Single(log["log"]));   // the piece that completed the message
    }

    // 5: the board's other messages set their own values and are no shots; from device version 424 on errors
    // and shots are no longer counted (the board counts them); fewer than four times are no shot
    [Fact]
    public void SensorMessagesAreToldApartFromShots()
    {
        StartSerial();
        var serial = Singleton<MHSerialInterface>.Instance;
        // None of these messages carries the C times, so none becomes a touch.
        foreach (var msg in new[] { "{\"E1\":3}", "{\"ERR\":7}", "{\"KEY\":\"AB12\"}", "{\"RESET\":2}", "{\"HC\":40,\"EC\":5}" })
            serial.OnRecv(msg, 1);
        Steps(0.2f);
        Assert.Empty(touches);
        Assert.Equal((3, 7, 2, 40, 5), (MHSerialMsgSensor.nSensorErrorCode, MHSerialMsgSensor.nErrorCode,
            MHSerialMsgSensor.nResetCode, MHSerialMsgSensor.nHitCount, MHSerialMsgSensor.nErrorCount));
        Assert.True(MHSerialInterface.bIsSeriaPort);
        Assert.Equal("AB12", MHSerialInterface.strMachineID);

        // From here on errors and shots are not counted. The saved counts reflect only the
        // messages before DEV 424: error 1, detection 0.
        serial.OnRecv("{\"DEV\":424}", 1);
        serial.OnRecv("{\"E1\":4}", 1);
        // Only three times, so no touch.
        serial.OnRecv("{\"C1\":0,\"C2\":120,\"C3\":300,\"T\":20}", 1);
        serial.OnRecv(Shot(540, 960, 20), 1);
        Steps(0.2f);
        Assert.Equal(424, MHSerialMsgSensor.nDevVer);
        var (x, y) = Assert.Single(touches);
        // The screen centre is equally far from all four corners. All four times are 0 and the
        // point comes back exactly.
        Assert.Equal((540f, -960f), (x, y));
        var log = SavedLog();
        Assert.Equal((1, 0), ((int)log["error"], (int)log["detection"]));
        Assert.Single(log["log"]);
    }

    // 4: the keypad port hands a pressed key to the keypad callback; its ARCADE answers are no key
    [Fact]
    public void KeypadMessageReachesTheKeypadCallback()
    {
        StartSerial();
        var port = new SSerial { nId = 2, nCheckPort = 1, strPortName = "COM4" };
        // The ARCADE answer reaches no callback. Only "{L}" does.
        Singleton<MHSerialInterface>.Instance.OnRecv("{ARCADE}", port);
        Singleton<MHSerialInterface>.Instance.OnRecv("{L}", port);
        Steps(0.2f);
        Assert.Equal(new[] { "L" }, keys);
    }

    // 19: a new port's first answer tells the sensor (DEV) from the keypad (ARCADE); anything else fails the port
    [Fact]
    public void FirstAnswerTellsTheSensorPortFromTheKeypadPort()
    {
        StartSerial();
        var serial = Singleton<MHSerialInterface>.Instance;
        var sensor = new SSerial { strPortName = "COM3" };
        var keypad = new SSerial { strPortName = "COM4" };
        var other = new SSerial { strPortName = "COM5" };
        serial.OnRecv("{\"DEV\":425}", sensor);
        serial.OnRecv("{ARCADE}", keypad);
        serial.OnRecv("hello", other);
        // nCheckPort 1 means accepted and -1 means failed. nId 1 is the sensor and 2 is the
        // keypad.
        Assert.Equal((1, 1), (sensor.nCheckPort, sensor.nId));
        Assert.Equal((1, 2), (keypad.nCheckPort, keypad.nId));
        Assert.Equal((-1, 0), (other.nCheckPort, other.nId));

        serial.OnRecv("{\"KEY\":\"M7\"}", sensor);
        // A failed port's key is not handed on.
        serial.OnRecv("{L}", other);
        Steps(0.2f);
        Assert.Equal("M7", MHSerialInterface.strMachineID);
        Assert.Empty(keys);
    }

    // 20: FMath's ClickDebug turns a screen point into the four times and MathFour turns them back into the point
    // (y comes back from the bottom, negated); one point nearest each corner (DataProcessing branches on it)
    [Fact]
    public void FMathTurnsTheTimesOfAPointBackIntoThePoint()
    {
        var clickDebug = typeof(FMath).GetMethod("ClickDebug", BindingFlags.Instance | BindingFlags.NonPublic);
        // One point nearest each corner, so every branch of DataProcessing is run.
        foreach (var (x, y) in new[] { (300.0, 500.0), (200.0, 1500.0), (800.0, 1600.0), (900.0, 300.0) })
        {
            var back = (double[])clickDebug.Invoke(SingletonA<FMath>.Instance, new object[] { new[] { x, y } });
            Assert.InRange(back[0], x - 3, x + 3);
            // y comes back negated and from the bottom. For example, 500 returns as -1420, and
            // adding 1920 gives 500.
            Assert.InRange(back[1] + 1920, y - 3, y + 3);
        }
    }
}
