/*
 * Rebuilds sensor JSON messages that arrive in pieces, tells them apart by their first key and
 * turns hit readings into coordinates. Parsed values go into public static fields, so each stays
 * readable until a later message of the same kind overwrites it. Validate must see a message's
 * closing brace before the other methods receive an object. ToPosition then uses the temperature
 * last stored by GetTemp, plus config values, to call NewMath.
 */
using System;
using System.Text;
using System.Net.Json;

public class MHSerialMsgSensor
{
    private static StringBuilder m_strBuilder = new StringBuilder();
    /// <summary>
    /// Holds partial message text across Validate calls.
    /// </summary>
    private static StringBuilder m_strBuilderValidate = new StringBuilder();

    private static JsonTextParser m_parser = new JsonTextParser();

    public static double temp = 0;
    public static int nDevVer = 0;
    public static int nErrorCode = 0;
    public static int nSensorErrorCode = 0;
    public static int nResetCode = 0;
    public static int nHitCount = 0;
    public static int nErrorCount = 0;
    public static int nMinute = 0;
    public static int nSecond = 0;

    public static JsonObject Validate( string data )
    {
        try
        {
            m_strBuilderValidate.Append(data);

            // Chunks are joined, and only a chunk ending in '}' releases the whole buffer. For
            // example, "{\"C1\":5," followed by "\"C2\":7}" parses as one object. An empty chunk
            // throws here and returns null.
            if ('}' != data[data.Length - 1])
            {
                return null;
            }

            data = m_strBuilderValidate.ToString();
            // The buffer is cleared before parsing, so a message that fails to parse is dropped
            // rather than joined to the next.
            m_strBuilderValidate.Length = 0;

            var json = m_parser.Parse(data);
            return json;
        }
        catch
        {
            return null;
        }
    }

    public static double[] ToPosition( JsonObject json )
    {
        var cJson = (JsonObjectCollection)json;
        // Only entries named C plus their own one-based position are stored. For example, C1 must
        // be at index 0 and C2 at index 1. M and S entries set the time fields instead.
        double[] x = new double[cJson.Count];
        int i = 0;
        int j = 0;
        for (; i < cJson.Count; i++)
        {
            m_strBuilder.Length = 0;
            m_strBuilder.Append("C");
            m_strBuilder.Append(i + 1);
            var key = m_strBuilder.ToString();
            if (0 == cJson[i].Name.CompareTo(key))
            {
                var value = cJson[i].GetValue().ToString();
                x[i] = Convert.ToDouble(value);
                j++;
            }
            else if (0 == cJson[i].Name.CompareTo("M"))
            {
                nMinute = int.Parse(cJson[i].GetValue().ToString());
            }
            else if (0 == cJson[i].Name.CompareTo("S"))
            {
                nSecond = int.Parse(cJson[i].GetValue().ToString());
            }
        }
        // Three or fewer matching C values give null.
        if (3 >= j)
        {
            return null;
        }

        int type = SingletonA<Config>.Instance.GetValueInt("type");
        int subType = SingletonA<Config>.Instance.GetValueInt("subtype_n");
        double[] xy;
        // With SB set, the pairs are swapped, so C3 and C4 are passed before C1 and C2.
        if (SingletonA<Config>.Instance.GetValueBool("SB"))
        {
            // Readings are cast to int, dropping fractions. The config type is passed as the inch
            // argument.
            xy = Singleton<NewMath>.Instance.PositionXY((int)x[2], (int)x[3], (int)x[0], (int)x[1], temp, type, subType);
        }
        else
        {
            xy = Singleton<NewMath>.Instance.PositionXY((int)x[0], (int)x[1], (int)x[2], (int)x[3], temp, type, subType);
        }

        x = null;

        xy[0] = Math.Round(xy[0]);
        // X is rounded, and Y is rounded and negated, so {12.6, 3.4} becomes {13, -3}.
        xy[1] = -Math.Round(xy[1]);
        return xy;
    }

    public static string GetKey( JsonObject json, int nIdx )
    {
        if (null == json)
            return null;
        var cJson = (JsonObjectCollection)json;
        // An index at or past the count gives null.
        if (nIdx >= cJson.Count)
            return null;
        return cJson[nIdx].Name;
    }

    public static string GetValue(JsonObject json, int nIdx)
    {
        if (null == json)
            return null;
        var cJson = (JsonObjectCollection)json;
        if (nIdx >= cJson.Count)
            return null;
        return cJson[nIdx].GetValue().ToString();
    }

    /// <summary>
    /// This and the other Is checks look only at the first key. On a match they parse its value
    /// into their static field.
    /// </summary>
    public static bool IsDev(JsonObject json)
    {
        string key = GetKey(json, 0);
        if (null == key)
            return false;
        if (0 == key.CompareTo("DEV"))
        {
            nDevVer = int.Parse(GetValue(json, 0));
            return true;
        }
        return false;
    }

    public static bool IsE1(JsonObject json)
    {
        string key = GetKey(json, 0);
        if (null == key)
            return false;
        if (0 == key.CompareTo("E1"))
        {
            nSensorErrorCode = int.Parse(GetValue(json, 0));
            return true;
        }
        return false;
    }

    public static int GetSTime( JsonObject json )
    {
        try
        {
            var cJson = (JsonObjectCollection)json;
            // A missing key or an unparsable value returns 0, the same as a real 0.
            var strValue = cJson["S"].GetValue().ToString();
            return Convert.ToInt32(strValue);
        }
        catch
        {
            return 0;
        }
    }

    public static int GetMTime(JsonObject json)
    {
        try
        {
            var cJson = (JsonObjectCollection)json;
            var strValue = cJson["M"].GetValue().ToString();
            return Convert.ToInt32(strValue);
        }
        catch
        {
            return 0;
        }
    }

    public static double GetTemp( JsonObject json )
    {
        try
        {
            var cJson = (JsonObjectCollection)json;
            var strValue = cJson["T"].GetValue().ToString();
            // The value is also kept in temp for ToPosition. On failure, temp keeps its old value
            // while 0.0 is returned.
            temp = Convert.ToDouble(strValue);
            return temp;
        }
        catch
        {
            return 0.0;
        }
    }

    public static bool IsERR( JsonObject json )
    {
        string key = GetKey(json, 0);
        if (null == key)
            return false;
        if (0 == key.CompareTo("ERR"))
        {
            nErrorCode = int.Parse(GetValue(json, 0));
            return true;
        }
        return false;
    }

    public static bool IsResetCode(JsonObject json)
    {
        string key = GetKey(json, 0);
        if (null == key)
            return false;
        if (0 == key.CompareTo("RESET"))
        {
            nResetCode = int.Parse(GetValue(json, 0));
            return true;
        }
        return false;
    }

    public static bool IsKey(JsonObject json)
    {
        string key = GetKey(json, 0);
        if (null == key)
            return false;
        if (0 == key.CompareTo("KEY"))
        {
            // KEY only signals a match, and its value is not read.
            return true;
        }
        return false;
    }

    public static bool IsHitCount(JsonObject json)
    {
        string key = GetKey(json, 0);
        if (null == key)
            return false;
        if (0 == key.CompareTo("HC"))
        {
            // HC reads two entries: the first holds the hit count and the second the error count.
            nHitCount = int.Parse(GetValue(json, 0));
            nErrorCount = int.Parse(GetValue(json, 1));
            return true;
        }
        return false;
    }
}
