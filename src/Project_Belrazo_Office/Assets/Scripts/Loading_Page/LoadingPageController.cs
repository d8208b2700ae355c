/*
 * Drives a full-screen loading overlay. Enabling the object runs a fade-and-scale-in with DOTween
 * slide-ins, then automatically steps the stage from Initializing to LoadingData to
 * ConnectingDevice. Callers can push stages or raw progress at any time. Each stage maps to a
 * fraction in stageProgress, and SetStage and SetProgress restart one progress coroutine that
 * eases the slider and percent text toward that target. Hide keeps the overlay up until
 * minimumDisplayTime has passed since the show began, then forces Complete, fades and scales out,
 * resets state and deactivates the object. Show and hide share one animation coroutine slot, so
 * starting one stops the other.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;

/// <summary>
/// 블루투스 연결 및 로딩 화면 컨트롤러
/// 앱 시작 시 표시되는 로딩 UI를 관리합니다.
/// </summary>
public class LoadingPageController : MonoBehaviour
{
    [Header("UI References")]
    [SerializeField] private Image backgroundImage;
    /// <summary>
    /// Awake fills this from the same object, or adds one when it is unassigned. The fade code
    /// writes backgroundImage alpha only while this is null.
    /// </summary>
    [SerializeField] private CanvasGroup canvasGroup;
    /// <summary>
    /// Scaled from 0.8 to 1 on show and from its current scale toward 1.1 on hide, then reset to 1
    /// once the hide finishes.
    /// </summary>
    [SerializeField] private GameObject loadingContent;

    /// <summary>
    /// These are moved with DOTween anchored-position tweens whose start and end points are fixed
    /// in ShowAnimation and HideAnimation.
    /// </summary>
    [Header("MotionGraphic Items")]
    [SerializeField] private GameObject Fx;
    [SerializeField] private GameObject Charactor;
    [SerializeField] private GameObject Title;

    [Header("Progress UI")]
    [SerializeField] private Slider progressSlider;
    [SerializeField] private Image progressFillImage;
    /// <summary>
    /// Shows the rounded percentage, e.g. a progress of 0.6 displays "60%".
    /// </summary>
    [SerializeField] private Text progressText;
    /// <summary>
    /// Receives the stage message from UpdateStatusText; every text setter does nothing while this
    /// is null.
    /// </summary>
    [SerializeField] private Text statusText;

    /// <summary>
    /// Spun in Update only while isShowing is true.
    /// </summary>
    [Header("Loading Icon (Optional)")]
    [SerializeField] private RectTransform loadingIcon;

    [Header("Animation Settings")]
    [SerializeField] private float fadeInDuration = 0.5f;
    [SerializeField] private float fadeOutDuration = 0.5f;
    /// <summary>
    /// Hide compares this with the time since displayStartTime. With 1 second and a Hide 0.4
    /// seconds after the show started, the hide waits another 0.6 seconds.
    /// </summary>
    [SerializeField] private float minimumDisplayTime = 1f;     // 최소 표시 시간
    /// <summary>
    /// Shapes the fade-in, fade-out and progress tweens. Each loop writes exact end values
    /// afterwards, so the last sample need not land on 1.
    /// </summary>
    [SerializeField] private AnimationCurve fadeCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    /// <summary>
    /// Degrees per second; Update applies it as a negative Z rotation, turning the icon clockwise
    /// on screen.
    /// </summary>
    [SerializeField] private float rotationSpeed = 200f;

    /// <summary>
    /// Passed to Loc.Get by UpdateStatusText; DeviceConnected and Complete both use
    /// statusKey_Complete.
    /// </summary>
    [Header("Status Messages - Localization Keys")]
    [SerializeField] private string statusKey_Initializing = "loading_initializing";
    [SerializeField] private string statusKey_Connecting = "loading_connecting_device";
    [SerializeField] private string statusKey_LoadingData = "loading_data";
    [SerializeField] private string statusKey_Complete = "loading_complete";

    // 로딩 단계
    public enum LoadingStage
    {
        /// <summary>
        /// Member order matters because each value is cast to int to index stageProgress: None 0,
        /// Initializing 0.1, LoadingData 0.35, ConnectingDevice 0.6, DeviceConnected 0.9, Complete
        /// 1.
        /// </summary>
        None,
        Initializing,       // 초기화
        LoadingData,        // 데이터 로드
        ConnectingDevice,   // 기기 연결 중
        DeviceConnected,    // 기기 연결 완료
        Complete            // 완료
    }

    // 진행률 매핑
    private readonly float[] stageProgress = { 0f, 0.1f, 0.35f, 0.6f, 0.9f, 1f };

    /// <summary>
    /// SetStage ignores the stage already held, and AutoProgressStages advances only when the stage
    /// is still the one it expects.
    /// </summary>
    private LoadingStage currentStage = LoadingStage.None;
    /// <summary>
    /// Set from scaled Time.time when ShowAnimation starts, so the minimum display time counts from
    /// the start of the fade-in.
    /// </summary>
    private float displayStartTime = 0f;
    /// <summary>
    /// True from the start of ShowAnimation until HideAnimation finishes. It gates the icon spin,
    /// the early exit in Hide and the show in OnEnable.
    /// </summary>
    private bool isShowing = false;
    /// <summary>
    /// True while a show or hide animation runs; OnEnable will not start a show while it is set.
    /// </summary>
    private bool isAnimating = false;
    /// <summary>
    /// Set when Hide must wait out the minimum time. ShowInternal clears it, so a pending
    /// DelayedHide then does nothing, and Show uses it to detect an overlay still active during a
    /// hide.
    /// </summary>
    private bool hideRequested = false;
    /// <summary>
    /// AutoProgressStages and DelayedHide are started without being stored here, so stopping this
    /// coroutine does not stop them.
    /// </summary>
    private Coroutine animationCoroutine;
    /// <summary>
    /// SetStage and SetProgress stop the previous AnimateProgress before starting a new one, so
    /// only one tween drives the bar.
    /// </summary>
    private Coroutine progressCoroutine;
    /// <summary>
    /// currentProgress is what the bar shows; targetProgress is where the running AnimateProgress
    /// is heading, and that coroutine rereads it every frame.
    /// </summary>
    private float currentProgress = 0f;
    private float targetProgress = 0f;

    // 로딩 완료 이벤트
    public event Action OnShowComplete;
    /// <summary>
    /// OnShowComplete fires when the fade-in ends. OnHideComplete fires after HideAnimation
    /// deactivates the object, or at once when Hide is called while nothing is showing.
    /// </summary>
    public event Action OnHideComplete;

    // 싱글톤 인스턴스
    public static LoadingPageController Instance { get; private set; }

    /// <summary>
    /// The first instance to wake claims Instance; a later instance returns before the CanvasGroup
    /// lookup and the progress reset.
    /// </summary>
    private void Awake()
    {
        // 싱글톤 설정
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            return; // 중복 인스턴스는 아무것도 하지 않음
        }

        if (canvasGroup == null)
        {
            canvasGroup = GetComponent<CanvasGroup>();
            if (canvasGroup == null)
            {
                canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }
        }
        if (progressSlider != null)
        {
            progressSlider.value = 0f;
        }
        UpdateProgressText(0f);
    }

    /// <summary>
    /// Uses scaled deltaTime, so the icon stops turning while Time.timeScale is 0, even though the
    /// fades use unscaled time.
    /// </summary>
    private void Update()
    {
        if (loadingIcon != null && isShowing)
        {
            loadingIcon.Rotate(0f, 0f, -rotationSpeed * Time.deltaTime);
        }
    }

    /// <summary>
    /// Activating the object starts a show. Show sets it active, and this runs ShowInternal unless
    /// the overlay is already showing or an animation is in progress.
    /// </summary>
    private void OnEnable()
    {
        if (!isShowing && !isAnimating)
        {
            ShowInternal();
        }
    }

    /// <summary>
    /// 로딩 화면 표시 (GameObject 활성화)
    /// 활성화되면 OnEnable에서 표시 애니메이션이 시작됨
    /// </summary>
    public void Show()
    {
        // 숨기는 중에는 아직 활성 상태라 OnEnable 이 오지 않으니 직접 다시 표시
        if (gameObject.activeSelf && (hideRequested || currentStage == LoadingStage.Complete))
            ShowInternal();
        // Activating an inactive object triggers OnEnable, which does the real work; on an already
        // active object this call changes nothing.
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Sets Initializing directly rather than through SetStage, so the text updates but no progress
    /// tween starts; the bar is first animated by the later stage steps.
    /// </summary>
    private void ShowInternal()
    {
        if (animationCoroutine != null)
            StopCoroutine(animationCoroutine);

        hideRequested = false;
        currentStage = LoadingStage.Initializing;
        currentProgress = 0f;
        targetProgress = stageProgress[(int)currentStage];
        UpdateStatusText(currentStage);

        animationCoroutine = StartCoroutine(ShowAnimation());
    }

    /// <summary>
    /// 로딩 화면 숨기기 (최소 표시 시간 보장)
    /// </summary>
    public void Hide()
    {
        if (!isShowing)
        {
            gameObject.SetActive(false);
            OnHideComplete?.Invoke();
            return;
        }

        // Example: shown at 5.0 with minimumDisplayTime 1 and Hide called at 5.3 gives remaining
        // 0.7, so DelayedHide waits 0.7 seconds; Hide at 6.2 gives -0.2 and hides at once.
        float elapsed = Time.time - displayStartTime;
        float remaining = minimumDisplayTime - elapsed;

        if (remaining > 0)
        {
            hideRequested = true;
            StartCoroutine(DelayedHide(remaining));
        }
        else
        {
            HideInternal();
        }
    }

    /// <summary>
    /// Forcing Complete animates the bar toward 1 and shows the complete message before the
    /// fade-out begins.
    /// </summary>
    private void HideInternal()
    {
        if (animationCoroutine != null)
            StopCoroutine(animationCoroutine);

        SetStage(LoadingStage.Complete);
        animationCoroutine = StartCoroutine(HideAnimation());
    }

    // 최소 표시 시간 후 숨기기 처리
    private IEnumerator DelayedHide(float delay)
    {
        // This is a realtime wait, so it still elapses while Time.timeScale is 0.
        yield return new WaitForSecondsRealtime(delay);
        // A Show during the wait clears hideRequested, which cancels this hide.
        if (hideRequested)
        {
            HideInternal();
        }
    }

    /// <summary>
    /// 로딩 단계 변경
    /// </summary>
    /// <param name="stage">새로운 로딩 단계</param>
    public void SetStage(LoadingStage stage)
    {
        // Repeating the current stage is ignored, so neither the bar nor the text is re-animated.
        if (currentStage == stage) return;

        currentStage = stage;
        // The enum value indexes stageProgress; e.g. ConnectingDevice (3) targets 0.6.
        targetProgress = stageProgress[(int)stage];
        UpdateStatusText(stage);
        // The new tween starts from currentProgress, so a stage change in the middle of a tween
        // continues from where the bar is rather than jumping.
        if (progressCoroutine != null)
            StopCoroutine(progressCoroutine);
        progressCoroutine = StartCoroutine(AnimateProgress());
    }

    /// <summary>
    /// 수동 진행률 설정
    /// </summary>
    /// <param name="progress">진행률 (0~1)</param>
    public void SetProgress(float progress)
    {
        // Only the target changes, not currentStage; any later SetStage to a different stage
        // replaces it with that stage's fraction.
        targetProgress = Mathf.Clamp01(progress);

        if (progressCoroutine != null)
            StopCoroutine(progressCoroutine);
        progressCoroutine = StartCoroutine(AnimateProgress());
    }

    /// <summary>
    /// 커스텀 상태 텍스트 설정
    /// </summary>
    public void SetStatusText(string text)
    {
        // Text set here lasts only until the next stage change, because UpdateStatusText
        // overwrites statusText.
        if (statusText != null)
        {
            statusText.text = text;
        }
    }

    /// <summary>
    /// 로컬라이제이션 키로 상태 텍스트 설정
    /// </summary>
    public void SetStatusTextLocalized(string locKey)
    {
        if (statusText != null)
        {
            // Unlike UpdateStatusText, this shows Loc.Get's result as it is, with no fallback when
            // the key comes back unchanged or empty.
            statusText.text = Loc.Get(locKey);
        }
    }

    // 단계에 맞는 상태 텍스트 업데이트
    private void UpdateStatusText(LoadingStage stage)
    {
        if (statusText == null)
        {
            return;
        }

        // 로컬라이제이션 키 선택
        string locKey = stage switch
        {
            LoadingStage.Initializing => statusKey_Initializing,
            LoadingStage.LoadingData => statusKey_LoadingData,
            LoadingStage.ConnectingDevice => statusKey_Connecting,
            LoadingStage.DeviceConnected => statusKey_Complete, // 연결 완료 -> complete 키 사용
            LoadingStage.Complete => statusKey_Complete,
            _ => statusKey_Initializing
        };

        // Loc.Get()으로 로컬라이징 수행
        string statusMsg = Loc.Get(locKey);

        // 로컬라이징 결과가 키 그대로 또는 비어있다면 fallback text 사용
        if (string.IsNullOrEmpty(statusMsg) || statusMsg == locKey)
        {
            // A result that is empty or equal to the key is treated as missing, and the built-in
            // Korean text for the stage is shown instead.
            string fallback = stage switch
            {
                LoadingStage.Initializing => "초기화 중...",
                LoadingStage.LoadingData => "데이터 로드 중...",
                LoadingStage.ConnectingDevice => "기기 연결 중...",
                LoadingStage.DeviceConnected => "연결 완료!",
                LoadingStage.Complete => "완료!",
                _ => "로딩 중..."
            };
            statusMsg = fallback;
        }

        statusText.text = statusMsg;
    }

    // 진행률 텍스트 업데이트
    private void UpdateProgressText(float progress)
    {
        if (progressText != null)
        {
            int percent = Mathf.RoundToInt(progress * 100f);
            progressText.text = $"{percent}%";
        }
    }

    // 진행률 슬라이더 애니메이션
    private IEnumerator AnimateProgress()
    {
        // Runs for a fixed 0.3 seconds of unscaled time from the bar's current value, then snaps
        // to the exact target so the last frame's overshoot of t does not matter.
        float startProgress = currentProgress;
        float elapsed = 0f;
        float duration = 0.3f; // 단계 변경 시 진행률 변경 시간

        // Example: tweening from 0 to 0.6, the symmetric default curve reads 0.5 at the midpoint,
        // so the bar shows 0.3 and the text reads "30%".
        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            float t = elapsed / duration;
            currentProgress = Mathf.Lerp(startProgress, targetProgress, fadeCurve.Evaluate(t));

            if (progressSlider != null)
            {
                progressSlider.value = currentProgress;
            }

            UpdateProgressText(currentProgress);
            yield return null;
        }

        currentProgress = targetProgress;
        if (progressSlider != null)
        {
            progressSlider.value = currentProgress;
        }
        UpdateProgressText(currentProgress);
    }

    // 나타나기 애니메이션
    private IEnumerator ShowAnimation()
    {
        // displayStartTime is taken here, when the fade-in begins, and Hide measures the minimum
        // display time from it.
        isAnimating = true;
        isShowing = true;
        displayStartTime = Time.time;

        // The overlay starts fully transparent with the content at 0.8 scale; the loop below
        // raises both together.
        if (canvasGroup != null)
        {
            canvasGroup.alpha = 0f;
        }
        else if (backgroundImage != null)
        {
            Color c = backgroundImage.color;
            c.a = 0f;
            backgroundImage.color = c;
        }

        Vector3 targetScale = Vector3.one;
        if (loadingContent != null)
        {
            loadingContent.transform.localScale = Vector3.one * 0.8f;
        }
        // Any exception from the tween setup, such as a missing RectTransform, is logged, and the
        // fade still runs.
        try
        {
            if (Charactor != null)
            {
                RectTransform Charactor_Rect = Charactor.GetComponent<RectTransform>();
                // The character starts 1000 units right and eases to x 260 in 3 seconds, and the
                // title slides from the left to x 0. The effect drifts for 10 seconds with
                // DOTween's default ease. All of these run independently of the fade.
                Charactor_Rect.anchoredPosition = new Vector2(1000f, -60f);
                Charactor_Rect.DOAnchorPos(new Vector2(260f, -60f), 3f).SetEase(Ease.OutQuint);
            }
            if (Title != null)
            {
                RectTransform Title_Rect = Title.GetComponent<RectTransform>();
                Title_Rect.anchoredPosition = new Vector2(-1000f, -960f);
                Title_Rect.DOAnchorPos(new Vector2(0f, -960f), 3f).SetEase(Ease.OutQuint);
            }
            if (Fx != null)
            {
                RectTransform Fx_Rect = Fx.GetComponent<RectTransform>();
                Fx_Rect.anchoredPosition = new Vector2(1000f, 0f);
                Fx_Rect.DOAnchorPos(new Vector2(-362f, 0f), 10f);
            }
        }
        catch
        {
            Debug.LogError("[LoadPage] : Loading Motion Graphic fail");
        }

        // One curve value drives both alpha and scale; when it reads 0.5, the overlay is at half
        // opacity and the content at 0.9 scale.
        float elapsed = 0f;
        while (elapsed < fadeInDuration)
        {
            elapsed += Time.unscaledDeltaTime;
            float t = fadeCurve.Evaluate(elapsed / fadeInDuration);
            if (canvasGroup != null)
            {
                canvasGroup.alpha = t;
            }
            else if (backgroundImage != null)
            {
                Color c = backgroundImage.color;
                c.a = t;
                backgroundImage.color = c;
            }
            if (loadingContent != null)
            {
                loadingContent.transform.localScale = Vector3.Lerp(Vector3.one * 0.8f, targetScale, t);
            }

            yield return null;
        }

        // Exact end values are written after the loop because the last frame's t may not be
        // exactly 1.
        if (canvasGroup != null)
        {
            canvasGroup.alpha = 1f;
        }
        else if (backgroundImage != null)
        {
            Color c = backgroundImage.color;
            c.a = 1f;
            backgroundImage.color = c;
        }
        if (loadingContent != null)
        {
            loadingContent.transform.localScale = targetScale;
        }

        isAnimating = false;
        OnShowComplete?.Invoke();
        // AutoProgressStages is not stored. If a hide sets Complete first, its stage checks fail
        // and it changes nothing.
        StartCoroutine(AutoProgressStages());
    }

    // 단계가 자동으로 진행되는 코루틴
    private IEnumerator AutoProgressStages()
    {
        // Each step fires only if nothing moved the stage in between; e.g. if a caller already set
        // ConnectingDevice, both checks fail. DeviceConnected and Complete are left to callers and
        // Hide.
        yield return new WaitForSecondsRealtime(0.3f);
        if (currentStage == LoadingStage.Initializing)
        {
            SetStage(LoadingStage.LoadingData);
        }

        yield return new WaitForSecondsRealtime(0.5f);
        if (currentStage == LoadingStage.LoadingData)
        {
            SetStage(LoadingStage.ConnectingDevice);
        }
    }

    // 사라지기 애니메이션
    private IEnumerator HideAnimation()
    {
        isAnimating = true;

        // Pushes the bar to 100% and waits 0.3 seconds, the same length as the progress tween, so
        // the full bar is visible before the fade starts.
        SetProgress(1f);
        yield return new WaitForSecondsRealtime(0.3f);

        try
        {
            if (Charactor != null)
            {
                // The character exits left and the title exits right over 3 seconds, longer than
                // the default 0.5-second fade.
                Charactor.GetComponent<RectTransform>().DOAnchorPos(new Vector2(-1100f, -60f), 3f).SetEase(Ease.OutCubic);
            }
            if (Title != null)
            {
                Title.GetComponent<RectTransform>().DOAnchorPos(new Vector2(1100f, -960f), 3f).SetEase(Ease.OutCubic);
            }
        }
        catch
        {
            Debug.LogError("[LoadPage] : Loading Motion Graphic fail");
        }

        // The fade-out starts from the current alpha and scale, so a hide that interrupts a show
        // continues smoothly instead of popping to full opacity.
        float startAlpha = canvasGroup != null ? canvasGroup.alpha : 1f;
        Vector3 startScale = loadingContent != null ? loadingContent.transform.localScale : Vector3.one;

        float elapsed = 0f;
        while (elapsed < fadeOutDuration)
        {
            elapsed += Time.unscaledDeltaTime;
            float t = fadeCurve.Evaluate(elapsed / fadeOutDuration);

            // Background 페이드 아웃
            float alpha = Mathf.Lerp(startAlpha, 0f, t);
            if (canvasGroup != null)
            {
                canvasGroup.alpha = alpha;
            }
            else if (backgroundImage != null)
            {
                Color c = backgroundImage.color;
                c.a = alpha;
                backgroundImage.color = c;
            }

            if (loadingContent != null)
            {
                loadingContent.transform.localScale = Vector3.Lerp(startScale, Vector3.one * 1.1f, t);
            }

            yield return null;
        }

        if (canvasGroup != null)
        {
            canvasGroup.alpha = 0f;
        }

        // Everything is reset so the next show starts from None with an empty bar. Clearing
        // isShowing and isAnimating before deactivation lets OnEnable start a new show the next
        // time the object is enabled.
        isShowing = false;
        isAnimating = false;
        hideRequested = false;
        currentStage = LoadingStage.None;
        currentProgress = 0f;
        targetProgress = 0f;
        if (progressSlider != null)
        {
            progressSlider.value = 0f;
        }
        UpdateProgressText(0f);
        if (loadingContent != null)
        {
            loadingContent.transform.localScale = Vector3.one;
        }

        gameObject.SetActive(false);
        // Still runs after the object is deactivated, because the coroutine keeps executing until
        // its next yield and this is its last step.
        OnHideComplete?.Invoke();
    }

    #region Public Properties

    /// <summary>
    /// 현재 로딩 화면이 표시 중인지 확인
    /// </summary>
    public bool IsShowing => isShowing;

    /// <summary>
    /// 현재 애니메이션 중인지 확인
    /// </summary>
    public bool IsAnimating => isAnimating;

    /// <summary>
    /// 현재 로딩 단계
    /// </summary>
    public LoadingStage CurrentStage => currentStage;

    /// <summary>
    /// 현재 진행률
    /// </summary>
    public float CurrentProgress => currentProgress;

    #endregion

    /// <summary>
    /// Instance is cleared only when this object owns it, so destroying a duplicate leaves the live
    /// instance registered.
    /// </summary>
    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
