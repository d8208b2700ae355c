/*
 * Keeps a UI Image cursor on the mouse position and hides it while the left button is held or
 * after the mouse has been still for HideThreshold (2) seconds. Awake keeps one static Instance.
 * Update calls UpdateCursorVisibility every frame, which compares Input.mousePosition with
 * preMousePos to detect movement. If no cursor Image is assigned, it builds one from the
 * "Image/UI/Cursor" sprite under a Canvas it finds. CursorInput moves the cursor onto a given
 * canvas, and CursorParentInit returns it under util.
 */
using UnityEngine;
using UnityEngine.UI;

public class CursorEvent : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; any later instance destroys its own GameObject.
    /// </summary>
    public static CursorEvent Instance;

    [SerializeField]
    private Camera UICamera;

    [Header("커서 이미지")]
    [SerializeField] private Image cursor;

    // 커서 마우스 이벤트

    const float HideThreshold = 2f;
    [SerializeField]
    [Header("기본 부모 오브젝트")]
    private GameObject util;

    [Header("이전 프레임 마우스 위치")]
    [System.NonSerialized]
    public Vector3 preMousePos = Vector3.zero;
    /// <summary>
    /// Seconds without movement; reset to 0 whenever the mouse moves.
    /// </summary>
    float fCursorTime = 0f;
    private Camera mainCam;
    private bool isTouching = false;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }

        mainCam = Camera.main;
    }

    void Update()
    {
        UpdateCursorVisibility();
    }

    //=================
    // Cursor Events
    //=================

    public void CursorInput(Canvas canvas)
    {
        // The default SetParent keeps world values, so localScale is reset to one afterwards; last
        // sibling draws above the canvas's other children.
        cursor.transform.SetParent(canvas.transform);
        cursor.transform.SetAsLastSibling();
        cursor.transform.localScale = Vector3.one;
    }

    public void CursorParentInit()
    {
        // Passing false keeps the current local position, rotation and scale under util.
        cursor.transform.SetParent(util.transform, false);
    }


    private void UpdateCursorVisibility()
    {
        // 마우스가 움직이지 않고 2초 이상 경과했을 때 커서 숨기기
        // 1. 마우스 클릭 중이면 (터치중이면) 커서 안보이게
        if (Input.GetMouseButtonDown(0))
        {
            // 마우스가 눌렸을 때 터치 중으로 설정
            isTouching = true;
            if (cursor != null && cursor.gameObject.activeSelf)
            {
                cursor.gameObject.SetActive(false);  // 터치 중이면 커서 숨기기
            }
        }
        else if (Input.GetMouseButtonUp(0))
        {
            // 마우스 클릭 끝났을 때
            isTouching = false;
        }

        if (isTouching)
        {
            // While pressed, the position is tracked but the cursor is neither moved nor shown.
            preMousePos = Input.mousePosition;
            return;
        }


        // 2. 커서가 마우스 움직임으로 나타났을때, 임계시간동안 움직임이 없으면 숨기기
        if (Input.mousePosition != preMousePos)
        {
            // 커서 설정
            if (cursor == null || cursor.Equals(null))
            {
                // Runs when the cursor is missing or its object has been destroyed; without the
                // sprite or a Canvas, the frame is skipped and the check repeats next frame.
                Sprite customCursorSprite = Resources.Load<Sprite>("Image/UI/Cursor");
                if (customCursorSprite == null) return;

                Canvas targetCanvas = FindObjectOfType<Canvas>();

                if (targetCanvas == null) return;

                //GameObject은 Unity의 기본(Image, Cursor, RawImage, Slider등등) 컴포넌트를 포함한 GameObject를 생성
                GameObject cursorObj = new GameObject("Cursor",
                                                      typeof(RectTransform),
                                                      typeof(CanvasRenderer),
                                                      typeof(Image));
                cursorObj.transform.SetParent(targetCanvas.transform, false);

                Image img = cursorObj.GetComponent<Image>();
                // A non-raycast target keeps the cursor image from catching UI clicks under the
                // pointer.
                img.raycastTarget = false;
                img.sprite = customCursorSprite;
                img.preserveAspect = true;

                cursor = img;
            }

            // With no main camera the frame returns before preMousePos is updated, so the move is
            // retried next frame.
            if (mainCam == null)
            {
                mainCam = Camera.main;
                if(mainCam == null)
                return;
            }

            //마우스 좌표로 커서의 위치를 설정
            preMousePos = Input.mousePosition;
            // ScreenToWorldPoint treats z as distance from the camera, e.g. nearClipPlane 0.3 puts
            // the cursor 10.3 units away.
            Vector3 mousePos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, UICamera.nearClipPlane + 10.0f);
            Vector3 worldMousePos = Camera.main.ScreenToWorldPoint(mousePos);
            cursor.transform.position = worldMousePos;

            //마우스 커서를 표현
            if (!cursor.gameObject.activeSelf) cursor.gameObject.SetActive(true);
            fCursorTime = 0.0f;
        }
        else
        {
            fCursorTime += Time.deltaTime;
            if (fCursorTime >= HideThreshold && cursor != null && cursor.gameObject.activeSelf)
            {
                cursor.gameObject.SetActive(false);
                // Hiding happens once, when the still time first reaches the threshold while the
                // cursor is shown.
                fCursorTime = HideThreshold;
            }
        }



    }

}
