/*
 * Accepts a bill message string and does nothing with it.
 */
using UnityEngine;

public class MHSerialMsgBill
{
    public static void Bill(string a)
    {
    }
}
