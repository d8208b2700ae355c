using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Stage = LoadingPageController.LoadingStage;

/// <summary>The dialog page, the slide menu and the loading page in the cabinet's scene. The game's page 3, which
/// opens the dialog (Define.DialogStart), starts the slide menu, sets Define.bBtnReadyActive once its target is checked, and
/// the slide menu's animation clip (its events) are no part of the project: the tests do their part.</summary>
public class PagesTests : WorldTest
{
    CabinetScene scene;
    Dialog_Page Dialog => scene.Game.DialogPage;
    SlideButton Slide => scene.Game.SlideMenu;
    Animator SlideAnim => Slide.GetComponent<Animator>();
    /// <summary>
    /// Text components under LoadingContent, looked up by child name.
    /// </summary>
    Text Loading(string part) => scene.Loading.transform.Find("LoadingContent/" + part).GetComponent<Text>();
    GameObject Part(string path) => Dialog.transform.Find(path).gameObject;
    string Manual => Part("ManualText").GetComponent<Text>().text;
    /// <summary>
    /// Null when the source has played nothing, so the asserts can compare against null.
    /// </summary>
    static string Played(AudioSource s) => s.played ? s.played.name : null;

    void Build()
    {
        // Set before InstallNewMath and Build so that both see a non-Windows platform.
        Application.platform = RuntimePlatform.Android;
        CabinetScene.InstallNewMath();
        // A loopback address, so every request stays on this machine.
        scene = CabinetScene.Build("http://127.0.0.1:9");
    }

    /// <summary>The cabinet past its loading page (hidden as the lobby's first connection hides it), in page 3.</summary>
    void ToPage3()
    {
        Build();
        // Hide is only called once the page has reached ConnectingDevice, as the lobby's first
        // connection would do.
        StepUntil(() => scene.Loading.CurrentStage == Stage.ConnectingDevice);
        scene.Loading.Hide();
        StepUntil(() => !scene.Game.Page_Load.activeSelf);
        // Page 3 is entered by setting the state. The step after it lets the game apply the state.
        Define.eNewGameState = Define.GAMESTATE.GAMESTATE_PAGE3;
        Steps(0.1f);
    }

    /// <summary>
    /// Keypad keys arrive framed in braces, like the keypad port's "{L}" in SensorTests. The 0.1 s
    /// step lets the frame be handled.
    /// </summary>
    static void Key(string key) { CabinetScene.Uart("{" + key + "}"); Steps(0.1f); }
    /// <summary>A shot as MHSerialInterface hands it to Game_Mgr (y from the top of the screen, negative).</summary>
    void Shoot(Vector3 p) { scene.Game.OnClickEvent(p.x, p.y - Screen.height); Steps(0.3f); }
    void Shoot(GameObject target) => Shoot(target.transform.position);
    /// <summary>
    /// The highlight counts as on a button only while it is active and within 10 units of it in x
    /// and y. The Vector2 cast ignores z.
    /// </summary>
    static bool Selected(Transform highlight, GameObject button) =>
        highlight.gameObject.activeInHierarchy && ((Vector2)(highlight.position - button.transform.position)).sqrMagnitude < 100;
    bool DialogSelects(string button) => Selected(Dialog.transform.Find("Img_ButtonSelect"), Part(button));
    bool SlideSelects(GameObject button) => Selected(Slide.transform.Find("Img_ButtonSelect"), button);

