/*
 * Serves the game's translated strings from one Unity Localization string table through a single
 * object kept across scene loads. On creation it waits for the localization system to start and
 * reads a language code from the ATS settings. It then selects the matching locale, or the first
 * available one, before marking itself initialized and raising OnInitialized. Until then every
 * synchronous lookup returns the key unchanged, while GetTextAsync waits for initialization before
 * answering. Lookups also fall back to the key on a missing table, a missing or empty entry, or
 * any exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using Newtonsoft.Json.Linq;

/// <summary>
/// 게임 전역 다국어(Localization) 관리 싱글톤.
/// 씬 전환 시에도 파괴되지 않으며, 언어 초기화와 동기/비동기 텍스트 제공을 담당한다.
/// </summary>
public class LocalizationManager : MonoBehaviour
{
    #region Singleton
    private static LocalizationManager _instance;
    /// <summary>
    /// The getter finds a manager already in the scene or creates a new persistent one, so reading
    /// it can start initialization as a side effect.
    /// </summary>
    public static LocalizationManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<LocalizationManager>();
                if (_instance == null)
                {
                    GameObject go = new GameObject("LocalizationManager");
                    _instance = go.AddComponent<LocalizationManager>();
                    DontDestroyOnLoad(go);
                }
            }
            return _instance;
        }
    }
    #endregion

    #region Settings
    [Header("Settings")]
    [SerializeField] private string settingsFilePath = "Config/language_settings";
    /// <summary>
    /// Replaced by the ATS value when that read succeeds, and kept if the read throws.
    /// </summary>
    [SerializeField] private string defaultLanguage = "ko"; // 한국어 기본
    [SerializeField] private string stringTableName = "UI_StringTable"; // 문자열 테이블 이름

    /// <summary>
    /// Holds the code actually selected, which differs from the requested one after a fallback.
    /// </summary>
    private string currentLanguage = "ko";
    private bool isInitialized = false;
    #endregion

    #region Events
    public event Action OnInitialized;
    public event Action<string> OnLanguageChanged;
    #endregion

    #region Properties
    public bool IsInitialized => isInitialized;
    public string CurrentLanguage => currentLanguage;
    #endregion

    #region Unity Lifecycle
    private void Awake()
    {
        if (_instance == null)
        {
            // The first manager to wake becomes the persistent instance; later ones destroy
            // themselves and return before starting a second initialization.
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (_instance != this)
        {
            Destroy(gameObject);
            return;
        }

        StartCoroutine(InitializeLocalization());
    }
    #endregion

    #region Initialization
    /// <summary>
    /// Localization 시스템 초기화. 설정 파일에서 언어를 읽어 적용한다.
    /// </summary>
    private IEnumerator InitializeLocalization()
    {
        // Localization 시스템 초기화 대기
        yield return LocalizationSettings.InitializationOperation;

        // 설정 파일에서 언어 읽기
        string langCode = LoadLanguageFromATS();

        // 언어 적용
        yield return SetLanguageInternal(langCode);

        // Set only after the locale is applied; GetTextRaw and GetTextAsyncCoroutine both depend
        // on this flag.
        isInitialized = true;
        Debug.Log($"[LocalizationManager] Initialized with language: {currentLanguage}");

        // 초기화 완료 이벤트
        OnInitialized?.Invoke();
    }

    /// <summary>
    /// 설정 파일에서 언어 정보를 읽어온다.
    /// </summary>
    private string LoadLanguageFromFile()
    {
        try
        {
            TextAsset jsonFile = Resources.Load<TextAsset>(settingsFilePath);
            if (jsonFile != null)
            {
                JObject json = JObject.Parse(jsonFile.text);
                string lang = json["language"]?.ToString();
                if (!string.IsNullOrEmpty(lang))
                {
                    Debug.Log($"[LocalizationManager] Loaded language from file: {lang}");
                    return lang;
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[LocalizationManager] Failed to load language settings: {e.Message}");
        }

        Debug.Log($"[LocalizationManager] Using default language: {defaultLanguage}");
        return defaultLanguage;
    }

    /// <summary>
    /// ATS 설정에서 언어 정보를 읽어온다.
    /// </summary>
    public string LoadLanguageFromATS()
    {
        try
        {
            // Reads the Language field from the ATS JSON; on an exception the earlier default
            // stays and is returned.
            defaultLanguage = SingletonA<MHJsonParser>.Instance.GetStringValue(MHFileManager.LoadATS(), "Language");
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[LocalizationManager] Failed to load language settings from ATS: {e.Message}");
        }

        Debug.Log($"[LocalizationManager] Using default language: {defaultLanguage}");
        return defaultLanguage;
    }
    #endregion

    #region Public Methods - Language
    /// <summary>
    /// 언어 변경 (Locale 식별자 코드 기반)
    /// </summary>
    public void SetLanguage(string langCode)
    {
        // Runs asynchronously; OnLanguageChanged fires with the code actually selected once the
        // switch finishes.
        StartCoroutine(SetLanguageCoroutine(langCode));
    }

    private IEnumerator SetLanguageCoroutine(string langCode)
    {
        yield return SetLanguageInternal(langCode);
        OnLanguageChanged?.Invoke(currentLanguage);
    }

    private IEnumerator SetLanguageInternal(string langCode)
    {
        var locales = LocalizationSettings.AvailableLocales.Locales;

        Locale locale = null;
        // Codes must match exactly, so "ko" does not select a locale whose identifier code is
        // "ko-KR".
        foreach (var l in locales)
        {
            if (l.Identifier.Code == langCode)
            {
                locale = l;
                break;
            }
        }

        if (locale != null)
        {
            LocalizationSettings.SelectedLocale = locale;
            currentLanguage = langCode;
            Debug.Log($"[LocalizationManager] Language set to: {langCode}");
        }
        else
        {
            // With no match, the first available locale is used; with no locales at all, nothing
            // changes.
            Debug.LogWarning($"[LocalizationManager] Locale not found: {langCode}, using default");
            // 첫 번째 사용 가능한 Locale로 폴백
            if (locales.Count > 0)
            {
                LocalizationSettings.SelectedLocale = locales[0];
                currentLanguage = locales[0].Identifier.Code;
            }
        }

        // Yields one frame, so the coroutine finishes on the frame after the locale is set.
        yield return null;
    }
    #endregion

    #region Public Methods - Get Text

    /// <summary>
    /// 현재 언어에 맞는 문자열을 반환한다 (동기 방식).
    /// 초기화 전이면 키를 그대로 반환한다.
    /// </summary>
    public string GetText(string key)
    {
        return GetTextRaw(key);
    }

    /// <summary>
    /// 포맷 인자가 있는 문자열을 치환하여 반환한다.
    /// </summary>
    /// <param name="key">문자열 키</param>
    /// <param name="args">포맷 인자 (예: {0}, {1})</param>
    public string GetText(string key, params object[] args)
    {
        string text = GetTextRaw(key);
        // Formatting happens only with at least one argument, so with none any braces stay as
        // written; a format error returns the unformatted text.
        if (args != null && args.Length > 0)
        {
            try
            {
                return string.Format(text, args);
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[LocalizationManager] String.Format failed for key '{key}': {e.Message}");
                return text;
            }
        }
        return text;
    }

    private string GetTextRaw(string key)
    {
        if (!isInitialized)
        {
            Debug.LogWarning($"[LocalizationManager] Not initialized yet, returning key: {key}");
            return key;
        }

        try
        {
            // Each call fetches the table by name from the string database for the selected
            // locale.
            StringTable table = LocalizationSettings.StringDatabase.GetTable(stringTableName);
            if (table == null)
            {
                Debug.LogWarning($"[LocalizationManager] Table not found: {stringTableName}");
                return key;
            }

            var entry = table.GetEntry(key);
            // An entry with an empty value counts as missing and yields the key.
            if (entry == null || string.IsNullOrEmpty(entry.LocalizedValue))
            {
                Debug.LogWarning($"[LocalizationManager] Key not found in table '{stringTableName}': {key}");
                return key;
            }

            return entry.LocalizedValue;
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[LocalizationManager] Failed to get text for key '{key}' from table '{stringTableName}': {e.Message}");
            return key;
        }
    }


    /// 콜백으로 문자열을 반환하는 비동기 방식을 제공한다.
    public void GetTextAsync(string key, Action<string> callback)
    {
        StartCoroutine(GetTextAsyncCoroutine(key, callback));
    }

    private IEnumerator GetTextAsyncCoroutine(string key, Action<string> callback)
    {
        // Polls each frame until initialization finishes, then answers with the same lookup as
        // GetText; the callback never runs if initialization never completes.
        while (!isInitialized)
        {
            yield return null;
        }
        string text = GetText(key);
        callback?.Invoke(text);
    }
    #endregion
}
