/*
 * Provides a text field that keeps its content in a string buffer and draws it into a UGUI Text,
 * optionally as bullets, showing a placeholder object only while the buffer is empty. Text reaches
 * the buffer by two separate paths. Update polls Input.inputString while isFocused is set and
 * appends raw characters. InputText takes Hangul jamo one at a time and assembles them into
 * syllables, keeping committed text in composedText and the syllable in progress in the
 * cho/jung/jong slots, from which UpdateDisplay and Commit rebuild the buffer. Enter in Update, or
 * a direct Submit call, raises EnterEvent and OnSubmit with the buffer.
 */
using System;
using System.Collections.Generic;
using TMPro;     
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.TextCore;
using UnityEngine.UI;

public class CustomInputField : MonoBehaviour
{
    /// <summary>
    /// EnterEvent receives the buffer on submit; Update raises ESCEvent when Escape is pressed
    /// while the field is focused.
    /// </summary>
    public event Action<string> EnterEvent; public event Action ESCEvent;

    [Header("표시용 텍스트(UGUI Text)")]
    [SerializeField] private Text inputFieldText; 

    [Header("플레이스홀더(예: 'Enter Password...') 오브젝트")]
    [SerializeField] private GameObject externalPlaceholder; 

    [Header("옵션")]
    [SerializeField] private bool useBulletMask = true;              
    [SerializeField] private char bullet = '•';                      
    [SerializeField] private bool submitOnEnter = true;               
    /// <summary>
    /// Clear runs after the submit events, so handlers still see the text.
    /// </summary>
    [SerializeField] private bool clearOnSubmit = false;  

    /// <summary>
    /// Initial consonants in Unicode order; a letter's index here is the ci term of the syllable
    /// formula in Compose, so the order must not change.
    /// </summary>
    private readonly string[] CHO =
    {
        "ㄱ","ㄲ","ㄴ","ㄷ","ㄸ","ㄹ","ㅁ","ㅂ","ㅃ","ㅅ","ㅆ","ㅇ","ㅈ","ㅉ","ㅊ","ㅋ","ㅌ","ㅍ","ㅎ"
    };

    /// <summary>
    /// Vowels in Unicode order; the index is the ji term in Compose.
    /// </summary>
    private readonly string[] JUNG =
    {
        "ㅏ","ㅐ","ㅑ","ㅒ","ㅓ","ㅔ","ㅕ","ㅖ","ㅗ","ㅘ","ㅙ","ㅚ","ㅛ","ㅜ","ㅝ","ㅞ","ㅟ","ㅠ","ㅡ","ㅢ","ㅣ"
    };

    /// <summary>
    /// Finals in Unicode order, with the empty string at index 0 meaning no final; the index is the
    /// di term in Compose.
    /// </summary>
    private readonly string[] JONG =
    {
        "","ㄱ","ㄲ","ㄳ","ㄴ","ㄵ","ㄶ","ㄷ","ㄹ","ㄺ","ㄻ","ㄼ","ㄽ","ㄾ","ㄿ","ㅀ","ㅁ","ㅂ","ㅄ","ㅅ","ㅆ","ㅇ","ㅈ","ㅊ","ㅋ","ㅌ","ㅍ","ㅎ"
    };
    int GetChoIndex(string ch) => Array.IndexOf(CHO, ch);
    int GetJungIndex(string ch) => Array.IndexOf(JUNG, ch);
    int GetJongIndex(string ch) => Array.IndexOf(JONG, ch);

    /// <summary>
    /// Text shown in the field; in the composing path it is composedText plus the syllable in
    /// progress.
    /// </summary>
    private string _buffer = ""; 
    /// <summary>
    /// Update reads keyboard input only while this is true, and nothing in this class sets it.
    /// </summary>
    public bool isFocused;

