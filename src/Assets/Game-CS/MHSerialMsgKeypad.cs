/*
 * Cleans keypad serial text and recognises the ARCADE message.
 */
using System;
using System.Net.Json;

public class MHSerialMsgKeypad
{
    public static string Validate( string data )
    {
        try
        {
            // Every brace is removed, so "{5}" becomes "5", while "{}" leaves nothing and returns
            // null.
            data = data.Replace("{", "");
            data = data.Replace("}", "");
            if (0 >= data.Length)
            {
                return null;
            }
            return data;
        }
        catch
        {
            return null;
        }
    }

    public static bool IsDev( string msg )
    {
        if (null == msg)
            return false;
        // True only when the message compares equal to ARCADE.
        if (0 == msg.CompareTo("ARCADE"))
            return true;
        return false;
    }
}
