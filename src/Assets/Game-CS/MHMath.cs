/*
 * Loads an external assembly once and reaches a type inside it only through reflection. The
 * singleton constructor finds and loads the file, then creates one instance of that type.
 * SetMathConfig passes a JsonObject to that instance's settings method. PositionXY runs its
 * calculation and returns the difference of two result fields it reads back.
 */
using UnityEngine;
using System.IO;
using System.Net.Json;
using System;

public class NewMath : Singleton<NewMath>
{
    private Type newMath_type;
    private object newMath_ins;
    private NewMath()
    {
        string[] filePaths = null;
        string fileName = null;
        filePaths = Directory.GetFiles(@"C:\\FentaDor\\Fentador\\Launcher\\Output\\Sensor_dll");
        for (int i = 0; i < filePaths.Length; i++)
        {
            // If several file paths contain NewMath, the last one in the listing is loaded.
            if (filePaths[i].Contains("NewMath"))
            {
                fileName = filePaths[i];
            }
        }

        var assembly = System.Reflection.Assembly.LoadFrom(fileName);
        newMath_type = assembly.GetType("FentadorMath.NewMath");
        // Type and instance are kept, so every later call reuses this same object and its state.
        newMath_ins = Activator.CreateInstance(newMath_type);
        
    }

    public void SetMathConfig(JsonObject jObject)
    {
        // A null config is ignored, so earlier settings stay in effect.
        if (null == jObject)
            return;
        var method = newMath_type.GetMethod("SetSetting", new[] { typeof(JsonObject) });
        object[] methodParam = { jObject };
        method.Invoke(newMath_ins, methodParam);
    }

    /// <summary>
    /// 좌표 반환
    /// </summary>
    public double[] PositionXY(int a, int b, int c, int d, double temp, int inch, int subType)
    {
        
        var method = newMath_type.GetMethod("NewFiguresStart");
        object[] methodParam = { a, b, c, d, temp, inch, subType };
        method.Invoke(newMath_ins, methodParam);

        var convert_point_field = newMath_type.GetField("convert_point");
        var convert_offset_field = newMath_type.GetField("convert_offset");
        var convert_point = convert_point_field.GetValue(newMath_ins);
        var convert_point_x = (double)convert_point.GetType().GetField("x").GetValue(convert_point);
        var convert_point_y = (double)convert_point.GetType().GetField("y").GetValue(convert_point);
        var convert_offset = convert_offset_field.GetValue(newMath_ins);
        var convert_offset_x = (double)convert_offset.GetType().GetField("x").GetValue(convert_offset);
        var convert_offset_y = (double)convert_offset.GetType().GetField("y").GetValue(convert_offset);

        // Each axis is point minus offset. For example, point (120, 40) with offset (20, 10) gives
        // {100, 30}.
        var value = new double[] { convert_point_x - convert_offset_x, convert_point_y - convert_offset_y };
        return value;
    }

}
