/*
 * Keeps shooter records (name, score, class) in one shared JSON array and moves them to and from a
 * file under the documents path. Saving takes two calls in order: SaveRankDataSetting rebuilds the
 * array from a list, then SaveData writes the array's text through LibAES256. Loading is the
 * reverse: LoadData fills the array from the file, then LoadShooterDataSetting appends its entries
 * to a list.
 */
using System;
using UnityEngine;
using System.IO;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

public class FileMgr : Singleton<FileMgr>
{
    JArray jArray;
    public void Initailze()
	{

	}

    public void SaveData(string strPath)
    {
        try
        {
            MHFileManager.CreateDirectory("Output");
            LibAES256.Instance.Write(MHFileManager.PathForDocumentsFile(strPath), jArray.ToString());
        }
        catch (Exception ex)
        {
            Debug.Log(ex);
            Debug.Log("File Write Fall");
        }
    }

    /// <summary>
    /// The current Define.shooterData is deep-copied onto the caller's list when newdata is true,
    /// so that list grows. Nothing is rebuilt while Define.shooterData is null, even when newdata
    /// is false.
    /// </summary>
    public void SaveRankDataSetting(List<Define.ShooterData> shooterList,bool newdata=true)
    {
        if (Define.shooterData == null) return;
        if (newdata)
            shooterList.Add(Define.shooterData.DeepCopy());
		jArray = new JArray();

        for (int i = 0; i < shooterList.Count; i++)
        {
            JObject obj = new JObject();
            obj.Add("Name", shooterList[i].Name.ToString());
            obj.Add("Score", shooterList[i].Score.ToString());
            obj.Add("Class", shooterList[i].Class.ToString());
            jArray.Add(obj);
        }
    }
    public void LoadData(string strPath)
    {
        // A missing file or any read or parse failure leaves an empty array, so
        // LoadShooterDataSetting then adds nothing.
        jArray = null;
        try
        {
            Debug.Log(MHFileManager.PathForDocumentsFile(strPath));
            if (File.Exists(MHFileManager.PathForDocumentsFile(strPath)))
            {
                jArray = JArray.Parse(LibAES256.Instance.Read(MHFileManager.PathForDocumentsFile(strPath)));
            }
            else
            {
                Debug.Log("NO File");
                jArray = new JArray();
            }
        }
        catch (Exception ex)
        {
            jArray = new JArray();
            Debug.LogError(ex);
        }
    }
    public void LoadShooterDataSetting(List<Define.ShooterData> shooterList)
    {
        foreach (JObject elem in jArray)
        {
            Define.ShooterData Data = new Define.ShooterData();
            Data.Name = elem.GetValue("Name").ToString();
            // SaveRankDataSetting stored Score and Class as strings, so they are parsed back to
            // float and int here.
            Data.Score = float.Parse(elem.GetValue("Score").ToString());
            Data.Class = int.Parse(elem.GetValue("Class").ToString());
            shooterList.Add(Data);
        }
    }
}
