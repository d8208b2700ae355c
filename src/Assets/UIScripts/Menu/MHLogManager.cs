/*
 * Keeps counters for detections, errors and an etc field, plus a capped list of messages, in one
 * JObject stored encrypted through LibAES256 at a fixed path. LoadLog must run first, since every
 * other member reads jObject. Each change rewrites the whole file on a background thread. SaveLog
 * and Destroy join the previous thread first, so at most one write runs at a time and writes
 * finish in call order.
 */
using System;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using UnityEngine;
using System.Net.Json;

public static class MHLogManager
{
    /// <summary>
    /// File name joined to strPath for the stored log.
    /// </summary>
    static string strCountFileName = "444F4E4F54455241534554484546494C452E.bin";
    static string strPath = @"C:/Fentador/Fentador/Launcher/Output/";
    static JObject jObject;

    /// <summary>
    /// Most recent save thread; it is joined before the next save and on Destroy.
    /// </summary>
    static Thread rth;
    /// <summary>
    /// Runs on the worker thread: creates the folder if needed, then overwrites the file with the
    /// encrypted text.
    /// </summary>
    public static void BackgroundSave(string strLog)
    {
        string path = strPath + strCountFileName;

        if (!Directory.Exists(strPath))
        {
            Directory.CreateDirectory(strPath);
        }

        File.WriteAllBytes(path, Singleton<LibAES256>.Instance.getEncryptBytes(strLog));
        UnityEngine.Debug.Log("thread save log file");
    }

    /// <summary>
    /// Blocks the caller until the previous write finishes, then starts the next one.
    /// </summary>
    public static void SaveLog()
    {
        if(rth != null)
        {
            rth.Join();
            rth = null;
        }

        string strLog = jObject.ToString();   // 저장할 내용은 호출한 스레드에서 만든다
        rth = new Thread(() => BackgroundSave(strLog));
        rth.Start();
    }

    /// <summary>
    /// Waits for any pending save so the last change reaches disk before shutdown.
    /// </summary>
    public static void Destroy()
    {
        if (rth != null)
        {
            rth.Join();
            rth = null;
        }
    }

    /// <summary>
    /// Reads and decrypts the stored file. A missing file, or one that fails to decrypt or parse,
    /// is replaced by a zeroed root that is saved at once.
    /// </summary>
    public static void LoadLog()
    {
        try
        {
            string path = string.Format("{0}{1}", strPath, strCountFileName);
            if (File.Exists(path))
            {
                jObject = JObject.Parse(Singleton<LibAES256>.Instance.Read(path));
            }
            else
            {
                JObject root = new JObject();
                root.Add("detection", 0);
                root.Add("error", 0);
                root.Add("etc", 0);
                root.Add("log", new JArray());

                jObject = root;
                UnityEngine.Debug.Log("TO FIND ERROR============================ LOAD LOG");
                SaveLog();
            }

            UnityEngine.Debug.Log("load log file");
        }
        catch(Exception e)
        {
            JObject root = new JObject();
            root.Add("detection", 0);
            root.Add("error", 0);
            root.Add("etc", 0);
            root.Add("log", new JArray());

            jObject = root;
            UnityEngine.Debug.Log("TO FIND ERROR============================ LOAD LOG 2");
            SaveLog();

            UnityEngine.Debug.Log(e);
            UnityEngine.Debug.Log("error log file");
        }
    }

    internal static void AddError()
    {
        // Throws if LoadLog has not run, since jObject is still null.
        int errorcount = (int)jObject["error"];
        errorcount++;
        jObject["error"] = errorcount;

        UnityEngine.Debug.Log("TO FIND ERROR============================ ADD ERROR");
        SaveLog();
    }

    internal static void AddDetection()
    {
        int detectioncount = (int)jObject["detection"];
        detectioncount++;
        jObject["detection"] = detectioncount;

        UnityEngine.Debug.Log("TO FIND ERROR============================ AddDetection");
        SaveLog();
    }

    internal static int GetDetection()
    {
        return (int)jObject["detection"];
    }

    internal static int GetError()
    {
        return (int)jObject["error"];
    }

    /// <summary>
    /// Holds the list near 5000 entries: at 5001 the oldest is dropped before the add, so the count
    /// stays at 5001. Every call rewrites the whole file.
    /// </summary>
    internal static void AddLog(string msg)
    {
        JArray logs = jObject["log"] as JArray;
        if(logs.Count > 5000)
        {
            logs.RemoveAt(0);
        }

        logs.Add(msg);

        jObject["log"] = logs;

        UnityEngine.Debug.Log("TO FIND ERROR============================ AddLog");
        SaveLog();
    }
}
