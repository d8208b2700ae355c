/*
 * Fills a Text or TextMeshProUGUI on the same object with the string Loc.Get returns for key,
 * passing formatArgs when any are set. Start applies it at once if LocalizationManager is ready,
 * or otherwise waits for OnInitialized. It also reapplies the text on every OnLanguageChanged, and
 * OnDestroy removes both handlers. SetKey and UpdateWithArgs let callers change the key or the
 * arguments later.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UnityEngine.UI.Text / TextMeshProUGUI에 붙여 쓰는 간단한 지역화 컴포넌트.
/// 키만 지정하면 Start에서 로컬라이즈 문자열을 적용함.
/// </summary>
[AddComponentMenu("Localization/Localized Text (Simple)")]
public class LocalizedText : MonoBehaviour
{
    [Header("Localization Settings")]
    [Tooltip("String Table 이름 (기본: UI)")]
    [SerializeField] private string tableName = "UI";

    [Tooltip("String Table의 키 (예: lobby.ready)")]
    [SerializeField] private string key;

    /// <summary>
    /// Used only by ApplyLocalization, which includes language-change reapplies; UpdateWithArgs
    /// takes its own arguments instead.
    /// </summary>
    [Header("Format Arguments (Optional)")]
    [Tooltip("포맷 문자열에 사용될 인자들")]
    [SerializeField] private string[] formatArgs;

    private Text uiText;
    private TMPro.TextMeshProUGUI tmpText;
    private bool isInitialized;

    #region Unity Lifecycle

    private void Awake()
    {
        // Both components are looked up, but SetText writes only to the legacy Text when both
        // exist.
        uiText = GetComponent<Text>();
        tmpText = GetComponent<TMPro.TextMeshProUGUI>();
    }

    private void Start()
    {
        // Without a manager, no events are subscribed, so the authored text stays and never
        // follows a language change.
        if (LocalizationManager.Instance != null)
        {
            if (LocalizationManager.Instance.IsInitialized)
            {
                ApplyLocalization();
            }
            else
            {
                LocalizationManager.Instance.OnInitialized += OnLocalizationInitialized;
            }

            LocalizationManager.Instance.OnLanguageChanged += OnLanguageChanged;
        }
        else
        {
            Debug.LogWarning($"[LocalizedText] LocalizationManager not found for key: {key}");
        }
    }

    private void OnDestroy()
    {
        if (LocalizationManager.Instance != null)
        {
            // Removing a handler that was never added does nothing, so both are removed whichever
            // path Start took.
            LocalizationManager.Instance.OnInitialized -= OnLocalizationInitialized;
            LocalizationManager.Instance.OnLanguageChanged -= OnLanguageChanged;
        }
    }

    #endregion

    private void OnLocalizationInitialized()
    {
        ApplyLocalization();
    }

    private void OnLanguageChanged(string newLanguage)
    {
        ApplyLocalization();
    }

    /// <summary>
    /// 로컬라이즈 적용
    /// </summary>
    public void ApplyLocalization()
    {
        // An empty key logs a warning and leaves the current text unchanged.
        if (string.IsNullOrEmpty(key))
        {
            Debug.LogWarning($"[LocalizedText] Key is empty on {gameObject.name}");
            return;
        }

        string localizedValue;

        if (formatArgs != null && formatArgs.Length > 0)
        {
            // The strings are copied into a fresh object array for Loc.Get.
            object[] args = new object[formatArgs.Length];
            for (int i = 0; i < formatArgs.Length; i++)
            {
                args[i] = formatArgs[i];
            }
            localizedValue = Loc.Get(key, args);
        }
        else
        {
            localizedValue = Loc.Get(key);
        }

        SetText(localizedValue);
        isInitialized = true;
    }

    /// <summary>
    /// 포맷 인자와 함께 로컬라이즈 재적용
    /// </summary>
    public void UpdateWithArgs(params object[] args)
    {
        // Returns silently on an empty key, unlike ApplyLocalization. The args are not stored, so
        // the next language change reapplies with formatArgs.
        if (string.IsNullOrEmpty(key))
        {
            return;
        }

        string localizedValue = Loc.Get(key, args);
        SetText(localizedValue);
    }

    /// <summary>
    /// 키 변경 및 로컬라이즈 적용
    /// </summary>
    public void SetKey(string newKey)
    {
        // The key is stored before applying, so later language changes use it; an empty key is
        // still stored and only triggers the warning.
        key = newKey;
        ApplyLocalization();
    }

    private void SetText(string text)
    {
        if (uiText != null)
        {
            uiText.text = text;
        }
        else if (tmpText != null)
        {
            tmpText.text = text;
        }
    }
}
