/// <summary>
/// 다국어 문자열 조각 정의.
/// 정적 래퍼 클래스로 LocalizationManager에 위임한다.
/// </summary>
public static class Loc
{
    /// <summary>
    /// Falls back to the key when the manager reads as null; otherwise GetText, which also returns
    /// the key until initialization ends.
    /// </summary>
    public static string Get(string key)
    {
        if (LocalizationManager.Instance == null)
            return key;
        return LocalizationManager.Instance.GetText(key);
    }

    public static string Get(string key, params object[] args)
    {
        if (LocalizationManager.Instance == null)
            return key;
        return LocalizationManager.Instance.GetText(key, args);
    }

    /// <summary>
    /// Without a manager these report "ko" and not ready, matching the manager's own starting
    /// values.
    /// </summary>
    public static string CurrentLanguage
    {
        get
        {
            return LocalizationManager.Instance?.CurrentLanguage ?? "ko";
        }
    }

    public static bool IsReady
    {
        get
        {
            return LocalizationManager.Instance?.IsInitialized ?? false;
        }
    }
}
