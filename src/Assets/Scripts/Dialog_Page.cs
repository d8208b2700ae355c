/*
 * Runs the dialog shown around a round, for both the page-3 and the matchmaking game states.
 * DialogSetting resets the panels and calls DialogActive, which branches on Define.eDialogMessage.
 * On Ready, DelayStart polls Define.bBtnReadyActive every frame, then DelayStandBy clears bullets,
 * plays the standby and beep sounds, fires Page3_startHandler once and hides the page. On Clear,
 * Stop or Message, ManualMessage shows text and darkens the background, then End either goes home
 * or waits to show the result panel. Input arrives as pointer positions (OnClickEvent) or stick
 * keys (OnArcadePush), and both drive the shared eSelect highlight and the two coroutine handles.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class Dialog_Page : MonoBehaviour
{
    private GameObject Target = null;

    /// <summary>
    /// The new modifier hides the inherited Component.camera member of the same name.
    /// </summary>
    [SerializeField]
    private new Camera camera;
    [SerializeField]
    private GameObject Fade_Background;
    [SerializeField]
    private GameObject Timer;
    [SerializeField]
    private GameObject Target0;
    [SerializeField]
    private GameObject Target1;
    [SerializeField]
    private GameObject BackGround;
    [SerializeField]
    private GameObject ManualText;
    [SerializeField]
    private GameObject Text_StandBy;
    [SerializeField]
    private GameObject Btn_Ready;
    [SerializeField]
    private GameObject Btn_NotReady;
    [SerializeField]
    private GameObject Btn_Home;
    [SerializeField]
    private GameObject Btn_Retry;
    [SerializeField]
    private GameObject Btn_TargetCheck;
    [SerializeField]
    private GameObject UI_Range_Select;
    [SerializeField]
    private GameObject UI_Ready;
    [SerializeField]
    private GameObject UI_Result;
    [SerializeField]
    private GameObject Img_ButtonSelect;

    // Home 화면으로 돌아가는게 있으니 혹시 몰라 미리 만들어 놓음.
    private IEnumerator delayStart;
    /// <summary>
    /// Each starter stops the coroutine held here before starting another, so at most one standby
    /// sequence runs through this handle.
    /// </summary>
    private IEnumerator delayStandby;

    /// <summary>
    /// Invoked once at the end of DelayStandBy and then set to null, so subscribers must add
    /// themselves again for each round.
    /// </summary>
    public event Action Page3_startHandler;

    /// <summary>
    /// Marks which button carries the selection highlight; NONE makes both the S key and
    /// MoveSelectTab do nothing. MoveButtonSelect casts ints to this enum, so the numeric order
    /// matters.
    /// </summary>
    private enum SELECTTAB
    {
        SELECTTAB_NONE = 0,
        SELECTTAB_Ready,
        SELECTTAB_NotReady,
        SELECTTAB_Home,
        SELECTTAB_Retry,
        SELECTTAB_Target_Check,
        SELECTTAB_CP,
    }
    private SELECTTAB eSelect = SELECTTAB.SELECTTAB_Ready;

    /// <summary>
    /// The panels and highlight are hidden first so that DialogActive only shows what the current
    /// message needs; the page is then activated and centred.
    /// </summary>
    public void DialogSetting()
    {
        UI_Result.SetActive(false);
        UI_Range_Select.SetActive(false);
        UI_Ready.SetActive(false);
        Img_ButtonSelect.SetActive(false);

        gameObject.SetActive(true);
        GetComponent<RectTransform>().anchoredPosition = Vector3.zero;

        DialogActive();
    }
    /// <summary>
    /// Deactivating the GameObject also stops every coroutine running on this component, so any
    /// pending DelayStart or DelayStandBy ends here too.
    /// </summary>
    public void Release()
    {
        Define.bUISound = false;

        foreach (GameObject obj in Define.BulletList)
        {
            Destroy(obj);
        }
        // Emptying the list after destroying the objects leaves no destroyed references in it.
        Define.BulletList.RemoveAll(x => true);

        ManualText.SetActive(false);
        // Rebind resets the animator so the standby text starts its animation from the beginning
        // when shown again.
        Text_StandBy.GetComponent<Animator>().Rebind();
        Text_StandBy.SetActive(false);

        // NONE stops the S key and MoveSelectTab from acting on a hidden page.
        eSelect = SELECTTAB.SELECTTAB_NONE;

        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Acts only in the PAGE3 and MATCHMAKING_PLAY states; in any other state, and for
    /// DIALOG_Continue, nothing changes.
    /// </summary>
    private void DialogActive()
    {
        switch (Define.eNowGameState)
        {
            case Define.GAMESTATE.GAMESTATE_PAGE3:
            case Define.GAMESTATE.GAMESTATE_MATCHMAKING_PLAY:
                {
                    switch (Define.eDialogMessage)
                    {
                        case Define.DIALOG_MESSAGE.DIALOG_Ready:
                            {
                                Game_Mgr.Instance.SlideMenu.Release();
                                
                                foreach (GameObject obj in Define.BulletList)
                                {
                                    Destroy(obj);
                                }
                                Define.BulletList.RemoveAll(x => true);

                                foreach (GameObject obj in Define.BulletList)
                                {
                                    Destroy(obj);
                                }
                                Define.BulletList.RemoveAll(x => true);

                                // A running wait is stopped first so two DelayStart loops never
                                // wait on the same flag and start two standby sequences.
                                if (delayStart != null)
                                {
                                    StopCoroutine(delayStart);
                                    delayStart = null;
                                }

                                delayStart = DelayStart();
                                StartCoroutine(delayStart);
                                MoveButtonSelect((int)SELECTTAB.SELECTTAB_Ready);
                            }
                            break;
                        case Define.DIALOG_MESSAGE.DIALOG_Clear:
                        case Define.DIALOG_MESSAGE.DIALOG_Stop:
                        case Define.DIALOG_MESSAGE.DIALOG_Message:
                            // Clear, Stop and Message share one path; ManualMessage picks the text
                            // from the same message value.
                            ManualMessage();
                            break;
                        case Define.DIALOG_MESSAGE.DIALOG_Continue:
                            break;
                    }
                }
                break;
        }
    }


    // 타겟 선택체크 시간 확인
    private IEnumerator DelayStart()
    {
        // 체크할 때까지 while
        while (true)
        {
            // While waiting, any true bTargetSet is reset to false each frame before yielding.
            if (Define.bTargetSet == true)
            {
                Define.bTargetSet = false;
            }
            yield return null;

            // Checked after the yield, so at least one frame passes even if the flag was already
            // true.
            if (Define.bBtnReadyActive == true)
            {
                break;
            }
        }

        // The flag is cleared so the next round waits again, and NONE keeps the S key from firing
        // a button during standby.
        Define.bBtnReadyActive = false;
        eSelect = SELECTTAB.SELECTTAB_NONE;

        if (delayStandby != null)
        {
            StopCoroutine(delayStandby);
            delayStandby = null;
        }

        delayStandby = DelayStandBy();
        StartCoroutine(delayStandby);
    }

    /// <summary>
    /// Starting at 3.9 lets the integer cast show 3 for about 0.9 seconds before 2, 1 and 0; e.g.
    /// 3.2 shows 3 and 0.4 shows 0. Once time drops below zero, say -0.01, the cast truncates
    /// toward zero and still shows 0 as the loop ends.
    /// </summary>
    private IEnumerator CountDown()
    {
        float time = 3.9f;
        ManualText.GetComponent<Text>().text = "3";

        ManualText.SetActive(true);
        while (time > 0f)
        {
            yield return null;
            time -= Time.deltaTime;
            ManualText.GetComponent<Text>().text = ((int)time).ToString();
        }
        eSelect = SELECTTAB.SELECTTAB_NONE;
        //게임시작
        if (delayStandby != null)
        {
            StopCoroutine(delayStandby);
            delayStandby = null;
        }

        delayStandby = DelayStandBy();
        StartCoroutine(delayStandby);
        yield break;
    }

    //클릭동작
    public void OnClickEvent(Vector3 worldpos)
    {
        // obj may be null, which the checks below treat as a click on empty space.
        GameObject obj = Define.GetUIObj(worldpos);

        // A bullet is made for every click, on a button or not, and its child image fades over 0.5
        // seconds before it is destroyed.
        GameObject Bullet = Define.CreateBullet(this.gameObject.transform, worldpos);
        // 채운 비율(0-1) 만큼 대기 후 파괴(날아가기)
        StartCoroutine(Singleton<IEnumerators>.Instance.FadeOutChildCoroutine(Bullet, .5f));

        if (obj != null)
        {
            // Names are matched by substring, so any object whose name contains these pieces
            // counts. Each branch moves the highlight and then invokes the real button's onClick
            // after 0.2 seconds, unless that button is not interactable.
            if (obj.name.Contains("Btn_Ready"))
            {
                MoveButtonSelect((int)SELECTTAB.SELECTTAB_Ready);
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(Btn_Ready));
                return;
            }
            else if (obj.name.Contains("Btn_NotReady"))
            {
                MoveButtonSelect((int)SELECTTAB.SELECTTAB_NotReady);
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(Btn_NotReady));
                return;
            }
            else if (obj.name.Contains("Target_Check"))
            {
                MoveButtonSelect((int)SELECTTAB.SELECTTAB_Target_Check);
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(Btn_TargetCheck));
                return;
            }
            else if (obj.name.Contains("Btn_Home"))
            {
                MoveButtonSelect((int)SELECTTAB.SELECTTAB_Home);
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(Btn_Home));
                return;
            }
            else if (obj.name.Contains("Btn_Retry"))
            {
                MoveButtonSelect((int)SELECTTAB.SELECTTAB_Retry);
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(Btn_Retry));
                return;
            }
        }

        // 버튼이 아닌 곳 클릭시
        if (Define.bUISound == false)
        {
            // A miss sound plays only when bUISound is false; when it is true the flag is consumed
            // instead, which silences exactly one miss.
            SoundMgr.Instance.Play_UIsound(SoundMgr.eUI_SOUND.eUI_SOUND_MISS);
        }
        else
        {
            Define.bUISound = false;
        }
    }

    // 아케이드 키 스틱
    public void OnArcadePush(string keys)
    {
        // L and R both swap within the pairs Retry/Home and Ready/NotReady; any other selection is
        // left as it is.
        if (keys == "L")
        {
            switch (eSelect)
            {
                case SELECTTAB.SELECTTAB_Retry:
                    eSelect = SELECTTAB.SELECTTAB_Home;
                    break;
                case SELECTTAB.SELECTTAB_Home:
                    eSelect = SELECTTAB.SELECTTAB_Retry;
                    break;
                
                case SELECTTAB.SELECTTAB_Ready:
                    eSelect = SELECTTAB.SELECTTAB_NotReady;
                    break;
                case SELECTTAB.SELECTTAB_NotReady:
                    eSelect = SELECTTAB.SELECTTAB_Ready;
                    break;
            }
        }
        else if (keys == "R")
        {
            switch (eSelect)
            {
                case SELECTTAB.SELECTTAB_Retry:
                    eSelect = SELECTTAB.SELECTTAB_Home;
                    break;
                case SELECTTAB.SELECTTAB_Home:
                    eSelect = SELECTTAB.SELECTTAB_Retry;
                    break;
                
                case SELECTTAB.SELECTTAB_Ready:
                    eSelect = SELECTTAB.SELECTTAB_NotReady;
                    break;
                case SELECTTAB.SELECTTAB_NotReady:
                    eSelect = SELECTTAB.SELECTTAB_Ready;
                    break;
            }
        }
        else if (keys == "U")
        {
            // U goes from Home or Retry up to Target_Check, and D below goes from Target_Check
            // back to Retry.
            switch (eSelect)
            {
                case SELECTTAB.SELECTTAB_Home:
                    eSelect = SELECTTAB.SELECTTAB_Target_Check;
                    break;
                case SELECTTAB.SELECTTAB_Retry:
                    eSelect = SELECTTAB.SELECTTAB_Target_Check;
                    break;
            }
        }
        else if (keys == "D")
        {
            switch (eSelect)
            {
                case SELECTTAB.SELECTTAB_Target_Check:
                    eSelect = SELECTTAB.SELECTTAB_Retry;
                    break;
            }
        }
        else if (keys == "S")
        {
            // S activates the highlighted button; with NONE it returns before MoveSelectTab, so
            // the highlight is not redrawn.
            switch (eSelect)
            {
                case SELECTTAB.SELECTTAB_NONE:
                    return;
                case SELECTTAB.SELECTTAB_Ready:
                    Button_ImReady();
                    break;
                case SELECTTAB.SELECTTAB_NotReady:
                    Button_NotReady();
                    break;
                case SELECTTAB.SELECTTAB_Home:
                    Button_Home();
                    break;
                case SELECTTAB.SELECTTAB_Retry:
                    Button_TryAgain();
                    break;
                case SELECTTAB.SELECTTAB_Target_Check:
                    StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(Btn_TargetCheck));
                    break;
            }
        }
        // The highlight is redrawn after every key, so it follows the new eSelect.
        MoveSelectTab();
    }

    public void MoveSelectTab()
    {
        // Every button case uses the same 12 by 12 values; NONE, and any value without a case,
        // leaves the highlight where it was.
        switch (eSelect)
        {
            case SELECTTAB.SELECTTAB_NONE:
                return;
            case SELECTTAB.SELECTTAB_Ready:
                Define.ButtonSelected(Img_ButtonSelect, Btn_Ready, 12f, 12f);
                break;
            case SELECTTAB.SELECTTAB_NotReady:
                Define.ButtonSelected(Img_ButtonSelect, Btn_NotReady, 12f, 12f);
                break;
            case SELECTTAB.SELECTTAB_Target_Check:
                Define.ButtonSelected(Img_ButtonSelect, Btn_TargetCheck, 12f, 12f);
                break;
            case SELECTTAB.SELECTTAB_Retry:
                Define.ButtonSelected(Img_ButtonSelect, Btn_Retry, 12f, 12f);
                break;
            case SELECTTAB.SELECTTAB_Home:
                Define.ButtonSelected(Img_ButtonSelect, Btn_Home, 12f, 12f);
                break;
        }
    }
    // 일부 이벤트에 딜레이를 주기 위해 추가한 함수
    public void MoveButtonSelect(int iSelectTab)
    {
        // The int is cast with no range check; e.g. 6 (CP) has no case in MoveSelectTab, so the
        // highlight stays put.
        eSelect = (SELECTTAB)iSelectTab;
        MoveSelectTab();
    }

    
    public void Button_NotReady()
    {
        // 타이머 멈추고
        Define.bStopTimer = true;
        // The timer flag is set before the Stop dialog is requested, which later leads to
        // ManualMessage and then Button_Home through End.
        Define.DialogStart(Define.DIALOG_MESSAGE.DIALOG_Stop);
    }
    public void Button_ImReady()
    {
        // A press counts only once bBtnReadyActive is true; before that it does nothing.
        if (Define.bBtnReadyActive == true)
        {
            Debug.Log("삭제 시작");
            foreach (GameObject obj in Define.BulletList)
            {
                Destroy(obj);
            }
            Define.BulletList.RemoveAll(x => true);

            foreach (GameObject obj in Define.BulletList)
            {
                Destroy(obj);
            }


            Debug.Log("삭제 종료");
            // NONE keeps the S key from starting another standby while this one runs.
            eSelect = SELECTTAB.SELECTTAB_NONE;
            if (delayStandby != null)
            {
                StopCoroutine(delayStandby);
                delayStandby = null;
            }

            delayStandby = DelayStandBy();
            StartCoroutine(delayStandby);
        }
    }

    // 다시하기
    public void Button_TryAgain()
    {
        // The panels are hidden and the Ready dialog requested, and both flags are cleared so that
        // DelayStart waits for a new ready signal. bBtnRetry marks the round as a retry.
        UI_Result.SetActive(false);
        UI_Ready.SetActive(false);
        Define.DialogStart(Define.DIALOG_MESSAGE.DIALOG_Ready);
        Define.bTargetSet = false;
        Define.bBtnReadyActive = false;
        Define.bBtnRetry = true;

        MoveButtonSelect((int)SELECTTAB.SELECTTAB_Retry);
    }
    // 홈으로 갑니다~
    public void Button_Home()
    {
        // Release runs first so bullets are cleared and the page is hidden before the state change
        // to PAGE1 is requested.
        Release();
        Define.eNewGameState = Define.GAMESTATE.GAMESTATE_PAGE1;
    }

    //완료 or 멈춤상태
    private void ManualMessage()
    {
        // The Clear and Stop cases set the text; for DIALOG_Message the text keeps whatever it
        // last held.
        Img_ButtonSelect.SetActive(false);
        Text_StandBy.SetActive(false);
        ManualText.SetActive(true);

        switch (Define.eDialogMessage)
        {
            case Define.DIALOG_MESSAGE.DIALOG_Clear:
                ManualText.GetComponent<Text>().text = "Clear";
                break;
            case Define.DIALOG_MESSAGE.DIALOG_Stop:
                ManualText.GetComponent<Text>().text = "Stop";
                break;
            case Define.DIALOG_MESSAGE.DIALOG_NONE:
            case Define.DIALOG_MESSAGE.DIALOG_Ready:
                break;
        }
        StartCoroutine(DelayBackGroundOut());

    }
    //완료 or 멈춤 마무리작업 및 결과창 처리(Start Dialog)
    private void End()
    {
        // The slide menu is released and hidden before either branch, so both the home and result
        // paths start without it.
        Game_Mgr.Instance.SlideMenu.Release();
        Game_Mgr.Instance.SlideMenu.gameObject.SetActive(false);
        ManualText.SetActive(false);

        // Stop goes straight home, while Clear and Message wait for the result panel.
        if (Define.eDialogMessage == Define.DIALOG_MESSAGE.DIALOG_Stop)
        {
            Button_Home();
        }
        else
        {
            StartCoroutine(DelayTargetCheck());
        }
    }

    IEnumerator DelayTargetCheck()
    {
        // A realtime wait ignores Time.timeScale. After it, the loop polls every frame until
        // bBtnReadyActive is true, then shows the result panel with Retry highlighted. The flag is
        // not reset here.
        yield return new WaitForSecondsRealtime(1.0f);
        while (true)
        {
            if (Define.bBtnReadyActive == true)
            {
                UI_Result.SetActive(true);
                Img_ButtonSelect.SetActive(true);

                eSelect = SELECTTAB.SELECTTAB_Retry;
                Define.ButtonSelected(Img_ButtonSelect, Btn_Retry, 12f, 12f);
                break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// The panels are hidden and one frame passes before the bullets are cleared. The 0.5-second
    /// wait is scaled time, while the 2.3-second wait before the beep is real time.
    /// </summary>
    private IEnumerator DelayStandBy()
    {
        ManualText.SetActive(false);
        Img_ButtonSelect.SetActive(false);
        UI_Range_Select.SetActive(false);
        UI_Result.SetActive(false);
        UI_Ready.SetActive(false);

        yield return null;

        Debug.Log("삭제 시작");
        foreach (GameObject obj in Define.BulletList)
        {
            Destroy(obj);
        }
        Define.BulletList.RemoveAll(x => true);

        foreach (GameObject obj in Define.BulletList)
        {
            Destroy(obj);
        }
        Debug.Log("삭제 종료");

        yield return new WaitForSeconds(0.5f);

        SoundMgr.Instance.Play_Eftsound(SoundMgr.eEFT_SOUND.eEFT_SOUND_STANDBY);

        yield return new WaitForSecondsRealtime(2.3f);

        SoundMgr.Instance.Play_Eftsound(SoundMgr.eEFT_SOUND.eEFT_SOUND_BEEP);

        // Cleared after the call, so each subscription fires at most once.
        Page3_startHandler?.Invoke();
        Page3_startHandler = null;

        // Release deactivates the page, which also ends this coroutine.
        Release();
    }

    /// <summary>
    /// Both sequences are stopped before Release so no pending Page3_startHandler call can fire
    /// afterward.
    /// </summary>
    public void StopDelayPlay()
    {
        if (delayStandby != null)
        {
            StopCoroutine(delayStandby);
            delayStandby = null;
        }
        if (delayStart != null)
            {
                StopCoroutine(delayStart);
                delayStart = null;
            }

        Release();
    }

    // 클리어 멈춤후 백그라운드 어둡게
    private IEnumerator DelayBackGroundOut()
    {
        // Alpha is reset to 0, then after 0.8 seconds it rises by 3/255 per step until it reaches
        // 56/255. The steps run 0, 3, …, 54, 57, so there are 19 of them and the fade stops at
        // 57/255.
        Color BGColor = BackGround.GetComponent<Image>().color;
        BGColor.a = 0;
        BackGround.GetComponent<Image>().color = BGColor;
        yield return new WaitForSecondsRealtime(.8f);

        while (BGColor.a < 56f / 255f)
        {
            yield return new WaitForSecondsRealtime(.01f);
            BGColor.a += 3f / 255f;
            BackGround.GetComponent<Image>().color = BGColor;
        }
        // End runs after a further half-second pause.
        yield return new WaitForSecondsRealtime(.5f);
        End();
    }

    // Title||Stop||Clear 텍스트 페이드아웃
    private IEnumerator FadeOutText(GameObject ObjText, float fSeconds)
    {
        // After a one-second hold, alpha drops by about 1/255 per step. WaitForSeconds(.001f)
        // resumes at most once per frame, so a fade from 1 takes about 255 frames and its speed
        // depends on frame rate.
        yield return new WaitForSeconds(1f);

        Color color;
        while (true)
        {
            yield return new WaitForSeconds(.001f);

            if (ObjText == null)
                yield break;

            color = ObjText.GetComponent<Text>().color;
            color.a -= 0.003921569f;
            ObjText.GetComponent<Text>().color = color;
            if (0 >= color.a)
                break;
        }
        // Alpha is restored to 1 so the text is fully visible next time, then End runs.
        color.a = 1f;
        ObjText.GetComponent<Text>().color = color;
        End();
    }
}
