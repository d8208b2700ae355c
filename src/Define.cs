/*
 * Global static state and helpers shared across scenes: game-state and dialog enums and flags,
 * bullet prefabs and lists of spawned bullets, and ranking data. Awake loads the bullet prefabs,
 * so a Define component must have woken before NewCreateBullet instantiates Bullet. The raycast
 * helpers all turn a world position into a screen point with Camera.main. They then hit-test
 * either the Game_Mgr canvas's GraphicRaycaster or the physics scene. The remaining helpers place
 * a selection frame on a button, swap bullet effects, save ranking data and raise a dialog request
 * through static flags.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Define : MonoBehaviour
{
    public enum GAMESTATE
    {
        GAMESTATE_NONE = 0,
        GAMESTATE_PAGE1,
        GAMESTATE_PAGE2,
        GAMESTATE_PAGE3,
        GAMESTATE_PAGE4_RECORD,
        GAMESTATE_ONLINE_LOBBY,
        GAMESTATE_PAGE3_ONLINE,
        GAMESTATE_MATCHMAKING_PLAY,
        GAMESTATE_END
    }

    public static GAMESTATE eNowGameState;
    public static GAMESTATE eNewGameState;
    public static GAMESTATE eSaveGameState;


    public static bool isMatchmaking = false;

    public enum DIALOG_MESSAGE
    {
        DIALOG_NONE = 0,
        DIALOG_Ready,
        DIALOG_Clear,
        DIALOG_Continue,
        DIALOG_Stop,
        DIALOG_Message
    }
    public static bool bUISound = false;
    public static bool bSlide = false;
    public static bool bStopSlide = false;

  

    public static bool bDialog_Start = false;
    public static DIALOG_MESSAGE eDialogMessage;

    public static bool bStopTimer = false;
    public static bool bBtnRetry = false;
    public static bool TargetMove = false;
    public static bool bTargetSet = false;
    public static bool bBtnReadyActive = false;
    public static bool iskeyboard = false;
    public static float cameraheight = 350f;

    public static float[] target0size = new float[5];
    public static float[] target1size = new float[4];

    public static float eSmt_Inch;
    public static GameObject Bullet;
    public static GameObject targetBullet;
    public static GameObject Dirt_Effect;
    public static GameObject Metal_Effect;

    /// <summary>
    /// Both bullet lists are emptied and their objects destroyed by ClearBullet.
    /// </summary>
    public static List<GameObject> BulletList = new List<GameObject>();
    public static List<GameObject> TargetBulletList = new List<GameObject>();
    public static List <GameObject> TargetPaperList = new List<GameObject>();

    public class ShooterData
    {
        public int Class;
        public string Name;
        public float Score;

        /// <summary>
        /// Every field is a value type or a string, so the copy shares nothing mutable with the
        /// source.
        /// </summary>
        public ShooterData DeepCopy()
        {
            return new ShooterData()
            {
                Class = Class,
                Name = Name,
                Score = Score
            };
        }
    }

    private const int iGameLabel = 101;
    /// <summary>
    /// Concatenates to "Output/RankData_Game101_0_5m"; SaveAllPlayData saves to this path.
    /// </summary>
    public static readonly string strRankDataPath_0_5m = "Output/RankData_Game" + iGameLabel + "_0_5m";

    public static List<ShooterData> ShooterList_0_5m = new List<ShooterData>();
    public static ShooterData shooterData;

    private void Awake()
    {
        Bullet = Resources.Load<GameObject>("Prefabs/Bullet");
        targetBullet = Resources.Load<GameObject>("Prefabs/targetBullet");
    }

    //=========================
    // 랭킹 보드에 사용되는 메서드
    //=========================
    public static List<ShooterData> GetAllPlayDatas()
    {
        // A new list, so callers can add or remove entries without touching ShooterList_0_5m,
        // though the ShooterData objects are shared.
        var list = new List<ShooterData>();

        list.AddRange(ShooterList_0_5m);
        return list;
    }

    public static List<ShooterData> GetPlayDatas(int selectedTarget, int selectedRange)
    {
        // Only target 0 with range 0 is mapped, and it returns the live list itself; any other
        // pair gives null.
        if (selectedTarget == 0 && selectedRange == 0)
            return ShooterList_0_5m;

        return null;
    }
    public static GameObject GetUIName(Vector3 worldpos)
    {
        // Needs a GraphicRaycaster on Game_Mgr.Instance.m_canvas; the first result is returned, or
        // null when nothing is hit.
        GraphicRaycaster gr = Game_Mgr.Instance.m_canvas.GetComponent<GraphicRaycaster>();
        PointerEventData ped = new PointerEventData(null);
        List<RaycastResult> results = new List<RaycastResult>();
        ped.position = Camera.main.WorldToScreenPoint(worldpos);
      
        gr.Raycast(ped, results);

        if (results.Count == 0)
        {
            return null;
        }
        else
        {
            Debug.Log(results[0].gameObject.name);
            return results[0].gameObject;
        }
    }

    public static GameObject GetCilckGameObject2D(Vector3 vInputVector, Vector2 holdover)
    {
        PointerEventData pdEvent = new PointerEventData(null);
        pdEvent.position = Camera.main.WorldToScreenPoint(vInputVector);
        
        RaycastHit hittest; //충돌판정 결과 저장
        // The 2D check runs only when the 3D hit's collider name contains "TarPosCatcher".
        if (Physics.Raycast(Camera.main.ScreenPointToRay(pdEvent.position), out hittest)) //레이캐스팅을 통해 특정 오브젝트 태그또는 특정스크립트 유무 판별
        {
            Debug.Log("MOUSE CLICK OBJECT NAME : " + hittest.collider.gameObject.name);
            if (hittest.collider.name.Contains("TarPosCatcher"))
            {              
                GameObject hitObj = null;

                RaycastHit2D hit2d = Physics2D.Raycast(hittest.point, hittest.point, 1f);
                // No 2D hit returns null.
                if (!hit2d) { return null; }
                if (hit2d.collider != null)
                {
                    Debug.Log("MOUSE CLICK OBJECT NAME : " + hit2d.collider.gameObject.name);
                    hitObj = hit2d.collider.gameObject;
                }
                return hitObj;
            }
        }
        return null;
    }
    public static RaycastHit GetCilckGameObject3D(Vector3 vInputVector)
    {
        PointerEventData pdEvent = new PointerEventData(null);
        pdEvent.position = Camera.main.WorldToScreenPoint(vInputVector);

        Ray ray = Camera.main.ScreenPointToRay(pdEvent.position);
        RaycastHit hittest; //충돌판정 결과 저장

        if (Physics.Raycast(ray, out hittest)) //레이캐스팅을 통해 특정 오브젝트 태그또는 특정스크립트 유무 판별
        {
            Debug.Log("MOUSE CLICK OBJECT NAME : " + hittest.collider.gameObject.name);
            if (hittest.collider.name.Contains("ignore"))
            {
                // 결과는 거리순이 아니다: ignore 가 아닌 것 중 가장 가까운 것
                RaycastHit[] Hits = Physics.RaycastAll(ray);
                // Resetting leaves the collider null, which marks that no hit has been chosen yet.
                // Example: hits "ignoreA" at 2, "wall" at 5 and "floor" at 3 give "floor". If
                // every hit is ignored, or the first ray missed, the returned hit has a null
                // collider, so callers must check it.
                hittest = new RaycastHit();
                foreach (RaycastHit hit in Hits)
                {
                    if (!hit.collider.name.Contains("ignore") && (hittest.collider == null || hit.distance < hittest.distance))
                        hittest = hit;
                }
            }
        }
        return hittest;
    }



    public static void ButtonSelected(GameObject Img_ButtonSelect, GameObject Btn_Obj, float fWidth = 12f, float fHeight = 12f)
    {
        Img_ButtonSelect.transform.eulerAngles = Btn_Obj.transform.eulerAngles;
        Img_ButtonSelect.transform.position = Btn_Obj.transform.position;
        // Shifts the frame by (-fWidth/2, +fHeight/2) locally and grows it by fWidth and fHeight;
        // with the defaults of 12 that is 6 left, 6 up and 12 larger each way.
        Img_ButtonSelect.GetComponent<RectTransform>().transform.localPosition = new Vector2(Img_ButtonSelect.GetComponent<RectTransform>().transform.localPosition.x - fWidth / 2f, Img_ButtonSelect.GetComponent<RectTransform>().transform.localPosition.y + fHeight / 2f);
        Img_ButtonSelect.GetComponent<RectTransform>().transform.localScale = Btn_Obj.GetComponent<RectTransform>().transform.localScale;
        Img_ButtonSelect.GetComponent<RectTransform>().sizeDelta = new Vector2(Btn_Obj.GetComponent<RectTransform>().sizeDelta.x + fWidth, Btn_Obj.GetComponent<RectTransform>().sizeDelta.y + fHeight);

    }
    public static void PlayUISound()
    {
        SoundMgr.Instance.Play_UIsound(SoundMgr.eUI_SOUND.eUI_SOUND_BTN);
        // Set after the sound plays; nothing here clears it.
        Define.bUISound = true;
    }
    public static GameObject CreateBullet(Transform Parent, Vector3 worldpos)
    {

        return null;
    }
    public static GameObject NewCreateBullet(Transform Parent, Vector3 worldpos, Vector2 missover)
    {
        GameObject newbullet = Instantiate(Bullet);
        // Only the newest target bullet keeps its Mark visible, because the previous last one is
        // hidden before the new one is added.
        if(TargetBulletList.Count > 0)
        {
            // 이전 탄 마크 삭제
            TargetBulletList[TargetBulletList.Count - 1].transform.Find("BulletEffect2").transform.Find("Mark").gameObject.SetActive(false);
        }
        TargetBulletList.Add(newbullet);
        newbullet.GetComponent<Image>().sprite = Resources.Load<Sprite>("Image/Bullet/targetBullet");
        // Passing false keeps the prefab's local values under Parent.
        newbullet.transform.SetParent(Parent, false);
        PointerEventData pdEvent = new PointerEventData(null);
       pdEvent.position = Camera.main.WorldToScreenPoint(worldpos);


        RaycastHit hittest; //충돌판정 결과 저장
        if (Physics.Raycast(Camera.main.ScreenPointToRay(pdEvent.position), out hittest)) //레이캐스팅을 통해 특정 오브젝트 태그또는 특정스크립트 유무 판별
        {
            Debug.Log("MOUSE CLICK OBJECT NAME : " + hittest.collider.gameObject.name);
            if (hittest.collider.name.Contains("TarPosCatcher"))
            {
                // A hit on a "TarPosCatcher" collider snaps the bullet to the surface point;
                // otherwise the given worldpos is used.
                worldpos = hittest.point;
            }
        }


        // Only x and y are taken; z stays as the bullet's own position.
        newbullet.GetComponent<RectTransform>().position = new Vector3(worldpos.x, worldpos.y, newbullet.GetComponent<RectTransform>().position.z);

        return newbullet;
    }
public static void BulletChange(GameObject Obj, string EffectName)
    {
        // All three effect children are hidden, then the named one is shown.
        Obj.transform.Find("BulletEffect").gameObject.SetActive(false);
        Obj.transform.Find("BulletEffect2").gameObject.SetActive(false);
        Obj.transform.Find("BulletEffect3").gameObject.SetActive(false);
        Obj.transform.Find(EffectName).gameObject.SetActive(true);
        // Any exception from playing, such as no Animator on the child, is swallowed, so the
        // effect stays shown without animation.
        try { Obj.transform.Find(EffectName).GetComponent<Animator>().Play(EffectName); }
        catch { }
    }

    /// <summary>
    /// Same hit test as GetUIName, without logging.
    /// </summary>
    public static GameObject GetUIObj(Vector3 worldpos)
    {
        GraphicRaycaster gr = Game_Mgr.Instance.m_canvas.GetComponent<GraphicRaycaster>();
        PointerEventData ped = new PointerEventData(null);
        List<RaycastResult> results = new List<RaycastResult>();
        ped.position = Camera.main.WorldToScreenPoint(worldpos);

        gr.Raycast(ped, results);

        if (results.Count == 0)
        {
            return null;
        }
        else
        {

            return results[0].gameObject;
        }
    }

    public static void SaveAllPlayData()
    {

        // The ranking list is handed to FileMgr first, then written to the 0.5 m path.
        Singleton<FileMgr>.Instance.SaveRankDataSetting(ShooterList_0_5m, false);
        Singleton<FileMgr>.Instance.SaveData(Define.strRankDataPath_0_5m);
    }

    public static void ClearBullet()
    {
        foreach(GameObject obj in BulletList)
        {
            // Destroy takes effect at the end of the frame; the list is emptied right away.
            Destroy(obj);
        }
        BulletList.RemoveAll(x => true);
        foreach (GameObject obj in TargetBulletList)
        {
            Destroy(obj);
        }
        TargetBulletList.RemoveAll(x => true);
    }

    public static void DialogStart(DIALOG_MESSAGE DiaLog_Msg)
    {
        // Only raises the flag and stores the message; showing the dialog is left to whatever
        // reads these fields.
        bDialog_Start = true;
        eDialogMessage = DiaLog_Msg;

    }
}