    public string text
    {
        get => _buffer;
        // Null becomes empty. Only the buffer changes; the composing slots and composedText stay,
        // so the next InputText call rebuilds the buffer from them.
        set { _buffer = value ?? ""; UpdateRenderedText(); RefreshPlaceholder(); }
    }

    void Awake()
    {
        UpdateRenderedText();
        RefreshPlaceholder();
    }

    public void Clear()
    {
        _buffer = string.Empty;
        bufferCho = bufferJung = bufferJong = composedText = "";   // 조합 중인 글자도 비운다
        UpdateRenderedText();
        RefreshPlaceholder();
    }

    /// <summary>
    /// Slots of the syllable being composed; an empty slot has not been typed yet.
    /// </summary>
    private string bufferCho = "";
    private string bufferJung = "";
    private string bufferJong = "";

    /// <summary>
    /// Text already committed by the composing path; the syllable in progress is appended to it to
    /// form _buffer.
    /// </summary>
    private string composedText = "";


    public void InputText(string t)
    {
        if (string.IsNullOrEmpty(t)) return;

        foreach (char c in t)
        {
            if (c == '\b') { Backspace(); continue; }
            // Enter here finishes the current syllable and adds a line break to the committed
            // text; it does not submit.
            if (c == '\n' || c == '\r') { Commit(); composedText += "\n"; continue; }
            if (c == ' ') { Commit(); _buffer += " "; composedText += " "; continue; }

            // Only the jamo listed as values in keyToJamo are composed; any other character,
            // including a compound vowel such as ㅘ typed directly, ends the syllable and is kept
            // literally.
            if (!keyToJamo.ContainsValue(c.ToString()))
            {
                Commit(); 
                composedText += c.ToString();
                UpdateDisplay();
                continue;
            }

            string jamoInput = c.ToString();

            if (IsChoseong(jamoInput))
            {
                if (!string.IsNullOrEmpty(bufferCho) && !string.IsNullOrEmpty(bufferJung))
                {
                    // A consonant after a vowel becomes the final when that slot is free and it
                    // appears in JONG; doubled consonants like ㄸ are absent there and start a new
                    // syllable. Example: ㄱ, ㅏ, ㄴ composes 간, and a further ㄱ commits 간 and starts
                    // a new syllable with ㄱ.
                    if (string.IsNullOrEmpty(bufferJong) && GetJongIndex(jamoInput) > 0)
                    {
                      
                        bufferJong = jamoInput;
                    }
                    else
                    {
                        Commit();
                        bufferCho = jamoInput;
                    }
                }
                else
                {
                    // No syllable with a vowel yet: a lone jamo already shown in _buffer is kept
                    // as committed text by copying _buffer, and the new consonant starts over.
                    bufferJung = "";
                    if (!string.IsNullOrEmpty(bufferJong))
                    {
                        Commit();
                        bufferCho = jamoInput;
                    }
                    else
                    {
                        bufferCho = jamoInput;
                        composedText = _buffer;
                    }
                }
            }
            else if (IsJungseong(jamoInput))
            {
                if (!string.IsNullOrEmpty(bufferJung))
                {
                    
                    string jungComb = bufferJung + jamoInput;
                    // Two vowels merge through jungPairMap only before a final is typed, so ㅗ then
                    // ㅏ becomes ㅘ.
                    if (jungPairMap.ContainsKey(jungComb) && string.IsNullOrEmpty(bufferJong))
                    {
                        bufferJung = jungPairMap[jungComb];
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(bufferJong))
                        {
                            // The final moves to the next syllable as its initial: 간 followed by ㅏ
                            // commits 가 and composes 나.
                            string temp = bufferJong;
                            bufferJong = "";
                            Commit();
                            bufferCho = temp;
                        }
                        else
                        {
                            Commit();
                            bufferCho = "";
                        }
                        bufferJung = jamoInput;
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(bufferJong))
                    {
                        string temp = bufferJong;
                        bufferJong = "";
                        Commit();
                        bufferCho = temp;
                    }
                    bufferJung = jamoInput;
                }

         
            }

            else
            {
                bufferJong = ""; bufferCho = ""; bufferJung = "";
                composedText = jamoInput;
            }

            // Rebuilds _buffer after each jamo so the half-built syllable is visible.
            UpdateDisplay();
        }

