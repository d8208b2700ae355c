/*
 * Holds serialized references and settings for turn, timer, round, scoreboard, shot-history and
 * notification UI, plus a four-colour player palette. Nothing in the class reads any of them.
 * Start only logs a warning that points to Page3_Online.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using static OnlineDefine;

/// <summary>
/// 온라인 겜 전용 UI 컨트롤러
/// 턴 표시, 타이머, 스코어보드, 샷 히스토리 담당
/// </summary>
public class OnlineGameUI : MonoBehaviour
{
    [Header("UI Elements (Not Used)")]
    [SerializeField] private GameObject turnIndicatorPanel;    

    [SerializeField] private Text txt_turnIndicator;

    [SerializeField] private Text txt_turnPlayerName;

    [SerializeField] private Image turnTimerFill;

    [SerializeField] private Text txt_round;

    [SerializeField] private Text txt_totalRounds;

    [SerializeField] private Transform scoreboardContent;

    [SerializeField] private GameObject scoreboardItemPrefab;

    [SerializeField] private Transform shotHistoryContent;

    [SerializeField] private GameObject shotHistoryItemPrefab;

    [SerializeField] private GameObject notificationPanel;

    [SerializeField] private Text txt_notification;

    /// <summary>
    /// The history limit of 20 and the notification duration of 2 are only Inspector defaults; the
    /// class never uses them.
    /// </summary>
    [SerializeField]
    private int maxHistoryItems = 20;

    [SerializeField]
    private float notificationDuration = 2f;

    [Header("Player Colors")]
    [SerializeField]
    private Color[] playerColors = new Color[]
    {
        new Color(0.2f, 0.6f, 1f),    // Blue
        new Color(1f, 0.3f, 0.3f),      // Red
        new Color(0.3f, 0.9f, 0.3f),   // Green
        new Color(1f, 0.8f, 0.2f)      // Yellow
    };

    private void Start()
    {
        UnityEngine.Debug.LogWarning("[OnlineGameUI] This script is deprecated. Use Page3_Online instead.");
    }
}
