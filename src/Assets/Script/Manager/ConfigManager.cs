/*
 * Holds the application config as one JSON tree, which MHFileManager.ReadConfig fills when the
 * singleton's private constructor runs and which Save writes back under the name "config". Every
 * getter and setter passes that tree to the MHJsonParser singleton. The indexed forms first fetch
 * the object stored at the key, then read or write one array slot inside it.
 */
using System;
using System.Net.Json;
using MHconfig;
using UnityEngine;

public class Config : SingletonA<Config>
{
    public JsonObject m_json { get; private set; }
    private Config()
    {
        m_json = MHFileManager.ReadConfig();
    }

    /// <summary>
    /// Drops the tree for good, since only the constructor reads the file and nothing in this class
    /// reloads it.
    /// </summary>
    public void Release()
    {
        m_json = null;
    }

    public void Save()
    {
        MHFileManager.Write("config", m_json);
    }
    public bool GetValueBool(string key)
    {
        return SingletonA<MHJsonParser>.Instance.GetBoolValue(m_json, key);
    }

    public int GetValueInt(string key)  
    { 
        return SingletonA<MHJsonParser>.Instance.GetIntegerValue(m_json, key); 
    }
    public int GetValueInt(string key, int nIdx)
    {
        JsonObject o = SingletonA<MHJsonParser>.Instance.GetJsonObject(m_json, key);
        string val = SingletonA<MHJsonParser>.Instance.GetArrayValue(o, nIdx);

        // A missing slot reads as 0. A present one must be whole-number text, because
        // Convert.ToInt32 throws FormatException for "2.5" or "abc".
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

    public string GetValueString(string key) 
    { 
        return SingletonA<MHJsonParser>.Instance.GetStringValue(m_json, key); 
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
        // Unlike the indexed getters, the setters skip quietly when the key holds no object.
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