        UpdateRenderedText();
        RefreshPlaceholder();
    }

    public string ReturnInputText()
    {
        string o = _buffer;

        // Returns the text and empties the field, including the composition state.
        Clear();
        return o; 

    }

    public void MoveTextEnd(bool shift)
    {
        return;

    }

    public void MoveTextEnd()
    {
        return;
    }

    public event Action OnSubmit;
    public void Submit()
    {
        // Handlers run in this order and see the text before clearOnSubmit can empty it.
        EnterEvent?.Invoke(_buffer);
        OnSubmit?.Invoke();
        if (clearOnSubmit) Clear();
    }

    void Update()
    {
        if (!this.gameObject.activeSelf) return;
        if (isFocused == false) return;

        // Escape returns before the frame's typed text is read, so those characters are dropped.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            ESCEvent?.Invoke();
            return;
        }   

        string input = Input.inputString;
        if (string.IsNullOrEmpty(input)) return;


        bool changed = false;

        foreach (char c in input)
        {
            switch (c)
            {
                case '\b': 
                    // Backspace here trims _buffer only; the composing slots are left as they are.
                    if (_buffer.Length > 0)
                    {
                        _buffer = _buffer.Substring(0, _buffer.Length - 1);
                        changed = true;
                    }
                    break;

                case '\n':
                case '\r':
                    // With submitOnEnter off, Enter is ignored and nothing is appended.
                    if (submitOnEnter)
                    {
                        Submit();
                    }
                    break;

                default:
                    _buffer += c;
                    changed = true;
                    break;
            }
        }

        if (changed)
        {
            UpdateRenderedText();
            RefreshPlaceholder();
        }
    }

    void UpdateRenderedText()
    {
        if (!inputFieldText) return;

        // The bullet count equals the buffer length, so a composed syllable shows as one bullet.
        if (useBulletMask)
            inputFieldText.text = new string(bullet, _buffer.Length);
        else
            inputFieldText.text = _buffer;
    }

    void RefreshPlaceholder()
    {
        if (externalPlaceholder != null)
            externalPlaceholder.SetActive(string.IsNullOrEmpty(_buffer));
    }

    
    public void SetMasking(bool on) { useBulletMask = on; UpdateRenderedText(); }
    public void SetPlaceholder(GameObject go) { externalPlaceholder = go; RefreshPlaceholder(); }

    private void UpdateDisplayNotHangle(string t)
    {
        inputFieldText.text +=t;
    }

    private void UpdateDisplay()
    {
        // With both an initial and a vowel present, the slots collapse into one syllable;
        // otherwise any lone jamo are appended as typed.
        if (!string.IsNullOrEmpty(bufferCho) && !string.IsNullOrEmpty(bufferJung))
        {
            char composed = Compose(bufferCho, bufferJung, bufferJong);
            _buffer = composedText + composed;
        }
        else
        {
            /// 거의 필요없으나 만에 하나라는 것이 있으니
            _buffer = composedText + bufferCho + bufferJung;
        }
    }

    /// <summary>
    /// Moves the syllable in progress into composedText, as one composed character when an initial
    /// and a vowel exist or as raw jamo otherwise, then empties the slots.
    /// </summary>
    private void Commit()
    {
        if (!string.IsNullOrEmpty(bufferCho) && !string.IsNullOrEmpty(bufferJung))
        {
            composedText += Compose(bufferCho, bufferJung, bufferJong);
        }
        else
        {
            composedText += bufferCho + bufferJung + bufferJong;
        }

        bufferCho = bufferJung = bufferJong = "";
        _buffer = composedText;
    }

    /// <summary>
    /// Empties each filled slot of the syllable in progress; composedText is shortened only when no
    /// initial is pending.
    /// </summary>
    public void Backspace()
    {
        int c = 0;
        if (!string.IsNullOrEmpty(bufferJong))
        {
            bufferJong = "";
        }
        if (!string.IsNullOrEmpty(bufferJung))
        {
            bufferJung = "";
            c++;
        }
        if (!string.IsNullOrEmpty(bufferCho))
        {
            bufferCho = "";
        }
        else
        {
            if (composedText.Length > 0)
                composedText = composedText.Substring(0, composedText.Length - 1 + c);
        }

         UpdateDisplay();
    }

    private char Compose(string cho, string jung, string jong)
    {
        int ci = Array.IndexOf(CHO, cho);
        int ji = Array.IndexOf(JUNG, jung);
        int di = Array.IndexOf(JONG, jong ?? "");

        if (ci < 0 || ji < 0) return '?';

        // Unicode Hangul syllables start at U+AC00, with 21 vowels × 28 finals per initial.
        // Example: ㅎ(18), ㅏ(0), ㄴ(4) gives 0xAC00 + 18*588 + 4 = U+D55C, which is 한.
        int syllable = 0xAC00 + (ci * 21 * 28) + (ji * 28) + di;
        return (char)syllable;
    }

    /// <summary>
    /// Performs the same resets as Clear.
    /// </summary>
    public void ClearBuffer()
    {
        bufferCho = bufferJung = bufferJong = "";
        composedText = "";
        _buffer = "";
        UpdateRenderedText();
        RefreshPlaceholder();
    }

    bool IsChoseong(string j) => Array.IndexOf(CHO, j) >= 0;
    bool IsJungseong(string j) => Array.IndexOf(JUNG, j) >= 0;

    /// <summary>
    /// Latin keys of the two-set Korean layout mapped to jamo; InputText consults only the values,
    /// so the keys themselves are not looked up in this class.
    /// </summary>
    private Dictionary<char, string> keyToJamo = new Dictionary<char, string>
    {
        { 'r', "ㄱ" }, { 'R', "ㄲ" }, { 's', "ㄴ" }, { 'e', "ㄷ" }, { 'E', "ㄸ" },
        { 'f', "ㄹ" }, { 'a', "ㅁ" }, { 'q', "ㅂ" }, { 'Q', "ㅃ" }, { 't', "ㅅ" }, { 'T', "ㅆ" },
        { 'd', "ㅇ" }, { 'w', "ㅈ" }, { 'W', "ㅉ" }, { 'c', "ㅊ" }, { 'z', "ㅋ" }, { 'x', "ㅌ" },
        { 'v', "ㅍ" }, { 'g', "ㅎ" },

        { 'k', "ㅏ" }, { 'o', "ㅐ" }, { 'i', "ㅑ" }, { 'O', "ㅒ" },
        { 'j', "ㅓ" }, { 'p', "ㅔ" }, { 'u', "ㅕ" }, { 'P', "ㅖ" },
        { 'h', "ㅗ" }, { 'y', "ㅛ" }, { 'n', "ㅜ" }, { 'b', "ㅠ" },
        { 'm', "ㅡ" }, { 'l', "ㅣ" }
    };

    /// <summary>
    /// Vowel pairs that merge into a compound vowel, keyed by the two jamo typed in order.
    /// </summary>
    private Dictionary<string, string> jungPairMap = new Dictionary<string, string>
    {
        { "ㅗㅏ", "ㅘ" }, { "ㅗㅐ", "ㅙ" }, { "ㅗㅣ", "ㅚ" },
        { "ㅜㅓ", "ㅝ" }, { "ㅜㅔ", "ㅞ" }, { "ㅜㅣ", "ㅟ" },
        { "ㅡㅣ", "ㅢ" }
    };
}
