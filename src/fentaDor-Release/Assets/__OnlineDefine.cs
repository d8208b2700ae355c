using UnityEngine;

/// <summary>
/// 온라인 게임 관련 정의 및 유틸리티
/// </summary>
public static class OnlineDefine
{
    // 연결 상태
    public enum ConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
        Reconnecting
    }

    // 게임 상태
    public enum GameState
    {
        Disconnected,
        Connecting,
        Lobby
    }

    // 플레이어 프로필 (DTO)
    [System.Serializable]
    public class PlayerProfile
    {
        public int id;
        public string name;

        public static PlayerProfile FromDictionary(System.Collections.Generic.Dictionary<string, object> dict)
        {
            var profile = new PlayerProfile();
            if (dict.TryGetValue("id", out var idObj))
                profile.id = System.Convert.ToInt32(idObj);
            if (dict.TryGetValue("name", out var nameObj))
                profile.name = nameObj.ToString();
            return profile;
        }
    }

    // 유저 정보 (다른 플레이어)
    [System.Serializable]
    public class ChatUser
    {
        public int id;
        public string name;

        public static ChatUser FromDictionary(System.Collections.Generic.Dictionary<string, object> dict)
        {
            var user = new ChatUser();
            if (dict.TryGetValue("id", out var idObj))
                user.id = System.Convert.ToInt32(idObj);
            if (dict.TryGetValue("name", out var nameObj))
                user.name = nameObj.ToString();
            return user;
        }
    }

    // 디바이스 ID 관리
    private static string _cloneSuffix = null;

    private static string GetCloneSuffix()
    {
        if (_cloneSuffix != null)
            return _cloneSuffix;

        _cloneSuffix = "";
        return _cloneSuffix;
    }

    private static string GetPrefsKey(string baseKey)
    {
        return baseKey + GetCloneSuffix();
    }

    /// <summary>
    /// 고유 디바이스 ID 가져오기 (기존 MHSerialInterface 사용)
    /// </summary>
    public static string GetDeviceId()
    {
        // 기존 시스템의 MachineID 사용
        return MHSerialInterface.strMachineID;
    }

    /// <summary>
    /// 저장된 플레이어 이름 가져오기
    /// </summary>
    public static string GetSavedPlayerName()
    {
        // 기존 시스템의 userID 사용
        return MHSerialInterface.userID;
    }

    /// <summary>
    /// 플레이어 이름 저장
    /// </summary>
    public static void SavePlayerName(string name)
    {
        PlayerPrefs.SetString(GetPrefsKey("PlayerName"), name);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// ParrelSync 클론인지 확인
    /// </summary>
    public static bool IsParrelSyncClone()
    {
        return !string.IsNullOrEmpty(GetCloneSuffix());
    }
}
