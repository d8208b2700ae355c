/*
 * Loads a named settings JSON through MHFileManager.ReadGameConfig and offers typed reads and
 * writes over it through the MHJsonParser singleton. Load must run before any getter, setter or
 * Save: the constructor leaves the tree null, and Load is the only place that records the file
 * name Save reuses. Indexed accessors fetch the object at a key and then one array slot in it.
 * Reads of a missing slot fall back to false or 0.
 */
using MHconfig;
using System;
using System.Net.Json;
using Unity.Burst.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class Setting : SingletonA<Setting>
{
    /// <summary>
    /// The name given to Load, which Save reuses under the Output/ prefix.
    /// </summary>
    private string paths;
    private Setting()
    {

    }

    private JsonObject m_json;

    public void Release()
    {
        m_json = null;
    }

    /// <summary>
    /// Calling Load again replaces both the name and the tree, so unsaved changes to the previous
    /// tree are lost.
    /// </summary>
    public void Load(string setting)
    {
        paths = setting;
        m_json = MHFileManager.ReadGameConfig(setting);
    }

    public void Save()
    {
        // For Load("a.json") this writes to "Output/a.json". Before any Load, paths is null and
        // the name becomes just "Output/".
        MHFileManager.Write("Output/" + paths, m_json);
    }

    public bool GetValueBool(string key)
    {
        return SingletonA<MHJsonParser>.Instance.GetBoolValue(m_json, key);
    }


    public bool GetValueBool(string key, int nIdx)
    {
        JsonObject o = SingletonA<MHJsonParser>.Instance.GetJsonObject(m_json, key);
        string val = SingletonA<MHJsonParser>.Instance.GetArrayValue(o, nIdx);

        if (val == null) return false;

        // The match is exact and case-sensitive. Only "True" yields true, so "true" or "1" fall
        // through to the default false.
        bool res = false;
        if (val.Equals("False")) res = false;
        if (val.Equals("True")) res = true;

        return res;
    }

    public int GetValueInt(string key)  
    { 
        return SingletonA<MHJsonParser>.Instance.GetIntegerValue(m_json, key); 
    }


    public int GetValueInt(string key, int nIdx)
    {
        JsonObject o = SingletonA<MHJsonParser>.Instance.GetJsonObject(m_json, key);
        string val = SingletonA<MHJsonParser>.Instance.GetArrayValue(o, nIdx);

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


    public float GetValueFloat (string key)
    {
        return SingletonA<MHJsonParser>.Instance.GetfloatValue(m_json, key);
    }

    public float GetValueFloat(string key, int nIdx)
    {
        JsonObject o = SingletonA<MHJsonParser>.Instance.GetJsonObject(m_json, key);
        string val = SingletonA<MHJsonParser>.Instance.GetArrayValue(o, nIdx);

        if (val == null) return 0;
        // The text is parsed as a double and then narrowed, so "0.1" comes back as the nearest
        // float, about 0.100000001.
        return (float)Convert.ToDouble(val);
    }

    public void SetObjectValue(string key, string value)  
    { 
        SingletonA<MHJsonParser>.Instance.SetObjectValue(m_json, key, value);
    }

    public void SetObjectValue(string key, int value)      
    { 
        SingletonA<MHJsonParser>.Instance.SetObjectValue(m_json, key, value);
    }

    public void SetObjectValue(string key, float value)
    {
        SingletonA<MHJsonParser>.Instance.SetObjectValue(m_json, key, value);
    }
    /// <summary>
    /// This overload is internal, so only this assembly can store top-level bools, while the bool
    /// SetArrayValue below is public.
    /// </summary>
    internal void SetObjectValue(string key, bool value)
    {
        SingletonA<MHJsonParser>.Instance.SetObjectValue(m_json, key, value);
    }

    public void SetArrayValue(string key, int nIdx, string value)
    {
        JsonObject o = SingletonA<MHJsonParser>.Instance.GetJsonObject(m_json, key);
        // When there is no object at the key, nothing is written and no error is raised, so a
        // mistyped key has no effect.
        if (o == null) return; 
        SingletonA<MHJsonParser>.Instance.SetArrayValue(o, nIdx, value);
    }
    public void SetArrayValue(string key, int nIdx, bool value)
    {
        JsonObject o = SingletonA<MHJsonParser>.Instance.GetJsonObject(m_json, key);
        if (o == null) return;
        SingletonA<MHJsonParser>.Instance.SetArrayValue(o, nIdx, value);
    }
    public void SetArrayValue(string key, int nIdx, int value)
    {
        JsonObject o = SingletonA<MHJsonParser>.Instance.GetJsonObject(m_json, key);
        if (o == null) return; 
        SingletonA<MHJsonParser>.Instance.SetArrayValue(o, nIdx, value);
    }
    public void SetArrayValue(string key, int nIdx, float value)
    {
        JsonObject o = SingletonA<MHJsonParser>.Instance.GetJsonObject(m_json, key);
        if (o == null) return; 
        SingletonA<MHJsonParser>.Instance.SetArrayValue(o, nIdx, value);
    }
}
