/*
 * Turns a UI element into one on-screen key for a WifiInputPage. A press shrinks the key briefly,
 * sends its keyId to the page and moves the page's focus to this key. The page comes from SetOwner
 * or is looked up among the parents on the first press, and SetFocus tints the key's text.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

[RequireComponent(typeof(RectTransform))]
public class KeyButton : MonoBehaviour, IPointerDownHandler
, IPointerUpHandler, IPointerClickHandler
{
    [Header("Key Identity")]
    public string keyId;

    [Header("Visual")]
    [SerializeField] private Graphic targetGraphic;
    [SerializeField] private float pressedScale = 0.9f;

    [Header("Backspace Repeat")]
    [SerializeField] private bool repeatBackspace = true;
    [SerializeField] private float repeatDelay = 0.45f;
    [SerializeField] private float repeatRate = 0.06f;

    private WifiInputPage owner;
    private Vector3 baseScale;
    private bool pressed;
    private Coroutine repeatCo;
    void Awake()
    {
        // The resting size is cached once, so PressVisual always scales from it and repeated
        // presses never compound.
        baseScale = transform.localScale;
        if (!targetGraphic) targetGraphic = GetComponent<Graphic>();
        var t = GetComponent<TMP_Text>();

        // Makes the label itself take pointer hits, so taps on the text reach these handlers.
        if (t != null) 
            t.raycastTarget = true;
    }
        

    public void SetOwner(WifiInputPage o) => owner = o;
    public void OnPointerDown(PointerEventData eventData)
    {
        PressVisual(true);
        {   
            SendKeyOnce();
            // Scale is restored 0.1 s of real time later even while the pointer is still held, so
            // a held key does not stay shrunk. OnPointerUp restores it as well.
            StartCoroutine(autoPressUP());
            
        }
    }

    WaitForSecondsRealtime wait = new WaitForSecondsRealtime(0.1f);
    IEnumerator autoPressUP()
    {

        yield return wait;
        PressVisual(false);

    }

    public void OnPointerUp(PointerEventData eventData)
    {
        PressVisual(false);
        if (repeatCo != null)
        {
            StopCoroutine(repeatCo);
            repeatCo = null;
        }
    }
    public void OnPointerClick(PointerEventData eventData)
    {
    }

    private void SendKeyOnce()
    {
        // Falls back to the nearest WifiInputPage among the parents when SetOwner was not called.
        if (!owner) owner = GetComponentInParent<WifiInputPage>();
        Debug.Log("[KeyButton] Pressed keyId=" + keyId);

        owner?.OnKeyPressed(keyId);
        owner.Focus(GetComponent<KeyButton>());
    }

    private bool IsBackspace()
    {
        if (string.IsNullOrEmpty(keyId)) return false;
        string u = keyId.ToUpperInvariant();
        // The comparison ignores case, so "Del" becomes "DEL" and matches.
        return u == "BACK" || u == "DEL" || u == "BACKSPACE";
    }

    private System.Collections.IEnumerator Repeat()
    {
        yield return new WaitForSeconds(repeatDelay);
        while (true)
        {
            SendKeyOnce();
            yield return new WaitForSeconds(repeatRate);
        }
    }

    private void PressVisual(bool on)
    {
        // With a base scale of 1 and a pressedScale of 0.9, the key shows at 0.9 while pressed.
        transform.localScale = on ? baseScale * pressedScale : baseScale;
    }

    public void SetFocus(bool on)
    {
        var t = GetComponent<TMP_Text>();
        if (t == null) return;
        t.color = on ? Color.yellow : Color.white;
    }
}