    // 8: Ready waits for page 3's target check (its button too), then stands by (sound, 2.3 s, beep), starts page 3 once and closes
    [Fact]
    public void ReadyStandsByAndStartsPage3Once()
    {
        ToPage3();
        Slide.initialize();
        var sound = SoundMgr.Instance.Eft_Sound;
        int started = 0;
        // Counting the handler's calls is how the test proves page 3 starts exactly once.
        Dialog.Page3_startHandler += () => started++;
        Define.DialogStart(Define.DIALOG_MESSAGE.DIALOG_Ready);
        // S is pressed before bBtnReadyActive is set. The dialog must ignore it: it stays open,
        // the menu stays hidden and nothing plays.
        Key("S");
        Steps(1);
        Assert.True(Dialog.gameObject.activeSelf);
        Assert.False(Slide.gameObject.activeSelf);
        Assert.Null(Played(sound));

        Define.bBtnReadyActive = true;
        // Within 0.8 s of the flag, the standby sound plays, but page 3 has not started yet.
        Steps(0.8f);
        Assert.Equal("eEFT_SOUND_STANDBY", Played(sound));
        Assert.Equal(0, started);
        // After 2.3 s more, the beep plays and page 3 starts together with it.
        Steps(2.3f);
        Assert.Equal("eEFT_SOUND_BEEP", Played(sound));
        Assert.Equal(1, started);
        Assert.False(Dialog.gameObject.activeSelf);
        // Ready clears the flag, so the next Ready must wait for it to be set again.
        Assert.False(Define.bBtnReadyActive);

        Define.DialogStart(Define.DIALOG_MESSAGE.DIALOG_Ready);
        Define.bBtnReadyActive = true;
        // A second Ready closes as before, but the start count stays 1.
        Steps(3.5f);
        Assert.False(Dialog.gameObject.activeSelf);
        Assert.Equal(1, started);
    }

    // 8: Not ready, by keypad or by shot, stops the timer and shows Stop while the background darkens, then goes home
    [Theory, InlineData(true), InlineData(false)]
    public void NotReadyStopsAndGoesHome(bool keypad)
    {
        ToPage3();
        Define.DialogStart(Define.DIALOG_MESSAGE.DIALOG_Ready);
        Steps(0.1f);
        // R moves the selection off Ready and S presses it, the same as shooting Btn_NotReady.
        if (keypad) { Key("R"); Key("S"); }
        else Shoot(Part("Btn_NotReady"));
        var background = Part("BackGround").GetComponent<Image>();
        Assert.True(Define.bStopTimer);
        Assert.Equal("Stop", Manual);
        // While Stop shows, the background is nearly clear. After the dialog closes it is back at
        // 56 to 60 of 255, about 0.22.
        Assert.True(background.color.a < 0.1f);
        StepUntil(() => !Dialog.gameObject.activeSelf);
        Assert.InRange(background.color.a, 56 / 255f, 60 / 255f);
        Assert.Equal(Define.GAMESTATE.GAMESTATE_PAGE1, Define.eNewGameState);
    }

    // 8: Clear shows its message, closes the slide menu, then (once page 3 has checked the target) the result with Retry
    //    selected; keypad: U/D/L/R move between Retry, Target check and Home, S on Retry opens Ready again;
    //    shots: a miss sounds, Home goes home
    [Theory, InlineData(true), InlineData(false)]
    public void ClearShowsTheResult(bool keypad)
    {
        ToPage3();
        Slide.initialize();
        Define.DialogStart(Define.DIALOG_MESSAGE.DIALOG_Clear);
        Steps(0.1f);
        Assert.Equal("Clear", Manual);
        // 4 s lets the Clear message run and the slide menu close. The result still waits for page
        // 3's check.
        Steps(4);
        Assert.False(Slide.gameObject.activeSelf);
        Assert.False(Part("UI_Result").activeSelf);
        Define.bBtnReadyActive = true;
        Steps(0.1f);
        Assert.True(Part("UI_Result").activeSelf);
        Assert.True(DialogSelects("UI_Result/Btn_Retry"));
        if (keypad)
        {
            Key("U");
            Assert.True(DialogSelects("UI_Result/Target_Check"));
            int checks = 0;
            // The listener is added after the selection reaches Target check, so S must click it
            // exactly once.
            Part("UI_Result/Target_Check").GetComponent<Button>().onClick.AddListener(() => checks++);
            Key("S");
            // The extra 0.2 s leaves room for a click that is delivered later.
            Steps(0.2f);
            Assert.Equal(1, checks);
            Key("D");
            Assert.True(DialogSelects("UI_Result/Btn_Retry"));
            Key("L");
            Assert.True(DialogSelects("UI_Result/Btn_Home"));
            // R from Home comes back to Retry, so this S presses Retry.
            Key("R");
            Key("S");
            Assert.False(Part("UI_Result").activeSelf);
            Assert.True(Dialog.gameObject.activeSelf);
            Assert.True(Define.bBtnRetry);
            Assert.Equal(Define.DIALOG_MESSAGE.DIALOG_Ready, Define.eDialogMessage);
            return;
        }
        // A point on no button sounds a miss and leaves the dialog open.
        Shoot(new Vector3(100, 1500));
        Assert.Equal("eUI_SOUND_MISS", Played(SoundMgr.Instance.UI_Sound));
        Assert.True(Dialog.gameObject.activeSelf);
        Shoot(Part("UI_Result/Btn_Home"));
        Assert.False(Dialog.gameObject.activeSelf);
        Assert.Equal(Define.GAMESTATE.GAMESTATE_PAGE1, Define.eNewGameState);
    }

