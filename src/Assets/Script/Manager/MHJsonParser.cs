/*
 * Reads and writes typed values in parsed JSON configuration objects through one shared parser.
 * Every typed getter finds the member with GetJsonObject, which only works on an object
 * collection. Get then converts the member with invariant culture, so a missing key, a non-object
 * container or a value that fails to convert all give the type's default. Strings come from Text,
 * which writes numbers invariantly and nested objects or arrays as JSON text. Object setters
 * replace a same-named member in place or append one, while array setters only overwrite existing
 * slots.
 */
using System;
using System.Globalization;
using System.Net.Json;

namespace MHconfig { }

/// <summary>
/// 설정(JSON) 파싱과 키 값 읽기/쓰기. 없는 키나 null 이면 기본값을 돌려준다.
/// </summary>
public class MHJsonParser : SingletonA<MHJsonParser>
{
    private readonly JsonTextParser m_parser = new JsonTextParser();

    private MHJsonParser()
    {
    }

    public JsonObject parse(string text)
    {
        // Null or empty text gives null instead of reaching the parser, so callers must check the
        // result for null.
        if (string.IsNullOrEmpty(text)) return null;
        return m_parser.Parse(text);
    }

    public JsonObject GetJsonObject(JsonObject json, string key)
    {
        var c = json as JsonObjectCollection;
        return c == null ? null : c[key];
    }

    public bool GetBoolValue(JsonObject json, string key)
    {
        return Get(json, key, v => Convert.ToBoolean(v, CultureInfo.InvariantCulture));
    }

    public int GetIntegerValue(JsonObject json, string key)
    {
        // Going through double lets "3.7" or 3.7 convert, rounding to the nearest integer with
        // ties to even (2.5 gives 2). A value past the int range throws OverflowException, which
        // Get turns into 0.
        return Get(json, key, v => Convert.ToInt32(Convert.ToDouble(v, CultureInfo.InvariantCulture)));
    }

    public double GetDoubleValue(JsonObject json, string key)
    {
        return Get(json, key, v => Convert.ToDouble(v, CultureInfo.InvariantCulture));
    }

    public float GetfloatValue(JsonObject json, string key)
    {
        return Get(json, key, v => (float)Convert.ToDouble(v, CultureInfo.InvariantCulture));
    }

    public string GetStringValue(JsonObject json, string key)
    {
        JsonObject o = GetJsonObject(json, key);
        return o == null ? null : Text(o);
    }

    // 배열의 idx 번째 값을 문자열로 (없으면 null)
    public string GetArrayValue(JsonObject array, int idx)
    {
        var c = array as JsonCollection;
        if (c == null || idx < 0 || idx >= c.Count) return null;
        return Text(c[idx]);
    }

    public void SetObjectValue(JsonObject json, string key, string value) { SetObject(json, new JsonStringValue(key, value)); }
    public void SetObjectValue(JsonObject json, string key, int value) { SetObject(json, new JsonNumericValue(key, value)); }
    public void SetObjectValue(JsonObject json, string key, float value) { SetObject(json, new JsonNumericValue(key, ToDouble(value))); }
    public void SetObjectValue(JsonObject json, string key, bool value) { SetObject(json, new JsonBooleanValue(key, value)); }

    public void SetArrayValue(JsonObject array, int idx, string value) { SetArray(array, idx, n => new JsonStringValue(n, value)); }
    public void SetArrayValue(JsonObject array, int idx, int value) { SetArray(array, idx, n => new JsonNumericValue(n, value)); }
    public void SetArrayValue(JsonObject array, int idx, float value) { SetArray(array, idx, n => new JsonNumericValue(n, ToDouble(value))); }
    public void SetArrayValue(JsonObject array, int idx, bool value) { SetArray(array, idx, n => new JsonBooleanValue(n, value)); }

    private T Get<T>(JsonObject json, string key, Func<object, T> convert)
    {
        JsonObject o = GetJsonObject(json, key);
        // A stored false, 0 or 0.0 cannot be told apart here from a missing key or a failed
        // conversion.
        if (o == null) return default(T);
        try
        {
            return convert(o.GetValue());
        }
        catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
        {
            return default(T);
        }
    }

    // 값 하나를 문자열로: 숫자는 invariant, 객체/배열은 JSON 문자열
    private static string Text(JsonObject o)
    {
        if (o is JsonObjectCollection oc) return new JsonObjectCollection(null, oc).ToString();
        if (o is JsonArrayCollection ac) return new JsonArrayCollection(null, ac).ToString();
        object v = o.GetValue();
        // A null value gives null; for example, 1.5 is written as "1.5" even under a culture that
        // uses a decimal comma.
        return v is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : v?.ToString();
    }

    // 같은 이름이 있으면 그 자리에서 바꾸고, 없으면 추가
    private static void SetObject(JsonObject json, JsonObject item)
    {
        var c = json as JsonObjectCollection;
        if (c == null) return;
        for (int i = 0; i < c.Count; i++)
        {
            // Only the first member with this name is replaced, and it keeps its position in the
            // collection.
            if (c[i].Name == item.Name)
            {
                c[i] = item;
                return;
            }
        }
        c.Add(item);
    }

    private static void SetArray(JsonObject array, int idx, Func<string, JsonObject> make)
    {
        var c = array as JsonCollection;
        if (c == null || idx < 0 || idx >= c.Count) return;
        // The new value takes the old element's name; an index outside the array is ignored rather
        // than growing it.
        c[idx] = make(c[idx].Name);
    }

    // 0.1f 가 0.100000001490116 으로 저장되지 않도록 float 의 짧은 표기를 그대로 쓴다
    private static double ToDouble(float value)
    {
        return double.Parse(value.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
    }
}
