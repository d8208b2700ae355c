/*
 * Resolves paths from Unity's data paths and wraps System.IO to move, find, read, write and delete
 * files and folders. Most helpers build paths in one shared static StringBuilder, m_sb. Each
 * helper clears m_sb before use and takes its string before calling another helper that clears it
 * again, so calls must not overlap across threads. The JSON loaders first try a stored copy, read
 * through LibAES256 and parsed by MHJsonParser. If that fails they fall back to an encrypted
 * TextAsset under Resources/Config, and ReadLevel and ReadGameConfig then save that default back
 * under Output. CreateFile records whether the last ReadGameConfig or LoadATS call had to use the
 * bundled default.
 */
using System;
using System.Text;
using System.IO;
using UnityEngine;
using System.Net.Json;
using System.Diagnostics;

public class MHFileManager
{
    /// <summary>
    /// Shared scratch buffer for path building. Each user sets Length to 0 first and calls ToString
    /// before handing off, because the next helper reuses the same buffer.
    /// </summary>
    static StringBuilder m_sb = new StringBuilder();
    

    /// <summary>
    /// Set to false at the start of ReadGameConfig and LoadATS, and set to true whenever either one
    /// falls back to the bundled Resources default. Callers read it after the call returns.
    /// </summary>
    public static bool CreateFile { get; private set; }

    /// <summary>
    /// Drops the last n '/'-separated segments of Application.dataPath and returns the rest with a
    /// trailing slash. Example: "D:/A/B/Game_Data" splits into four parts, so n = 1 keeps three and
    /// yields "D:/A/B/". Returns null when n is at least the segment count.
    /// </summary>
    public static string GetDataPath(int n)
    {
        string[] strDataPath = Application.dataPath.Split('/');

        int nLength = strDataPath.Length - n;
        if (nLength <= 0) return null;

        int i = 0;
        // Clears the shared buffer. GetPath and GetPathExe get this result as a separate string
        // before they clear the buffer again.
        m_sb.Length = 0;
        for (i = 0; i < nLength; i++)
        {
            m_sb.Append(strDataPath[i]);
            m_sb.Append("/");
        }

        return m_sb.ToString();
    }
    /// <summary>
    /// Appends strDirName to dataPath with four segments removed. If GetDataPath returns null,
    /// Append adds nothing and the result is just strDirName.
    /// </summary>
    public static string GetPath(string strDirName)
    {
        string strDataPath = GetDataPath(4);

        m_sb.Length = 0;
        m_sb.Append(strDataPath);
        m_sb.Append(strDirName);

        return m_sb.ToString();
    }
    /// <summary>
    /// Builds the executable path beside the data folder: dataPath minus its last segment, then
    /// productName, then ".exe".
    /// </summary>
    public static string GetPathExe()
    {
        string strDataPath = GetDataPath(1);

        m_sb.Length = 0;
        m_sb.Append(strDataPath);
        m_sb.Append(Application.productName);
        m_sb.Append(".exe");

        return m_sb.ToString();
    }
    /// <summary>
    /// Moves only when source exists and destination does not. In both of the other cases it
    /// returns false without touching the disk.
    /// </summary>
    public static bool MoveFile(string source, string destination)
    {
        if (File.Exists(source))
        {
            if (File.Exists(destination))
                return false;

            File.Move(source, destination);
        }
        else
            return false;

        return true;
    }
    /// <summary>
    /// Directory counterpart of MoveFile with the same rules: the source must exist and the
    /// destination must not.
    /// </summary>
    public static bool MoveDir(string source, string destination)
    {
        if (Directory.Exists(source))
        {
            if (Directory.Exists(destination))
                return false;

            Directory.Move(source, destination);
        }
        else
            return false;

        return true;
    }

    /// <summary>
    /// Returns the first top-level file, in GetFiles order, whose last four characters compare
    /// equal to ".exe". Subfolders are not searched, and the result is null when dir is missing or
    /// nothing matches.
    /// </summary>
    public static string FindExeFile(string dir)
    {
        if (!Directory.Exists(dir))
            return null;

        string[] source = Directory.GetFiles(dir);

        foreach (string s in source)
        {
            string ext = s.Substring(s.Length - 4, 4);
            if (ext.CompareTo(".exe") == 0)
            {
                return s;
            }
        }

        return null;
    }

