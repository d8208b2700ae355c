/*
 * Loads the sensor settings file named by the config's warningtype entry into a JSON object and
 * exposes typed reads and writes on it through the shared MHJsonParser. The singleton base builds
 * the instance; if Config has no JSON, the constructor returns early and m_json stays null. Before
 * loading, the constructor also stores the config's nMoSize and fixed target sizes in Define. Save
 * writes m_json back under a platform-dependent output folder.
 */
using MHconfig;
using System;
using System.Net.Json;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;

public class Warning : SingletonA<Warning>
{
    private string m_strWarningType;

    public JsonObject m_json { get; set; }



    private Warning()
    {
        if (Config.Instance.m_json == null) return;

        m_strWarningType = SingletonA<Config>.Instance.GetValueString("warningtype");
        int nMoSize = SingletonA<Config>.Instance.GetValueInt("nMoSize");

        // Any exception while filling the Define arrays is swallowed, and loading continues.
        try 
        {
            Define.eSmt_Inch = nMoSize;
            Define.target0size[4] = 25f;
            Define.target0size[3] = 170.685f;
            Define.target0size[2] = 99.185f;
            Define.target0size[1] = 60.000f;
            Define.target0size[0] = 44.485f;
            Define.target1size[3] = 178.5f;
            Define.target1size[2] = 240.144f;
            Define.target1size[1] = 353.29f;
            Define.target1size[0] = 473.77f;
        }
        catch { }

        m_json = MHFileManager.ReadSensorConfig(m_strWarningType);
        Debug.LogError(string.Format("{0} Load...", m_strWarningType));
    }

    public void Release()
    {
        m_json = null;
    }

    public void Save()
    {
        // Android saves under Output/ and other platforms under Launcher/Output/, with the warning
        // type as the file name.
        MHFileManager.Write((Application.platform == RuntimePlatform.Android ? "Output/" : "Launcher/Output/") + m_strWarningType, m_json);   // 읽어 온 센서 파일에 저장
    }

    public int GetValueInt(string key)
    {
        return SingletonA<MHJsonParser>.Instance.GetIntegerValue(m_json, key);
    }
    public int GetValueInt(string key, int nIdx)
    {
        JsonObject o = SingletonA<MHJsonParser>.Instance.GetJsonObject(m_json, key);
        string val = SingletonA<MHJsonParser>.Instance.GetArrayValue(o, nIdx);

        // A missing array element gives 0; a non-numeric string makes Convert throw
        // FormatException.
        if (val == null) return 0;
        return Convert.ToInt32(val);
    }

    public double GetValueDouble(string key)
    {
        return SingletonA<MHJsonParser>.Instance.GetDoubleValue(m_json, key);
    }

    public double GetValueDouble(string key, int nIdx)
    {
        JsonObject o = SingletonA<MHJsonParser>.Instance.GetJsonObject(m_json, key);
        string val = SingletonA<MHJsonParser>.Instance.GetArrayValue(o, nIdx);

        if (val == null) return 0;
        return Convert.ToDouble(val);
    }

    public void SetObjectValue(string key, string value)
    {
        SingletonA<MHJsonParser>.Instance.SetObjectValue(m_json, key, value);
    }

    public void SetObjectValue(string key, int value)
    {
        SingletonA<MHJsonParser>.Instance.SetObjectValue(m_json, key, value);
    }

    public void SetArrayValue(string key, int nIdx, string value)
    {
        JsonObject o = SingletonA<MHJsonParser>.Instance.GetJsonObject(m_json, key);
        // If the key is unknown, the write is skipped silently.
        if (o == null) return;
        SingletonA<MHJsonParser>.Instance.SetArrayValue(o, nIdx, value);
    }


    public void SetArrayValue(string key, int nIdx, int value)
    {
        JsonObject o = SingletonA<MHJsonParser>.Instance.GetJsonObject(m_json, key);
        if (o == null) return;
        SingletonA<MHJsonParser>.Instance.SetArrayValue(o, nIdx, value);
    }
}
