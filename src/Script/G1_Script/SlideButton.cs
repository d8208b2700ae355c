/*
 * Runs a slide-out button panel driven by single-letter arcade key strings. initialize shows the
 * panel and highlights the slide arrow. OnArcadePush changes or triggers the current selection,
 * then redraws the highlight. SlideArrow plays the right-slide animation. AnimationPause holds the
 * panel open until Define.bStopSlide is cleared, then slides it back left and resets the
 * selection. Control passes through static Define flags (bSlide, bStopSlide, bStopTimer) that
 * other code also reads and writes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class SlideButton : MonoBehaviour
{
    #region Enum
    /// <summary>
    /// Declaration order matters: OnArcadePush tests the range Stop..CP (values 1 to 4), and
    /// MoveButtonSelect casts raw ints onto these values.
    /// </summary>
    private enum SELECTTAB
    {
        SELECTTAB_SlideArrow,
        SELECTTAB_Stop,
        SELECTTAB_Stop2,
        SELECTTAB_Clear,
        SELECTTAB_CP
    }
    #endregion

    /// <summary>
    /// Current cursor position; MoveSelectTab maps it to the matching Btn_ object.
    /// </summary>
    private SELECTTAB eSelect = SELECTTAB.SELECTTAB_SlideArrow;
    public GameObject button;
    public GameObject button2;

    public GameObject Btn_SlideArrow;
    public GameObject Btn_Stop;
    public GameObject Btn_Stop2;
    public GameObject Btn_Clear;
    public GameObject Btn_CP;

    [SerializeField]
    private GameObject Img_ButtonSelect;

    public void initialize()
    {
        gameObject.SetActive(true);
        button2.SetActive(true);
        // Resetting the selection here keeps it in step with the highlight drawn on the next line.
        eSelect = SELECTTAB.SELECTTAB_SlideArrow;
        Define.ButtonSelected(Img_ButtonSelect, Btn_SlideArrow, 12.0f, 12.0f);
    }

    public void SlideArrow()
    {
        gameObject.GetComponent<Animator>().Play("RightSlide");
        // 오른쪽으로 이동 중
        Define.bSlide = true;
    }

    public void Stop()
    {
        Define.bStopTimer = true;
        Define.DialogStart(Define.DIALOG_MESSAGE.DIALOG_Stop);
    }

    public void Clear()
    {
        // Clearing the flag ends the wait loop in StopSlideCheck, so Clear also slides the panel
        // back.
        Define.bStopSlide = false;
        Define.ClearBullet();
    }

    /// <summary>
    /// CP 버튼 클릭 - 게임 종료
    /// </summary>
    public void CP()
    {
        Game_Mgr.Instance.QuitGame();
    }

    /// <summary>
    /// 매치메이킹 리소스 정리
    /// </summary>
    private void CleanupMatchmakingResources()
    {
        // 타이머 중지
        Define.bStopTimer = true;

        // Bullet 리스트 정리
        foreach (GameObject bullet in Define.BulletList)
        {
            Destroy(bullet);
        }
        // The always-true predicate empties the list once each object in it has been destroyed.
        Define.BulletList.RemoveAll((GameObject x) => { return true; });

        foreach (GameObject bullet in Define.TargetBulletList)
        {
            Destroy(bullet);
        }
        Define.TargetBulletList.RemoveAll((GameObject x) => { return true; });

        // SlideButton 리셋
        this.Release();

        // Dialog 숨기기
        Game_Mgr.Instance.DialogPage.StopDelayPlay();

        Debug.Log("[SLIDE_BUTTON] Matchmaking resources cleaned up");
    }

    public void AnimationPause()
    {
        Define.bStopSlide = true;
        // The coroutine polls the flag every frame rather than using a callback, so anything that
        // clears bStopSlide releases the panel.
        StartCoroutine(StopSlideCheck());
    }

    IEnumerator StopSlideCheck()
    {
        // A do-while always waits at least one frame, even if the flag is already false when the
        // coroutine starts.
        do
        {
            yield return null;
        }
        while (Define.bStopSlide);
        Define.bSlide = false;
        this.gameObject.GetComponent<Animator>().Play("LeftSlide");
        // The SlideArrow case in MoveSelectTab draws nothing, so the highlight is placed directly
        // on the next line.
        eSelect = SELECTTAB.SELECTTAB_SlideArrow;
        Define.ButtonSelected(Img_ButtonSelect, Btn_SlideArrow, 12.0f, 12.0f);
    }

    public void OnArcadePush(string keys)
    {
        switch (keys)
        {
            // L and R only toggle between Stop and CP; from any other selection they do nothing.
            case "L":
                if (eSelect == SELECTTAB.SELECTTAB_CP)
                {
                    eSelect = SELECTTAB.SELECTTAB_Stop;
                }
                break;
            case "R":
                if (eSelect == SELECTTAB.SELECTTAB_Stop)
                {
                    eSelect = SELECTTAB.SELECTTAB_CP;
                }
                break;
            case "U":
                // U or D with Stop, Stop2, Clear or CP selected clears bStopSlide, which lets
                // StopSlideCheck slide the panel back.
                if (eSelect >= SELECTTAB.SELECTTAB_Stop && eSelect <= SELECTTAB.SELECTTAB_CP)
                {
                    Define.bStopSlide = false;
                }
                break;
            case "D":
                if (eSelect >= SELECTTAB.SELECTTAB_Stop && eSelect <= SELECTTAB.SELECTTAB_CP)
                {
                    Define.bStopSlide = false;
                }
                break;
            case "S":
                switch (eSelect)
                {
                    case SELECTTAB.SELECTTAB_SlideArrow:
                        SlideArrow();
                        break;
                    case SELECTTAB.SELECTTAB_Stop:
                        Stop();
                        break;
                    case SELECTTAB.SELECTTAB_CP:
                        CP();
                        break;
                    case SELECTTAB.SELECTTAB_Stop2:
                        Stop();
                        break;
                    case SELECTTAB.SELECTTAB_Clear:
                        Clear();
                        break;
                }
                // The UI sound plays for every S press, including when the selection maps to no
                // action.
                Define.PlayUISound();
                break;
        }
        // Runs after every key, including unrecognised ones, to redraw the highlight for the
        // current selection.
        MoveSelectTab();
    }

    public void Release()
    {
        // Rebind returns the Animator to its default state, so the next initialize starts from the
        // unslid pose.
        base.gameObject.GetComponent<Animator>().Rebind();
        Define.bStopSlide = false;
        Define.bSlide = false;
        base.gameObject.SetActive(false);
    }

    public void MoveSelectTab()
    {
        switch (eSelect)
        {
            case SELECTTAB.SELECTTAB_SlideArrow:
                break;
            case SELECTTAB.SELECTTAB_Stop:
                Define.ButtonSelected(Img_ButtonSelect, Btn_Stop, 12.0f, 12.0f);
                break;
            case SELECTTAB.SELECTTAB_CP:
                Define.ButtonSelected(Img_ButtonSelect, Btn_CP, 12.0f, 12.0f);
                break;
            case SELECTTAB.SELECTTAB_Stop2:
                // 하단 Stop 버튼 선택
                Define.ButtonSelected(Img_ButtonSelect, Btn_Stop2, 12.0f, 12.0f);
                break;
            case SELECTTAB.SELECTTAB_Clear:
                // Clear 버튼 선택
                Define.ButtonSelected(Img_ButtonSelect, Btn_Clear, 12.0f, 12.0f);
                break;
        }
    }

    /// <summary>
    /// Example: 3 selects Clear and highlights Btn_Clear; an int outside 0 to 4 matches no case, so
    /// the highlight stays where it was.
    /// </summary>
    public void MoveButtonSelect(int iSelectTab)
    {
        eSelect = (SELECTTAB)iSelectTab;
        MoveSelectTab();
    }
}