    /// <summary>
    /// Compares only the name part of each top-level file path with strFileName and returns the
    /// full path of the match, or null.
    /// </summary>
    public static string FindFile(string dir, string strFileName)
    {
        if (!Directory.Exists(dir))
            return null;

        string[] source = Directory.GetFiles(dir);

        foreach (string s in source)
        {
            if (Path.GetFileName(s).CompareTo(strFileName) == 0)
            {
                return s;
            }
        }

        return null;
    }

    /// <summary>
    /// Creates strPath under a platform base. On Android the base is the parent of
    /// persistentDataPath; elsewhere it is the folder two levels above dataPath. On Android and
    /// desktop this is the same base PathForDocumentsFile uses, so Write can create Output where
    /// the file will go. A rooted strPath replaces the base in Path.Combine.
    /// </summary>
    public static void CreateDirectory(string strPath)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            string pathABS = Application.persistentDataPath;
            pathABS = pathABS.Substring(0, pathABS.LastIndexOf('/'));
            pathABS = Path.Combine(pathABS, strPath);

            if (Directory.Exists(pathABS))
            {
                return;
            }
            else
            {
                Directory.CreateDirectory(pathABS);
            }
        }
        else
        {
            string pathABS = Application.dataPath;
            pathABS = pathABS.Substring(0, pathABS.LastIndexOf('/'));
            // Second cut, for example "D:/A/B/Game_Data" becomes "D:/A/B" and then "D:/A".
            pathABS = pathABS.Substring(0, pathABS.LastIndexOf('/'));
            pathABS = Path.Combine(pathABS, strPath);
            
            if (Directory.Exists(pathABS))
            {
                return;
            }
            else
            {
                
                Directory.CreateDirectory(pathABS);
            }
        }
    }

    /// <summary>
    /// Sizes the buffer from the stream length and fills it. Returns null when the file is missing,
    /// so callers can test for null instead of catching.
    /// </summary>
    public static byte[] ReadFile(string strPath)
    {
        byte[] data = null;
        FileStream fs;

        if (File.Exists(strPath) == false) return null;

        fs = new FileStream(strPath, System.IO.FileMode.Open, FileAccess.Read);

        data = new byte[fs.Length];
        fs.Read(data, 0, data.Length);
        fs.Close();

        return data;
    }
    /// <summary>
    /// Joins folder and name with '/' and passes the finished string before the inner ReadFile
    /// touches m_sb.
    /// </summary>
    public static byte[] ReadFile(string strPath, string strFileName)
    {
        m_sb.Length = 0;
        m_sb.Append(strPath);
        m_sb.Append("/");
        m_sb.Append(strFileName);

        return ReadFile(m_sb.ToString());
    }

    /// <summary>
    /// Decodes with Encoding.Default, the same encoding the string WriteFile overloads use to
    /// encode.
    /// </summary>
    public static string ReadFileToString(string strPath, string strFileName)
    {
        m_sb.Length = 0;
        m_sb.Append(strPath);
        m_sb.Append("/");
        m_sb.Append(strFileName);

        byte[] data = ReadFile(m_sb.ToString());
        if (data == null)
            return null;

        return Encoding.Default.GetString(data);
    }
    /// <summary>
    /// Passes strPath/strDir as the folder; the two-part ReadFile then rebuilds m_sb with the file
    /// name appended.
    /// </summary>
    public static string ReadFileToString(string strPath, string strDir, string strFileName)
    {
        m_sb.Length = 0;
        m_sb.Append(strPath);
        m_sb.Append("/");
        m_sb.Append(strDir);

        byte[] data = ReadFile(m_sb.ToString(), strFileName);
        if (data == null)
            return null;

        return Encoding.Default.GetString(data);
    }

    /// <summary>
    /// Base writer. FileMode.Create replaces any existing file, and other modes such as Append go
    /// straight to FileStream. Returns true whenever no exception escapes.
    /// </summary>
    public static bool WriteFile(string strPath, byte[] bytes, System.IO.FileMode mode = System.IO.FileMode.Create)
    {
        FileStream fs = new FileStream(strPath, mode, FileAccess.Write);
        fs.Write(bytes, 0, bytes.Length);
        fs.Close();
        
        return true;
    }
    /// <summary>
    /// CreateDirectory does not use m_sb, so appending the file name after that call continues the
    /// same path. CreateDirectory resolves strPath/strDir against its own platform base unless that
    /// path is rooted, while the file path is used as built.
    /// </summary>
    public static bool WriteFile(string strPath, string strDir,  string strFileName, string strData)
    {
        m_sb.Length = 0;
        m_sb.Append(strPath);
        m_sb.Append("/");
        m_sb.Append(strDir);
        CreateDirectory(m_sb.ToString());
        m_sb.Append("/");
        m_sb.Append(strFileName);

        string filePath = m_sb.ToString();
        byte[] byteData = Encoding.Default.GetBytes(strData);
        WriteFile(filePath, byteData);

        return true;
    }
    /// <summary>
    /// Same steps as the string overload but writes the bytes as given, without encoding.
    /// </summary>
    public static bool WriteFile(string strPath, string strDir, string strFileName, byte[] bytes)
    {
        m_sb.Length = 0;
        m_sb.Append(strPath);
        m_sb.Append("/");
        m_sb.Append(strDir);
        CreateDirectory(m_sb.ToString());
        m_sb.Append("/");
        m_sb.Append(strFileName);

        WriteFile(m_sb.ToString(), bytes);

        return true;
    }

    /// <summary>
    /// Ensures strPath exists through CreateDirectory, then writes strPath/strFileName with
    /// FileMode.Create.
    /// </summary>
    public static bool WriteFile(string strPath, string strFileName, byte[] byteData)
    {
        CreateDirectory(strPath);
        m_sb.Length = 0;
        m_sb.Append(strPath);
        m_sb.Append("/");
        m_sb.Append(strFileName);
        WriteFile(m_sb.ToString(), byteData);

        return true;
    }
    /// <summary>
    /// String variant that forwards mode, so FileMode.Append adds text to the end of an existing
    /// file.
    /// </summary>
    public static bool WriteFile(string strPath, string strFileName, string strData, System.IO.FileMode mode = System.IO.FileMode.Create)
    {
        CreateDirectory(strPath);
        m_sb.Length = 0;
        m_sb.Append(strPath);
        m_sb.Append("/");
        m_sb.Append(strFileName);

        string filePath = m_sb.ToString();
        byte[] byteData = Encoding.Default.GetBytes(strData);
        WriteFile(filePath, byteData, mode);

        return true;
    }

    /// <summary>
    /// Sets every file under strPath, at any depth, to Normal attributes, for example clearing
    /// read-only so later deletes or overwrites are not refused. Folders themselves keep their
    /// attributes.
    /// </summary>
    public static void SetFileAttribute(string strPath)
    {
        if (!Directory.Exists(strPath)) return;

        
        DirectoryInfo dirinfo = new DirectoryInfo(strPath);
        FileInfo[] fi = dirinfo.GetFiles("*.*", SearchOption.AllDirectories);
        foreach (FileInfo file in fi)
            file.Attributes = FileAttributes.Normal;
    }
    /// <summary>
    /// A missing file is skipped without error.
    /// </summary>
    public static void DeleteFile(string strPath)
    {
        if (!File.Exists(strPath)) return;

        File.Delete(strPath);
    }
    /// <summary>
    /// Empties strPath/strDirectoryName but keeps the folder: top-level files are deleted first,
    /// then each subfolder with its contents. A missing folder does nothing.
    /// </summary>
    public static void DeleteFiles(string strPath, string strDirectoryName)
    {
        m_sb.Length = 0;
        m_sb.Append(strPath);
        m_sb.Append("/");
        m_sb.Append(strDirectoryName);

        string strPathDir = m_sb.ToString();
        if (!Directory.Exists(strPathDir)) return;

        string[] files = Directory.GetFiles(strPathDir);
        for (int i = files.Length - 1; i >= 0; i--)
        {
            File.Delete(files[i]);
        }
        
        string[] directory = Directory.GetDirectories(strPathDir);
        for (int i = directory.Length - 1; i >= 0; i--)
        {
            Directory.Delete(directory[i], true);
        }
    }
    /// <summary>
    /// Removes strPath/strDirectoryName together with everything inside it; a missing folder does
    /// nothing.
    /// </summary>
    public static void DeleteFolder(string strPath, string strDirectoryName)
    {
        m_sb.Length = 0;
        m_sb.Append(strPath);
        m_sb.Append("/");
        m_sb.Append(strDirectoryName);

        string strPathDir = m_sb.ToString();
        if (!Directory.Exists(strPathDir)) return;

        Directory.Delete(strPathDir, true);
    }

    public static bool IsDirectory(string strPath, string strDirectoryName)
    {
        m_sb.Length = 0;
        m_sb.Append(strPath);
        m_sb.Append("/");
        m_sb.Append(strDirectoryName);
        if (!Directory.Exists(m_sb.ToString())) return false;

        return true;
    }
    public static bool IsFile(string strPath, string strFileName)
    {
        m_sb.Length = 0;
        m_sb.Append(strPath);
        m_sb.Append("/");
        m_sb.Append(strFileName);

        if (!File.Exists(m_sb.ToString())) return false;

        return true;
    }
    /// <summary>
    /// Depth-first search that returns true as soon as any file exists in strPath or below it, and
    /// false for a tree of empty folders. strPath must exist, since no existence check is made.
    /// </summary>
    public static bool IsFiles(string strPath)
    {
        string[] strFiles = Directory.GetFiles(strPath);
        if (strFiles.Length > 0) return true;

        string[] strDirs = Directory.GetDirectories(strPath);
        foreach (string strDir in strDirs)
        {
            if (IsFiles(strDir)) return true;
        }

        return false;
    }
    
    /// <summary>
    /// Maps a relative name to a platform base. On iOS the base is a Documents folder, found by
    /// dropping the last five characters of dataPath and then the segment before them. On Android
    /// it is the parent of persistentDataPath, and elsewhere the folder two levels above dataPath.
    /// A rooted filename comes back from Path.Combine unchanged, which the Android loaders rely on.
    /// </summary>
    public static string PathForDocumentsFile(string filename)
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            string path = Application.dataPath.Substring(0, Application.dataPath.Length - 5);
            path = path.Substring(0, path.LastIndexOf('/'));
            return Path.Combine(Path.Combine(path, "Documents"), filename);
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            string path = Application.persistentDataPath;
            path = path.Substring(0, path.LastIndexOf('/'));
            return Path.Combine(path, filename);
        }
        else
        {
            string path = Application.dataPath;
            path = path.Substring(0, path.LastIndexOf('/'));
            path = path.Substring(0, path.LastIndexOf('/'));
            return Path.Combine(path, filename);
        }
    }
    public static bool ExistsFile(string path)
    {
        if(File.Exists(path))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// StreamingAssets location built directly from dataPath; ReadLevel and ReadGameConfig use it
    /// as their second source.
    /// </summary>
    static string LoadStreamingAssetsPath(string file)
    {
        return string.Format("{0}/StreamingAssets/{1}", Application.dataPath, file);
    }

    /// <summary>
    /// Off Android it tries Launcher/Output/setting under the documents base, then a fixed absolute
    /// path. On Android it tries a path built two levels above persistentDataPath, then a fixed
    /// external-storage path. A missing file is turned into an exception, so one catch handles
    /// absence as well as read or parse errors by loading Resources/Config/setting. That default is
    /// not written back.
    /// </summary>
    public static JsonObject ReadConfig()
    {
        JsonObject data;

        if(Application.platform != RuntimePlatform.Android)
        {
            try
            {
                string testDocPath = "Launcher/Output/setting";
                string sendDocPath = @"C:\FentaDor\FentaDor\Launcher\Output\setting";

                if (ExistsFile(PathForDocumentsFile(testDocPath)))
                {
                    data = SingletonA<MHJsonParser>.Instance.parse(Read(PathForDocumentsFile(testDocPath)));
                }
                else if (ExistsFile(sendDocPath))
                {
                    data = SingletonA<MHJsonParser>.Instance.parse(Read(sendDocPath));
                }
                else
                {
                    throw new FileNotFoundException();
                }
            }
            catch (Exception e)
            {
                data = SingletonA<MHJsonParser>.Instance.parse(LoadResourceTextfile("setting.json"));
            }
        }
        else
        {
            try
            {
                string testDocPath = @"/storage/emulated/0/Android/data/com.fentador.smt/Output/setting";
                string sendDocPath = "com.fentador.smt/Output/setting";

                string pathABS = Application.persistentDataPath;
                pathABS = pathABS.Substring(0, pathABS.LastIndexOf('/'));
                pathABS = pathABS.Substring(0, pathABS.LastIndexOf('/'));
                // pathABS is rooted, so PathForDocumentsFile below returns it unchanged.
                pathABS = Path.Combine(pathABS, sendDocPath);

                if (ExistsFile(PathForDocumentsFile(pathABS)))
                {
                    data = SingletonA<MHJsonParser>.Instance.parse(Read(PathForDocumentsFile(pathABS)));
                }
                else if (ExistsFile(testDocPath))
                {
                    data = SingletonA<MHJsonParser>.Instance.parse(Read(testDocPath));
                }
                else
                {
                    throw new FileNotFoundException();
                }
            }
            catch (Exception e)
            {
                data = SingletonA<MHJsonParser>.Instance.parse(LoadResourceTextfile("setting.json"));
            }
        }

        return data;
    }

    /// <summary>
    /// Loads Resources/Config/&lt;name&gt; with ".json" removed, for example "setting.json" becomes
    /// "Config/setting". It decrypts the asset's bytes with LibAES256.ReadText and returns null for
    /// an empty asset.
    /// </summary>
    static string LoadResourceTextfile(string path)
    {
        path = path.Replace(".json", "");
        UnityEngine.TextAsset targetFile = Resources.Load<UnityEngine.TextAsset>(string.Format("Config/{0}", path));
        if (targetFile.bytes == null || targetFile.text == null || (targetFile.text == ""))
            return null;

        LibAES256 aes = Singleton<LibAES256>.Instance;
        return aes.ReadText(targetFile.bytes);
    }

    /// <summary>
    /// Same lookup order and fallback as ReadConfig, but the file is named by inch and the default
    /// comes from Resources/Config/&lt;inch&gt;.
    /// </summary>
    public static JsonObject ReadSensorConfig(string inch)
    {
        JsonObject data;

        if(Application.platform != RuntimePlatform.Android)
        {
            try
            {
                string testDocPath = string.Format(@"Launcher/Output/{0}", inch);
                string sendDocPath = string.Format(@"C:\FentaDor\FentaDor\Launcher\Output\{0}", inch);

                if (ExistsFile(PathForDocumentsFile(testDocPath)))
                {
                    data = SingletonA<MHJsonParser>.Instance.parse(Read(PathForDocumentsFile(testDocPath)));
                }
                else if (ExistsFile(sendDocPath))
                {
                    data = SingletonA<MHJsonParser>.Instance.parse(Read(sendDocPath));
                }
                else
                {
                    throw new FileNotFoundException();
                }
            }
            catch (Exception e)
            {

                data = SingletonA<MHJsonParser>.Instance.parse(LoadResourceTextfile(string.Format("{0}.json", inch)));
            }
        }
        else
        {
            try
            {
                string testDocPath = string.Format(@"/storage/emulated/0/Android/data/com.fentador.smt/Output/{0}", inch);
                string sendDocPath = string.Format(@"com.fentador.smt/Output/{0}", inch);

                string pathABS = Application.persistentDataPath;
                pathABS = pathABS.Substring(0, pathABS.LastIndexOf('/'));
                pathABS = pathABS.Substring(0, pathABS.LastIndexOf('/'));
                pathABS = Path.Combine(pathABS, sendDocPath);

                if (ExistsFile(PathForDocumentsFile(pathABS)))
                {
                    data = SingletonA<MHJsonParser>.Instance.parse(Read(PathForDocumentsFile(pathABS)));
                }
                else if (ExistsFile(testDocPath))
                {
                    data = SingletonA<MHJsonParser>.Instance.parse(Read(testDocPath));
                }
                else
                {
                    throw new FileNotFoundException();
                }
            }
            catch (Exception e)
            {
                data = SingletonA<MHJsonParser>.Instance.parse(LoadResourceTextfile(string.Format("{0}.json", inch)));

            }
        }



        return data;
    }

    /// <summary>
    /// Returns the "level" array from the first source that works: Output/level under the documents
    /// base, then StreamingAssets/level, then the bundled level.json. The last two are saved to
    /// Output/level, so later calls take the first branch. A failing cast or missing key in the
    /// first two paths also lands in the fallback.
    /// </summary>
    public static JsonArrayCollection ReadLevel()
    {
        JsonArrayCollection m_Level = null;
        JsonObject level = null;

        try
        {
            if (ExistsFile(PathForDocumentsFile("Output/level")))
            {
                level = SingletonA<MHJsonParser>.Instance.parse(Read(PathForDocumentsFile("Output/level")));
                m_Level = (JsonArrayCollection)((JsonObjectCollection)level)["level"];
            }
            else
            {
                // The StreamingAssets copy is read with File.ReadAllText rather than Read, so it
                // is expected as plain JSON text.
                level = SingletonA<MHJsonParser>.Instance.parse(File.ReadAllText(LoadStreamingAssetsPath("level")));
                Write("Output/level", level);
                m_Level = (JsonArrayCollection)((JsonObjectCollection)level)["level"];
            }
        }
        catch (Exception e)
        {
            level = SingletonA<MHJsonParser>.Instance.parse(LoadResourceTextfile("level.json"));

            Write("Output/level", level);
            m_Level = (JsonArrayCollection)((JsonObjectCollection)level)["level"];
        }

        return m_Level;
    }

    /// <summary>
    /// Loads Output/&lt;paths&gt; from the documents base, or else StreamingAssets/&lt;paths&gt;
    /// through Read, saving the latter to Output. An exception, a null result, an empty ToString or
    /// a result that prints as "0" each switch to Resources/Config/&lt;paths&gt;. That default is
    /// saved over Output/&lt;paths&gt; and sets CreateFile.
    /// </summary>
    public static JsonObject ReadGameConfig(string paths)
    {
        CreateFile = false;
        // This local named File hides System.IO.File for the rest of the method.
        JsonObject File = null;

        try
        {
            if (ExistsFile(PathForDocumentsFile("Output/" + paths)))
            {
                File = SingletonA<MHJsonParser>.Instance.parse(Read(PathForDocumentsFile("Output/" + paths)));
            }
            else
            {
                File = SingletonA<MHJsonParser>.Instance.parse(Read(LoadStreamingAssetsPath(paths)));
                Write("Output/" + paths, File);
            }
        }
        catch
        {
            CreateFile = true;
            File = SingletonA<MHJsonParser>.Instance.parse(LoadResourceTextfile(string.Format("{0}.json", paths)));
            Write("Output/" + paths, File);
        }

        if (File == null)
        {
            CreateFile = true;
            File = SingletonA<MHJsonParser>.Instance.parse(LoadResourceTextfile(string.Format("{0}.json", paths)));
            Write("Output/" + paths, File);
        }
        else
        {
            if (File.ToString().Length > 0)
            {
                // A parse that prints as "0" is treated like an empty result.
                if (File.ToString().Equals("0"))
                {
                    CreateFile = true;
                    File = SingletonA<MHJsonParser>.Instance.parse(LoadResourceTextfile(string.Format("{0}.json", paths)));
                    Write("Output/" + paths, File);
                }
            }
            else
            {
                CreateFile = true;
                File = SingletonA<MHJsonParser>.Instance.parse(LoadResourceTextfile(string.Format("{0}.json", paths)));
                Write("Output/" + paths, File);
            }
        }

        return File;
    }

    /// <summary>
    /// Every encrypted read here goes through LibAES256, and its string is what MHJsonParser.parse
    /// receives.
    /// </summary>
    public static string Read(string path)
    {
        return Singleton<LibAES256>.Instance.Read(path);
    }

    /// <summary>
    /// Saves the text of jObject under the documents base after creating Output. Every caller
    /// passes a path starting with "Output/". Errors are only logged, so a failed save never aborts
    /// a load.
    /// </summary>
    public static void Write(string path, JsonObject jObject)
    {
        try
        {
            CreateDirectory("Output");
            path = PathForDocumentsFile(path);

            Singleton<LibAES256>.Instance.Write(path, jObject.ToString());
        }
        catch(Exception)
        {
            UnityEngine.Debug.Log("File Write Fall");
        }
    }

    /// <summary>
    /// True when any running process name contains _sCheckName as a case-sensitive substring, so an
    /// empty name matches any process. Any exception, for example when listing processes is
    /// refused, yields false.
    /// </summary>
    public static bool ProcessCheck(string _sCheckName)
    {
        try
        {
            Process[] useProcess;
            useProcess = Process.GetProcesses();
            int nCnt = 0;

            for (int i = 0; i < useProcess.Length; i++)
            {
                if (useProcess[i].ProcessName.Contains(_sCheckName))
                {
                    nCnt++;
                }
            }

            if (nCnt == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Off Android it reads Output/ats.bin under the documents base, then a fixed absolute path. On
    /// Android it reads from a fixed external-storage folder, which is created first. On any
    /// failure the stored copy is deleted, CreateFile is set, and Resources/Config/ATSCheck is
    /// used. Unlike ReadGameConfig, this method does not write the default back.
    /// </summary>
    public static JsonObject LoadATS()
    {
        CreateFile = false;
        JsonObject data;

        if(Application.platform != RuntimePlatform.Android)
        {
            try
            {
                string testDocPath = string.Format(@"Output/ats.bin");
                string sendDocPath = @"C:\FentaDor\FentaDor\Launcher\Output\ats.bin";

                if (ExistsFile(PathForDocumentsFile(testDocPath)))
                {
                    data = SingletonA<MHJsonParser>.Instance.parse(Read(PathForDocumentsFile(testDocPath)));
                }
                else if (ExistsFile(sendDocPath))
                {
                    data = SingletonA<MHJsonParser>.Instance.parse(Read(sendDocPath));
                }
                else
                {
                    throw new FileNotFoundException();
                }
            }
            catch (Exception e)
            {
                // Deletes the unreadable copy so the next save starts fresh; a failed delete is
                // only logged.
                try
                {
                    string path = PathForDocumentsFile("Output/ats.bin");
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                    UnityEngine.Debug.LogError("Output/ats.bin Remove Ok");
                }
                catch (Exception e2)
                {
                    UnityEngine.Debug.LogError(e2);
                }

                CreateFile = true;
                data = SingletonA<MHJsonParser>.Instance.parse(LoadResourceTextfile("ATSCheck.json"));
            }
        }
        else
        {
            try
            {
                if(!Directory.Exists("/storage/emulated/0/ATS/"))
                {
                    Directory.CreateDirectory("/storage/emulated/0/ATS/");
                }

                string testDocPath = @"/storage/emulated/0/ATS/ats.bin";
                string sendDocPath = @"/storage/emulated/0/ATS/ats.bin";

                string pathABS = Application.persistentDataPath;
                pathABS = pathABS.Substring(0, pathABS.LastIndexOf('/'));
                pathABS = pathABS.Substring(0, pathABS.LastIndexOf('/'));
                // sendDocPath is rooted, so Path.Combine returns it unchanged and both checks
                // below test the same file.
                pathABS = Path.Combine(pathABS, sendDocPath);

                if (ExistsFile(PathForDocumentsFile(pathABS)))
                {
                    data = SingletonA<MHJsonParser>.Instance.parse(Read(PathForDocumentsFile(pathABS)));
                }
                else if (ExistsFile(testDocPath))
                {
                    data = SingletonA<MHJsonParser>.Instance.parse(Read(testDocPath));
                }
                else
                {
                    throw new FileNotFoundException();
                }
            }
            catch (Exception e)
            {
                try
                {
                    string path = "/storage/emulated/0/ATS/ats.bin";
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                    UnityEngine.Debug.LogError("ATS/ats.bin Remove Ok");
                }
                catch (Exception e2)
                {
                    UnityEngine.Debug.LogError(e2);
                }

                CreateFile = true;
                data = SingletonA<MHJsonParser>.Instance.parse(LoadResourceTextfile("ATSCheck.json"));
            }
        }

        return data;
    }

}
