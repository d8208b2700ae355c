using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class AndroidTests : WorldTest
{
    const string Uart = "AndroidJavaClass com.fentador.smt.NativeInternaluart.CallStatic(";
    const string OneWire = "AndroidJavaClass com.fentador.smt.GPIO1Wire.CallStatic(";

    public AndroidTests() { Application.platform = RuntimePlatform.Android; }

    /// <summary>What the engine logged (the plugin calls among it) while the action ran.</summary>
    static string Capture(Action action)
    {
        var old = Console.Out;
        var text = new StringWriter();
        Console.SetOut(text);
        // Console.Out is restored in finally, so an action that throws does not leave later output
        // captured.
        try { action(); }
        finally { Console.SetOut(old); }
        return text.ToString();
    }

    /// <summary>
    /// Lines must match exactly; the trailing \r is trimmed so Windows line endings still compare
    /// equal.
    /// </summary>
    static int Count(string text, string line) => text.Split('\n').Count(l => l.TrimEnd('\r') == line);

    // 18: the cabinet's start opens the uart plugin (library, then connect) and checks the full screen; the board's
    // sensor messages ask it for its key (S) until its KEY answer gives the machine id
    [Fact]
    public void CabinetStartOpensTheUartAndAsksTheBoardForItsKey()
    {
        CabinetScene.InstallNewMath();
        var game = new GameObject("Game_Mgr").AddComponent<Game_Mgr>();
        game.Page_Load = new GameObject("Page_Load");
        var uart = Singleton<NativeInternaluart>.Instance;

        string start = Capture(() => Steps(3.6f));
        int library = start.IndexOf(Uart + "LoadLibrary)"), connect = start.IndexOf(Uart + "Connect)");
        Assert.True(library >= 0 && connect > library, start);
        Assert.Contains(Uart + "FullScreenModeCheckCilck)", start);

        string handshake = Capture(() => { uart.MsgReadData("{\"DEV\":425}"); uart.MsgReadData("{\"KEY\":\"FD-0042\"}"); });
        // The \\n is how the log escapes a newline, so the plugin was sent "S" followed by a
        // newline.
        Assert.Equal(2, Count(handshake, Uart + "NativeuartSend, 1, S\\n)"));
        Assert.True(MHSerialInterface.bIsSeriaPort);
        Assert.Equal("FD-0042", MHSerialInterface.strMachineID);
        Assert.DoesNotContain("NativeuartSend", Capture(() => uart.MsgReadData("{\"HC\":1,\"EC\":0}")));
    }

    // 18: whole keypad messages and single characters framed between { and } reach the keypad; not on another platform
    [Fact]
    public void UartTellsKeypadMessagesAndFramesSingleCharacters()
    {
        CabinetScene.InstallNewMath();
        var keys = new System.Collections.Generic.List<string>();
        Singleton<MHSerialInterface>.Instance.StartA();
        Singleton<MHSerialInterface>.Instance.SetCallbackKeypadBegan(k => keys.Add(k));
        var uart = Singleton<NativeInternaluart>.Instance;

        uart.MsgReadData("{R}");
        // Characters arrive one at a time; the stray "x" outside braces reaches no key, and only
        // "{L}" is framed into one.
        foreach (var c in "x{L}") uart.MsgReadData(c.ToString());
        // From here on the messages are not Android's: {U} adds no key and the KEY answer leaves
        // bIsSeriaPort false.
        Application.platform = RuntimePlatform.WindowsPlayer;
        uart.MsgReadData("{U}");
        uart.MsgReadData("{\"KEY\":\"M1\"}");
        Steps(0.3f);
        Assert.Equal(new[] { "R", "L" }, keys);
        Assert.False(MHSerialInterface.bIsSeriaPort);
    }

    // 18: once connected the uart polls the ports; an error disconnects it, and both an error and a lost
    // connection connect it again 2 s later
    [Fact]
    public void UartPollsAndConnectsAgainAfterAnErrorOrADisconnect()
    {
        var uart = Singleton<NativeInternaluart>.Instance;
        uart.StartA();
        string polls = Capture(() => { uart.MsgDeviceConnect("true"); Steps(1.5f); });
        foreach (var send in new[] { "1, Q\\n", "2, {Q}\\n", "3, S\\n", "3, A80001000020\\n" })
            Assert.Contains(Uart + "NativeuartSend, " + send + ")", polls);

        // 2.1 s is just past the 2 s delay, so exactly one Connect falls inside it.
        string error = Capture(() => { uart.MsgSerlalError("io"); Steps(2.1f); });
        Assert.Contains(Uart + "NativeuartDisconnect)", error);
        Assert.Equal(1, Count(error, Uart + "Connect)"));
        Assert.DoesNotContain("Q\\n", error);

        // 1.9 s falls short of the 2 s delay; the next 0.2 s crosses it, and that is when Connect
        // appears.
        string lost = Capture(() => { uart.MsgDeviceConnect("false"); Steps(1.9f); });
        Assert.DoesNotContain(Uart + "Connect)", lost);
        Assert.Contains(Uart + "Connect)", Capture(() => Steps(0.2f)));
    }

    // 17: on Android the 1-wire thermometer starts and connects through its plugin; its readings (milli-degrees)
    // become the sensor temperature, a bad one is logged and changes nothing; an error connects it again 5 s later
    [Fact]
    public void OneWireStartsAndSetsTheSensorTemperature()
    {
        var wire = new GameObject("GPIO1Wire").AddComponent<GPIO1Wire>();
        string start = Capture(() => EngineHost.Step(0.05f));
        int init = start.IndexOf(OneWire + "initialize)"), connect = start.IndexOf(OneWire + "Connect)");
        Assert.True(init >= 0 && connect > init, start);

        wire.MsgReadData("23500");
        // 23500 milli-degrees gives 23.5 °C, compared to 3 decimal places.
        Assert.Equal(23.5, MHSerialMsgSensor.temp, 3);
        Assert.Contains("FormatException", Capture(() => wire.MsgReadData("--")));
        Assert.Equal(23.5, MHSerialMsgSensor.temp, 3);

        string error = Capture(() => { wire.Msg1WireError("bus"); Steps(5.1f); });
        Assert.Contains(OneWire + "Disconnect)", error);
        Assert.Contains(OneWire + "Connect)", error);
    }
}
