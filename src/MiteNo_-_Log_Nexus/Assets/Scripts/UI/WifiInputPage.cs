/*
 * Runs an on-screen keyboard with English, Korean and symbol layouts and a shift lock, and shows a
 * Wi-Fi name and signal icon. Keys are KeyButton children found at Awake. Input comes either as a
 * key id through OnKeyPressed or as arcade L/R/U/D/S events that move a focus box and press the
 * focused key. Each key id is mapped through static tables to its label and its typed text, and
 * the text goes to a CustomInputField. The layout, lastAlpha and shiftMode fields are shared
 * state. Every mode change calls RefreshLabels and then UpdateAllModeVisuals, so the keycaps and
 * the shift icon match the mode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class WifiInputPage : MonoBehaviour
{
    /// <summary>
    /// Eng and Kor are the alphabet layouts. Symbol replaces letters and digits with punctuation.
    /// </summary>
    enum Layout { Eng, Kor, Symbol }

    [Header("Input target (CustomInputField only)")]
    [SerializeField] public CustomInputField customInputField;

    [Header("Keyboard root (all KeyButton children)")]
    [SerializeField] private Transform keyboardRoot;

    [Header("Focus highlight (single box RectTransform)")]
    [SerializeField] private RectTransform focusHighlight;

    /// <summary>
    /// Locked behaves as a one-shot shift: any character key sets it back to Off through
    /// ShiftOffWhenClick.
    /// </summary>
    enum ShiftMode { Off, Locked }

    private ShiftMode shiftMode = ShiftMode.Off;

    private Layout layout = Layout.Eng;
    /// <summary>
    /// Remembers the last alphabet layout, Eng or Kor, so that leaving Symbol returns to it.
    /// </summary>
    private Layout lastAlpha = Layout.Eng;

    /// <summary>
    /// Filled once in Awake in GetComponentsInChildren order. keys[0] receives the first focus.
    /// </summary>
    private List<KeyButton> keys = new();
    private KeyButton focusedKey;

    [Header("Shift visuals")]
    [SerializeField] private string shiftDefaultResourcePath = "Image/Icon/Shift";
    [SerializeField] private string shiftLockResourcePath = "Image/Icon/shift_lock";
    [SerializeField] private UnityEngine.UI.Image shiftIconImage;

    private Sprite shiftDefaultSprite;
    private Sprite shiftLockSprite;

    [SerializeField] private Color shiftColorNormal = Color.white;
    [SerializeField] private Color shiftColorInSymbol = new Color(0.6f, 0.6f, 0.6f, 1f);
    private UnityEngine.UI.Graphic shiftGraphic;

    private KeyButton symbolToggleKey;
    private TMP_Text symbolToggleText;

    /// <summary>
    /// CacheShiftVisual and CacheSpecialKeys search the keys list, so they must run after the list
    /// is filled.
    /// </summary>
    private void Awake()
    {
        // Fallback: if not assigned, use this UI root
        if (!keyboardRoot) keyboardRoot = transform;

        // Collect all KeyButton children (RectTransform based)
        keys.AddRange(keyboardRoot.GetComponentsInChildren<KeyButton>(true));

        foreach (var k in keys)
            k.SetOwner(this);

        string path = "Image/Icon/WifiSignal";
        // Signal sprites 0 to 4 are loaded here or in GetWifiInfo, whichever runs first. The null
        // check stops a second load.
        if (wifiSignalStrength == null)
        {
            wifiSignalStrength = new Sprite[5];
            for (int i = 0; i < 5; i++)
            {
                wifiSignalStrength[i] =
                    Resources.Load<Sprite>($"{path}/{i}");
            }
        }

        CacheShiftVisual();
        CacheSpecialKeys();
    }

    /// <summary>
    /// Runs each time the page is shown. It clears the field and its buffer and redraws labels, but
    /// layout and shiftMode are not reset, so the page reopens in the mode it was left in.
    /// </summary>
    private void OnEnable()
    {
        RefreshLabels();
        customInputField.text = "";
        customInputField.ClearBuffer();
        UpdateAllModeVisuals();

        // First focus: first key
        if (keys.Count > 0) Focus(keys[0]);
    }

    public void OnKeyPressed(string keyIdRaw)
    {
        if (string.IsNullOrEmpty(keyIdRaw))
        {
            Debug.LogWarning("[WifiInputPage] OnKeyPressed called with EMPTY keyId!");
            return;
        }

        Debug.Log($"[WifiInputPage] Key pressed: {keyIdRaw}, Layout={layout}, ShiftMode={shiftMode}");

        // Function ids are matched in upper case and return early, so they never release the
        // shift. Only character keys reach the code below.
        switch (keyIdRaw.ToUpperInvariant())
        {
            case "SHIFT":
                if (layout == Layout.Symbol)
                {
                    Debug.Log("[WifiInputPage] SHIFT ignored in Symbol layout.");
                    return;
                }
                shiftMode = (shiftMode == ShiftMode.Locked) ? ShiftMode.Off : ShiftMode.Locked;
                RefreshLabels();
                UpdateAllModeVisuals();
                return;
            // All three ids toggle between Eng and Kor. For example, KOR pressed while in Kor
            // switches to Eng. From Symbol they return to lastAlpha without toggling.
            case "LANG":
            case "ENG":
            case "KOR":
                if (layout == Layout.Eng)
                {
                    layout = Layout.Kor;
                    lastAlpha = Layout.Kor;
                }
                else if (layout == Layout.Kor)
                {
                    layout = Layout.Eng;
                    lastAlpha = Layout.Eng;
                }
                else
                {
                    layout = lastAlpha;
                }

                RefreshLabels();
                UpdateAllModeVisuals();
                return;
            // Entering Symbol forces shift Off, because SHIFT is ignored there. Pressing a toggle
            // id again returns to lastAlpha.
            case "#+=":
            case "SYM":
            case "1/#":
            case "123":
                if (layout != Layout.Symbol)
                {
                    shiftMode = ShiftMode.Off;
                    layout = Layout.Symbol;
                }
                else
                {
                    layout = lastAlpha;
                }

                RefreshLabels();
                UpdateAllModeVisuals();
                return;
            case "ABC":
                layout = lastAlpha;
                RefreshLabels();
                UpdateAllModeVisuals();
                return;
            case "SPACE":
                Append(" ");
                return;
            case "BACK":
                Backspace();
                return;
            case "ENTER":
                // Uses the online search only when this page is Game_Mgr's keyboard_online. The
                // page hides itself either way.
                if (Game_Mgr.Instance.keyboard_online != null && Game_Mgr.Instance.keyboard_online == this)
                    Game_Mgr.Instance.KeyboardSearchOnline();
                else
                    Game_Mgr.Instance.KeyboardSearch();
                gameObject.SetActive(false);
                return;
            case "OK":
                Submit();
                return;
            case "CLOSE":
                Game_Mgr.Instance.onlineLobbyUI.ChatInputFieldPosChange();
                gameObject.SetActive(false);
                return;
        }

        // Example: with shift locked in Eng, key "a" resolves to "A" and is appended, then
        // ShiftOffWhenClick turns shift off and the labels go back to lower case. In Eng, a
        // multi-letter id resolves to null and nothing is appended.
        var outText = ResolveOutput(keyIdRaw);
        if (!string.IsNullOrEmpty(outText))
        {
            Debug.Log($"[WifiInputPage] Output text: {outText}");
            Append(outText);
        }

        ShiftOffWhenClick();
    }

    private void ShiftOffWhenClick()
    {
        // In Symbol the shift is already forced Off, so nothing needs to be redrawn.
        if (layout == Layout.Symbol || shiftMode == ShiftMode.Off)
        {
            Debug.Log("[WifiInputPage] Shift Already Off");
            return;
        }

        shiftMode = ShiftMode.Off;
        RefreshLabels();
        UpdateAllModeVisuals();
    }

    private bool IsShifted()
    {
        return shiftMode == ShiftMode.Locked;
    }

    private void RefreshLabels()
    {
        foreach (var keyBtn in keys)
        {
            // Only keys with a TMP_Text on their own GameObject are relabeled. Rich text is turned
            // off so symbol labels such as "<" and ">" are not read as markup.
            var slot = keyBtn.GetComponent<TMP_Text>();

            if (slot == null) continue;
            if (slot.richText) slot.richText = false;
            string k = keyBtn.keyId == null ? "" : keyBtn.keyId.ToUpperInvariant();

            // Function keys keep their designed label. An id outside FuncKeys that no table maps,
            // such as "Close", shows its upper-cased id.
            bool isFunc = FuncKeys.Contains(k);
            if (isFunc) continue;

            slot.text = GetLabelForKey(k);

        }
        UpdateSymbolToggleLabel();

    }

    /// <summary>
    /// Receives the upper-cased id. Example in Kor with shift: "Q" maps to "ㅂ" and then to "ㅃ". "A"
    /// maps to "ㅁ", which has no shifted form, so it stays "ㅁ".
    /// </summary>
    private string GetLabelForKey(string id)
    {
        bool shift = IsShifted();

        if (layout == Layout.Symbol)
        {

            if (SymByKeyId.TryGetValue(id, out var sym)) return sym;
            return id;
        }

        if (layout == Layout.Kor)
        {
            // 숫자는 언어 키와 무관하게 표시 유지
            if (id.Length == 1 && char.IsDigit(id[0])) return id;

            if (!KorLabelsByKeyId.TryGetValue(id, out var baseLabel)) return id;
            if (!shift) return baseLabel;

            if (JamoShift.TryGetValue(baseLabel, out var sh)) return sh;
            return baseLabel;
        }

        // Eng
        if (id.Length == 1 && char.IsLetter(id[0]))
        {
            return shift ? id.ToUpperInvariant() : id.ToLowerInvariant();
        }

        // 숫자는 Eng에서도 표시 유지
        return id;
    }

    /// <summary>
    /// Follows the same mapping as GetLabelForKey, so a key types what its cap shows. Unmapped ids
    /// in Symbol or Kor return the original-case keyId, which is then appended as text.
    /// </summary>
    private string ResolveOutput(string keyId)
    {
        bool shift = IsShifted();
        var id = keyId.ToUpperInvariant();

        if (layout == Layout.Symbol)
        {
            if (!SymByKeyId.TryGetValue(id, out var sym)) return keyId;
            return sym;
        }

        if (layout == Layout.Eng)
        {
            if (id.Length == 1 && char.IsLetter(id[0]))
            {
                return shift ? id.ToUpperInvariant() : id.ToLowerInvariant();
            }
            if (id.Length == 1 && char.IsDigit(id[0]))
            {
                return id;
            }
            return null;
        }

        // Kor
        if (id.Length == 1 && char.IsDigit(id[0])) return id;

        if (!KorLabelsByKeyId.TryGetValue(id, out var baseLabel)) return keyId;
        if (!shift) return baseLabel;

        if (JamoShift.TryGetValue(baseLabel, out var sh)) return sh;
        return baseLabel;
    }

    private void Append(string s)
    {
        if (customInputField == null) return;

        customInputField.InputText(s);
    }

    private void Backspace()
    {
        if (customInputField == null) return;

        // If the text is already empty, only customInputField.Backspace() runs.
        var cur = customInputField.text ?? "";
        if (cur.Length > 0)
            customInputField.text = cur.Substring(0, cur.Length - 1);

        customInputField.Backspace();
    }

    private void Submit()
    {
        if (customInputField == null) return;

        customInputField.Submit();
    }

    // ---------- Arcade input ----------
    public void Global_PassOnArcadeEvent(string key)
    {
        // L/R/U/D move the focus box and S presses the focused key, using the same path as a
        // direct key press.
        if (string.IsNullOrEmpty(key)) return;

        switch (key.ToUpperInvariant())
        {
            case "L":
                MoveFocus(Vector2.left);
                return;
            case "R":
                MoveFocus(Vector2.right);
                return;
            case "U":
                MoveFocus(Vector2.up);
                return;
            case "D":
                MoveFocus(Vector2.down);
                return;
            case "S":
                if (focusedKey != null)
                {
                    Debug.Log($"[Arcade] Select → {focusedKey.keyId}");
                    OnKeyPressed(focusedKey.keyId);
                    return;
                }
                Debug.LogWarning("[Arcade] 포커스된 키 없음");
                return;
            default:
                Debug.Log($"[Arcade] Unknown input: {key}");
                return;
        }
    }

    /// <summary>
    /// Picks the nearest key on the chosen side of the focused key, compared by world position. The
    /// score weights vertical offset by 1000 and adds the squared distance, so moving sideways
    /// favors keys in the same row. Example from (0,0) moving right: a key at (100,0) scores 10000
    /// and one at (10,20) scores 20500, so the farther key in the same row wins. On a tie the
    /// earlier key in the list is kept.
    /// </summary>
    private void MoveFocus(Vector2 dir)
    {
        // With nothing focused, focus jumps to the first key and the move continues from there.
        if (focusedKey == null && keys.Count > 0)
        {
            Focus(keys[0]);
        }

        if (focusedKey == null)
        {
            Debug.Log("[Arcade] 이동할 키 없음");
            return;
        }

        Vector2 current = focusedKey.transform.position;
        KeyButton best = null;
        float bestScore = float.MaxValue;

        // If no key lies on that side, focus stays where it is.
        foreach (var k in keys)
        {
            if (k == focusedKey) continue;

            Vector2 delta = (Vector2)k.transform.position - current;

            if (dir == Vector2.up && delta.y <= 0) continue;
            if (dir == Vector2.down && delta.y >= 0) continue;
            if (dir == Vector2.left && delta.x >= 0) continue;
            if (dir == Vector2.right && delta.x <= 0) continue;

            float score = Mathf.Abs(delta.y) * 1000 + delta.sqrMagnitude;

            if (score < bestScore)
            {
                bestScore = score;
                best = k;
            }
        }

        if (best != null)
        {
            Focus(best);
            Debug.Log($"[Arcade] Focus moved → {best.keyId}");
        }
        else
        {
            Debug.Log("[Arcade] 이동할 수 있는 키 없음");
        }
    }


    // ---------- Focus ----------
    public void Focus(KeyButton k)
    {
        // The highlight is moved under the key and stretched to the key's rect plus 12.5 units on
        // every side. Making it the last sibling draws it above the key's other children.
        if (k == null) return;

        if (focusHighlight != null)
        {
            focusHighlight.SetParent(k.transform, false);

            var rt = focusHighlight;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = new Vector2(-12.5f, -12.5f);
            rt.offsetMax = new Vector2(12.5f, 12.5f);

            // Z 순서도 가장 위로
            rt.SetAsLastSibling();

            focusHighlight.gameObject.SetActive(true);
        }
        focusedKey = k;
        Debug.Log($"[WifiInputPage] Focus → {k.keyId}");

    }

    /// <summary>
    /// Must run after keys is filled. With no image assigned, it takes the first Image under the
    /// "Shift" key, which can be the key's own Image. It skips the focus box, which may be parented
    /// under that key. shiftGraphic refers to the same image and is used for tinting.
    /// </summary>
    private void CacheShiftVisual()
    {
        if (shiftDefaultSprite == null)
        {
            shiftDefaultSprite = Resources.Load<Sprite>(shiftDefaultResourcePath);
        }

        if (shiftLockSprite == null)
        {
            shiftLockSprite = Resources.Load<Sprite>(shiftLockResourcePath);
        }

        if (shiftIconImage == null)
        {
            var shiftKey = keys.Find(k => string.Equals(k.keyId, "Shift", StringComparison.OrdinalIgnoreCase));
            if (shiftKey != null)
            {
                var images = shiftKey.GetComponentsInChildren<UnityEngine.UI.Image>(true);
                foreach (var img in images)
                {
                    if (focusHighlight != null && img.transform == focusHighlight.transform) continue;
                    shiftIconImage = img;
                    break;
                }
            }
        }
        shiftGraphic = shiftIconImage;

        // The default sprite is applied only when the image has no sprite, so a sprite set in the
        // scene is kept.
        if (shiftIconImage != null && shiftDefaultSprite != null && shiftIconImage.sprite == null)
        {
            shiftIconImage.sprite = shiftDefaultSprite;
        }
    }

    /// <summary>
    /// Takes the first key with any symbol-toggle id. RefreshLabels skips that key because these
    /// ids are in FuncKeys, so UpdateSymbolToggleLabel sets its text instead.
    /// </summary>
    private void CacheSpecialKeys()
    {
        if (symbolToggleKey == null)
        {
            symbolToggleKey = keys.Find(k =>
                string.Equals(k.keyId, "#+=", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(k.keyId, "SYM", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(k.keyId, "1/#", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(k.keyId, "123", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(k.keyId, "ABC", StringComparison.OrdinalIgnoreCase));

            if (symbolToggleKey != null)
            {
                symbolToggleText = symbolToggleKey.GetComponent<TMP_Text>();
            }

        }
    }

    /// <summary>
    /// The sprite is kept when the matching resource failed to load.
    /// </summary>
    private void UpdateShiftVisual()
    {
        if (shiftIconImage == null) return;

        if (shiftMode == ShiftMode.Locked)
        {
            if (shiftLockSprite != null) shiftIconImage.sprite = shiftLockSprite;
        }
        else
        {
            if (shiftDefaultSprite != null) shiftIconImage.sprite = shiftDefaultSprite;
        }
    }

    private void UpdateShiftColorByLayout()
    {
        // Greys the shift key in Symbol, where SHIFT presses are ignored.
        if (shiftGraphic == null) return;

        shiftGraphic.color = (layout == Layout.Symbol) ? shiftColorInSymbol : shiftColorNormal;
    }

    private void UpdateSymbolToggleLabel()
    {
        if (symbolToggleText == null) return;

        symbolToggleText.richText = false;
        // The label names the layout the key will switch to.
        symbolToggleText.text = (layout == Layout.Symbol) ? "abc" : "#+=";


    }


    private void UpdateAllModeVisuals()
    {
        UpdateShiftVisual();
        UpdateShiftColorByLayout();
        UpdateSymbolToggleLabel();
    }

    // ---------------------------
    // Keycap maps
    // ---------------------------

    private static readonly HashSet<string> FuncKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "Shift", "Lang", "Space", "Back", "Enter", "Ok",
        "#+=", "SYM", "1/#", "123", "Abc"
    };


    /// <summary>
    /// Maps each Latin key id to the Korean jamo on the same physical key. Lookup ignores case.
    /// </summary>
    private static readonly Dictionary<string, string> KorLabelsByKeyId =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["A"] = "ㅁ",
            ["B"] = "ㅠ",
            ["C"] = "ㅊ",
            ["D"] = "ㅇ",
            ["E"] = "ㄷ",
            ["F"] = "ㄹ",
            ["G"] = "ㅎ",
            ["H"] = "ㅗ",
            ["I"] = "ㅑ",
            ["J"] = "ㅓ",
            ["K"] = "ㅏ",
            ["L"] = "ㅣ",
            ["M"] = "ㅡ",
            ["N"] = "ㅜ",
            ["O"] = "ㅐ",
            ["P"] = "ㅔ",
            ["Q"] = "ㅂ",
            ["R"] = "ㄱ",
            ["S"] = "ㄴ",
            ["T"] = "ㅅ",
            ["U"] = "ㅕ",
            ["V"] = "ㅍ",
            ["W"] = "ㅈ",
            ["X"] = "ㅌ",
            ["Y"] = "ㅛ",
            ["Z"] = "ㅋ",
        };

    /// <summary>
    /// Only these seven jamo have shifted forms. Any other jamo is typed and shown unchanged under
    /// shift.
    /// </summary>
    private static readonly Dictionary<string, string> JamoShift =
        new Dictionary<string, string>()
        {
            ["ㅂ"] = "ㅃ",
            ["ㅈ"] = "ㅉ",
            ["ㄷ"] = "ㄸ",
            ["ㄱ"] = "ㄲ",
            ["ㅅ"] = "ㅆ",
            ["ㅐ"] = "ㅒ",
            ["ㅔ"] = "ㅖ",
        };

    /// <summary>
    /// In Symbol, both digit and letter keys are replaced. Ids missing from this table show and
    /// type themselves.
    /// </summary>
    private static readonly Dictionary<string, string> SymByKeyId =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            // DigitRow
            ["1"] = "[",
            ["2"] = "]",
            ["3"] = "{",
            ["4"] = "}",
            ["5"] = "#",
            ["6"] = "%",
            ["7"] = "^",
            ["8"] = "*",
            ["9"] = "+",
            ["0"] = "=",

            // Alpha positions (A..Z)
            ["A"] = "-",
            ["B"] = "'",
            ["C"] = "?",
            ["D"] = ":",
            ["E"] = "|",
            ["F"] = ";",
            ["G"] = "(",
            ["H"] = ")",
            ["I"] = "€",
            ["J"] = "₩",
            ["K"] = "&",
            ["L"] = "@",
            ["M"] = "`",
            ["N"] = "\"",
            ["O"] = "¥",
            ["P"] = "※",
            ["Q"] = "_",
            ["R"] = "~",
            ["S"] = "/",
            ["T"] = "<",
            ["U"] = "$",
            ["V"] = "!",
            ["W"] = "\\",
            ["X"] = ",",
            ["Y"] = ">",
            ["Z"] = ".",
        };

    //////////////// WIFI Related


    [SerializeField] TextMeshProUGUI wifiNameText;
    [SerializeField] Image wifiSignalImg;

    public string wifiName;
    public string wifiSignal;

    private Sprite[] wifiSignalStrength;
    /// <summary>
    /// Signal strings match exactly: "Strong" gives sprite 4, "Fair" 3, "Weak" 2 and "Very Weak" 1.
    /// Sprite 0 is never chosen here. Any other string leaves the current sprite unchanged.
    /// </summary>
    public void GetWifiInfo(string passWifiName, string passWifiSignal)
    {
        if (wifiSignalStrength == null)
        {
            string path = "Image/Icon/WifiSignal";
            wifiSignalStrength = new Sprite[5];
            for (int i = 0; i < 5; i++)
            {
                wifiSignalStrength[i] =
                    Resources.Load<Sprite>($"{path}/{i}");
            }
        }

        wifiName = passWifiName;
        wifiSignal = passWifiSignal;

        if (wifiNameText != null)
        {
            wifiNameText.text = wifiName;
        }

        if (wifiSignalImg != null)
        {
            switch (wifiSignal)
            {
                case "Strong":
                    wifiSignalImg.sprite = wifiSignalStrength[4];
                    break;
                case "Fair":
                    wifiSignalImg.sprite = wifiSignalStrength[3];
                    break;
                case "Weak":
                    wifiSignalImg.sprite = wifiSignalStrength[2];
                    break;
                case "Very Weak":
                    wifiSignalImg.sprite = wifiSignalStrength[1];
                    break;
            }
        }
    }
}