    // 9: by shots: the arrow slides the menu out; its buttons take shots only while it is out; Clear returns it and clears
    //    the bullet marks; Stop opens the Stop dialog, which releases the menu and goes home
    [Fact]
    public void SlideMenuByShots()
    {
        ToPage3();
        Slide.initialize();
        // initialize leaves the arrow selected.
        Assert.True(SlideSelects(Slide.Btn_SlideArrow));
        // The menu is still in, so a shot at Stop does nothing.
        Shoot(Slide.Btn_Stop);
        Assert.False(Dialog.gameObject.activeSelf);
        Shoot(Slide.Btn_SlideArrow);
        Assert.Equal("RightSlide", SlideAnim.lastState);
        Assert.True(Define.bSlide);
        Slide.AnimationPause();                       // the clip's event once out
        var mark = new GameObject("mark");
        Define.TargetBulletList.Add(mark);
        Shoot(Slide.Btn_Clear);
        Assert.Equal("LeftSlide", SlideAnim.lastState);
        Assert.False(Define.bSlide);
        // A destroyed Unity object converts to false, so this proves the bullet mark was
        // destroyed.
        Assert.False(mark);

        Shoot(Slide.Btn_SlideArrow);
        Slide.AnimationPause();
        Shoot(Slide.Btn_Stop);
        Assert.Equal("Stop", Manual);
        StepUntil(() => !Dialog.gameObject.activeSelf);
        Assert.False(Slide.gameObject.activeSelf);
        // A rebind shows the animator was reset when the menu was released.
        Assert.True(SlideAnim.rebindCount > 0);
        Assert.Equal(Define.GAMESTATE.GAMESTATE_PAGE1, Define.eNewGameState);
    }

    // 9: the keypad reaches the menu through Game_Mgr: S slides it out (button sound), L/R move between Stop and CP,
    //    D returns it to the arrow, S on CP quits
    [Fact]
    public void SlideMenuByKeypad()
    {
        ToPage3();
        Slide.initialize();
        Key("S");
        Assert.Equal("RightSlide", SlideAnim.lastState);
        Assert.Equal("eUI_SOUND_BTN", Played(SoundMgr.Instance.UI_Sound));
        Slide.AnimationPause();                       // the clip's events once out: pause, select Stop
        Slide.MoveButtonSelect(1);
        Key("R");
        Assert.True(SlideSelects(Slide.Btn_CP));
        Key("L");
        Assert.True(SlideSelects(Slide.Btn_Stop));
        Key("D");
        Assert.Equal("LeftSlide", SlideAnim.lastState);
        Assert.True(SlideSelects(Slide.Btn_SlideArrow));

        Key("S");
        Slide.AnimationPause();
        Slide.MoveButtonSelect(1);
        Key("R");
        Key("S");
        // S on CP asks the engine to quit rather than opening a dialog.
        Assert.True(EngineHost.QuitRequested);
    }

