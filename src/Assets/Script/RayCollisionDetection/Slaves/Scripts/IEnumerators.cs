using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
/* 
    CoRoutine을 작성할때 매번 적는게 너무 귀찮아서 
    포인터 역할을 하려고 만든 스크립트.
*/
public class IEnumerators : Singleton<IEnumerators>
{
    // Dialog_Page 띄우려면 여기 있어야함
    public void Initailze()
    {
    }

    // 로딩화면 페이드인
    public IEnumerator FadeINCoroutine(GameObject Obj, float fSeconds)
    {
        // The rate is alpha per second; 0.5 s gives 2 per second, so at 60 fps each frame adds
        // about 0.033.
        float fFade = 1f / fSeconds;   // 초당 알파 변화량
        if (Obj == null)
            yield break;

        // Alpha goes to 0 before SetActive so the object never shows a frame at its old alpha. Obj
        // must carry an Image.
        Color color = Obj.transform.GetComponent<Image>().color;
        color.a = 0f;
        Obj.transform.GetComponent<Image>().color = color;
        Obj.gameObject.SetActive(true);

        while (true)
        {
            // Each step waits a frame first, and Obj may be destroyed during that wait, so it is
            // checked again.
            yield return null;

            if (Obj == null)
                yield break;

            color.a += fFade * Time.deltaTime;
            Obj.transform.GetComponent<Image>().color = color;
            if (1f <= color.a)
                break;
        }
        // The last step can pass 1, so alpha is set to exactly 1.
        color.a = 1f;
        Obj.transform.GetComponent<Image>().color = color;

    }

    //로딩화면 페이드아웃
    public IEnumerator FadeOutCoroutine(GameObject Obj, float fSeconds, bool bDestroy = true)
    {
        float fFade = 1f / fSeconds;   // 초당 알파 변화량

        Color color;
        while (true)
        {
            yield return null;

            if (Obj == null)
                yield break;

            // The colour is read again each frame, so a colour change made elsewhere during the
            // fade is kept.
            color = Obj.transform.GetComponent<Image>().color;
            color.a -= fFade * Time.deltaTime;
            Obj.transform.GetComponent<Image>().color = color;
            if (0f >= color.a)
                break;
        }

        if (bDestroy)
        {
            Destroy(Obj); // 페이드 아웃 다 된뒤 파괴.
        }
        else
        {
            // Alpha goes back to 1 so the object is fully visible the next time it is enabled.
            color.a = 1f;
            Obj.transform.GetComponent<Image>().color = color;
            Obj.SetActive(false); //파괴 할꺼 아니면 setactive(false)..
        }
    }
    //로딩화면 페이드아웃
    public IEnumerator FadeOutChildCoroutine(GameObject Obj, float fSeconds, bool bDestroy = true)
    {
        float fFade = 1f / fSeconds;   // 초당 알파 변화량

        Color color;
        while (true)
        {
            yield return null;

            if (Obj == null)
                yield break;

            // Only the first child's Image fades, so Obj needs at least one child that has an
            // Image.
            color = Obj.transform.GetChild(0).GetComponent<Image>().color;
            color.a -= fFade * Time.deltaTime;
            Obj.transform.GetChild(0).GetComponent<Image>().color = color;
            if (0f >= color.a)
                break;
        }

        if (bDestroy)
        {
            Destroy(Obj); // 페이드 아웃 다 된뒤 파괴.
        }
        else
        {
            color.a = 1f;
            Obj.transform.GetChild(0).GetComponent<Image>().color = color;
            Obj.SetActive(false); //파괴 할꺼 아니면 setactive(false)..
        }
    }


    // 버튼 클릭후 너무 빠르게 이벤트로 넘어가지말라고 만든 딜레이
    public IEnumerator DelayButtonOnClick(GameObject Btn_Obj)
    {
        // A disabled button is skipped. Otherwise onClick fires 0.2 s later, without checking the
        // button again.
        if (Btn_Obj.GetComponent<Button>().interactable == false)
            yield break;

        yield return new WaitForSeconds(0.2f);
        Btn_Obj.GetComponent<Button>().onClick.Invoke();
    }
}
