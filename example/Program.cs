// The player's part for the cabinet as its Android board runs it: the executable's folder as working folder,
// the launcher's NewMath.dll where NewMath looks for it, the scene, and frames in real time. Each line on
// standard input is what the board's uart plugin reads, handed to NativeInternaluart.MsgReadData on the
// frame loop. Ends when the application quits or the input ends.
// Usage: Cabinet [chat server address, default http://localhost:3000]
using System;
using System.IO;
using System.Threading;
using UnityEngine;

static class Program
{
    static void Main(string[] args)
    {
        Application.platform = RuntimePlatform.Android;
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        CabinetScene.InstallNewMath();
        CabinetScene.Build(args.Length > 0 ? args[0] : "http://localhost:3000");

        new Thread(() =>
        {
            for (string line; (line = Console.ReadLine()) != null;)
            {
                var data = line;
                EngineHost.Post(() => CabinetScene.Uart(data));
            }
            EngineHost.Post(Application.Quit);   // no more input: the player is closed
        }) { IsBackground = true }.Start();

        EngineHost.Run(1 / 60f);
        Environment.Exit(0);   // MHSerial's reader is a foreground thread
    }
}