    // 10: the page fades in and grows while its character slides in (DOTween), then steps through its stages with localized
    //     status text and progress; asked to hide once shown long enough, it goes to 100 % and fades out, then reports it
    [Fact]
    public void LoadingPageShowsStepsAndHides()
    {
        Build();
        var group = scene.Loading.GetComponent<CanvasGroup>();
        var content = scene.Loading.transform.Find("LoadingContent");
        var character = (RectTransform)content.Find("Charactor");
        int shown = 0, hidden = 0;
        scene.Loading.OnShowComplete += () => shown++;
        scene.Loading.OnHideComplete += () => hidden++;
        // A quarter second in, the page is mid-fade: partly transparent, not yet full size, and
        // the character is still right of its rest x of 260.
        Steps(0.25f);
        Assert.InRange(group.alpha, 0.1f, 0.9f);
        Assert.InRange(content.localScale.x, 0.81f, 0.99f);
        Assert.InRange(character.anchoredPosition.x, 261f, 999f);
        Assert.Equal(0, shown);
        // By 0.55 s the page is fully shown and the show has completed exactly once.
        Steps(0.3f);
        Assert.Equal(1f, group.alpha);
        Assert.Equal(1, shown);

        // The language is set before the status text appears, so that text is English.
        LocalizationManager.Instance.SetLanguage("en");
        StepUntil(() => scene.Loading.CurrentStage == Stage.ConnectingDevice);
        Steps(0.4f);
        Assert.Equal("Connecting the device...", Loading("StatusText").text);
        Assert.Equal("60%", Loading("ProgressText").text);
        Steps(2);
        // After 2 s more, the character sits exactly at its rest position.
        Assert.Equal(new Vector2(260, -60), character.anchoredPosition);

        scene.Loading.Hide();
        // Hide does not complete at once: the page first shows Connected! and 100 %.
        Assert.Equal(0, hidden);
        Steps(0.4f);
        Assert.Equal("Connected!", Loading("StatusText").text);
        Assert.Equal("100%", Loading("ProgressText").text);
        Assert.True(scene.Game.Page_Load.activeSelf);
        StepUntil(() => !scene.Game.Page_Load.activeSelf);
        Assert.Equal(0f, group.alpha);
        Assert.Equal(1, hidden);
    }

    // 10: a Hide asked for early waits for the minimum display time (1 s); a status key that the string table lacks shows
    //     the built-in text; Show after the hide starts the page over; the progress is clamped to 100 %
    [Fact]
    public void LoadingPageHidesNoSoonerThanItsMinimumTime()
    {
        Build();
        // Points the Complete status at a key the string table lacks, so the built-in text must be
        // used.
        typeof(LoadingPageController).GetField("statusKey_Complete", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(scene.Loading, "loading_done");
        // Hide is asked for at 0.2 s. At 0.7 s the page is still not complete; at 1.1 s it is. So
        // the page is shown for at least 1 s.
        Steps(0.2f);
        scene.Loading.Hide();
        Steps(0.5f);
        Assert.NotEqual(Stage.Complete, scene.Loading.CurrentStage);
        Steps(0.4f);
        Assert.Equal(Stage.Complete, scene.Loading.CurrentStage);
        Assert.Equal("완료!", Loading("StatusText").text);

        StepUntil(() => !scene.Game.Page_Load.activeSelf);
        // Show after the page has gone starts over from Initializing, faded out.
        scene.Loading.Show();
        Assert.Equal(Stage.Initializing, scene.Loading.CurrentStage);
        Assert.True(scene.Loading.GetComponent<CanvasGroup>().alpha < 0.1f);
        // 1.7 is clamped, so the text reads 100%.
        scene.Loading.SetProgress(1.7f);
        Steps(0.4f);
        Assert.Equal("100%", Loading("ProgressText").text);
    }
}
