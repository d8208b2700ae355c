using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 서버 연결 오류 / 공지 다이얼로그
/// 제목, 메시지, 확인 버튼 하나로 구성 (사격 또는 아케이드 S 로 확인)
/// </summary>
public class ConnectionErrorDialog : MonoBehaviour
{
    public static ConnectionErrorDialog Instance { get; private set; }

    #region 필드
    [SerializeField] private GameObject dialogPanel;            // 다이얼로그 패널
    [SerializeField] private Text titleText;                    // 제목
    [SerializeField] private Text messageText;                  // 메시지
    [SerializeField] private Text confirmButtonText;            // 확인 버튼 텍스트
    [SerializeField] private Button confirmButton;              // 확인 버튼
    #endregion

    private Action onConfirmAction;

    public bool IsActive => dialogPanel != null && dialogPanel.activeSelf;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;

        confirmButton.onClick.AddListener(OnConfirmClicked);
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// 다이얼로그 표시
    /// </summary>
    public void Show(string title, string message, string confirmText, Action onConfirm)
    {
        titleText.text = title;
        messageText.text = message;
        confirmButtonText.text = confirmText;
        onConfirmAction = onConfirm;

        dialogPanel.SetActive(true);
    }

    /// <summary>
    /// 연결 오류 종류(인터넷 / 서버)에 맞는 지역화 문구로 표시
    /// </summary>
    public void Show(SocketIOManager.ConnectionErrorType errorType, bool isInitialConnection, Action onConfirm)
    {
        string type = errorType == SocketIOManager.ConnectionErrorType.InternetError ? "Internet" : "Server";
        string message = isInitialConnection ? $"error.{type}ConnectFailed" : $"error.{type}Disconnected";

        Show(Loc.Get($"error.{type}Title"), Loc.Get(message), Loc.Get("common.confirm"), onConfirm);
    }

    public void Hide()
    {
        onConfirmAction = null;
        dialogPanel.SetActive(false);
    }

    private void OnConfirmClicked()
    {
        Action action = onConfirmAction;
        Hide();
        action?.Invoke();
    }

    /// <summary>
    /// 사격 이벤트 - 확인 버튼을 맞추면 누름
    /// </summary>
    public void OnClickEvent(Vector3 worldpos)
    {
        GameObject hitObj = Define.GetUIName(worldpos);
        if (hitObj == null) return;

        if (hitObj == confirmButton.gameObject)
        {
            StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(confirmButton.gameObject));
        }
    }

    /// <summary>
    /// 아케이드 키 - 버튼이 하나뿐이므로 S 로 확인
    /// </summary>
    public void OnArcadePush(string keys)
    {
        if (keys == "S")
        {
            StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(confirmButton.gameObject));
        }
    }
}
