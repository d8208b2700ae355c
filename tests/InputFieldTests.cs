using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class InputFieldTests : WorldTest
{
    Text shown;
    GameObject placeholder;

    CustomInputField Field(bool clearOnSubmit = false)
    {
        var go = new GameObject("Field");
        // Kept inactive while the private fields are set, so Awake and OnEnable run with them in
        // place.
        go.SetActive(false);
        var field = go.AddComponent<CustomInputField>();
        shown = new GameObject("Text", typeof(RectTransform)).AddComponent<Text>();
        placeholder = new GameObject("Placeholder");
        Set(field, "inputFieldText", shown);
        Set(field, "externalPlaceholder", placeholder);
        Set(field, "clearOnSubmit", clearOnSubmit);
        go.SetActive(true);
        // Focus is set only after activation.
        field.isFocused = true;
        return field;
    }

    internal static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

    static void Type(CustomInputField field, string keys) { foreach (var c in keys) field.InputText(c.ToString()); }

    /// <summary>
    /// Typed keys reach the field only through Input.inputString on an engine step.
    /// </summary>
    static void Frame(string typed) { Input.inputString = typed; EngineHost.Step(0.05f); }

    // 7: a focused field takes typed letters and backspace, masked; Enter submits and clears (clearOnSubmit)
    [Fact]
    public void TypedKeysAreMaskedAndEnterSubmits()
    {
        var field = Field(clearOnSubmit: true);
        string entered = null; int submits = 0;
        field.EnterEvent += s => entered = s;
        field.OnSubmit += () => submits++;
        Assert.True(placeholder.activeSelf);

        Frame("ab");
        // "\b" in inputString is Backspace, so b goes before c is added.
        Frame("\bc");
        Assert.Equal("ac", field.text);
        // The mask shows one bullet per character.
        Assert.Equal("••", shown.text);
        Assert.False(placeholder.activeSelf);

        Frame("\r");
        Assert.Equal("ac", entered);
        Assert.Equal(1, submits);
        Assert.Equal("", field.text);
        Assert.Equal("", shown.text);
        Assert.True(placeholder.activeSelf);
    }

    // 7: no typing unfocused; ESC raises ESCEvent and drops that frame's typing; unmasked text; Submit keeps it unless asked
    [Fact]
    public void FocusEscapeMaskAndKeptText()
    {
        var field = Field();
        int escapes = 0;
        field.ESCEvent += () => escapes++;
        field.isFocused = false;
        // Typing while unfocused is dropped.
        Frame("x");
        field.isFocused = true;
        // Escape is held in the same frame as "y", so that frame's typing is lost.
        Input.PressKey(KeyCode.Escape);
        Frame("y");
        Assert.Equal(1, escapes);
        Assert.Equal("", field.text);

        field.SetMasking(false);
        Frame("hi");
        // Without clearOnSubmit, Submit leaves the text in place.
        field.Submit();
        Assert.Equal("hi", shown.text);
        Assert.Equal("hi", field.text);
    }

    // 6 (unit): Hangul composition jamo by jamo, as the on-screen keyboard feeds it
    [Fact]
    public void HangulComposition()
    {
        var field = Field();
        field.SetMasking(false);
        Type(field, "ㅎㅏㄴ");
        Assert.Equal("한", field.text);
        Type(field, "ㅏㄱㄱ");
        Assert.Equal("하낙ㄱ", shown.text);                 // the final moves on; no double final
        Type(field, " ㅎㅗㅏ");
        Assert.Equal("하낙ㄱ 화", field.text);              // double vowel
        Type(field, " ㅎㅗㄴㅏ ㄱㅏㅏ");
        Assert.Equal("하낙ㄱ 화 호나 가ㅏ", field.text);    // none after a final, nor of two of a kind
        Type(field, " ㅇㅏㄸ");
        Assert.Equal("하낙ㄱ 화 호나 가ㅏ 아ㄸ", field.text); // ㄸ is no final
        Type(field, "ㅏ");
        Assert.EndsWith(" 아따", field.text);

        // the returned (cleared) text doesn't come back with the next key
        Assert.EndsWith(" 아따", field.ReturnInputText());
        // ReturnInputText cleared the field, so the next jamo starts the text anew.
        Type(field, "ㅏ");
        Assert.Equal("ㅏ", field.text);
    }

    // 7: several jamo in one InputText call (as OnlineInputField.SetText passes them) compose after the text before
    [Fact]
    public void SeveralJamoInOneCall()
    {
        var field = Field();
        Type(field, "ok ");
        field.InputText("ㅂㅏㅂ");
        Assert.Equal("ok 밥", field.text);
        field.InputText(" ㄴㅏㅁㅜ");
        Assert.Equal("ok 밥 나무", field.text);
    }

    // 6 (unit): English and space commit the syllable; Backspace drops the syllable being composed, a lone vowel or one letter
    [Fact]
    public void EnglishSpaceAndBackspace()
    {
        var field = Field();
        Type(field, "hi ㅎㅏㄴa");
        Assert.Equal("hi 한a", field.text);
        // Without ClearBuffer, "ab" would compose after the earlier text.
        field.ClearBuffer();
        Type(field, "ab");
        Assert.Equal("ab", field.text);          // ClearBuffer forgets the composed text

        Type(field, "ㅏ");
        Assert.Equal("abㅏ", field.text);
        field.Backspace();
        Assert.Equal("ab", field.text);
        // Here "\b" goes through InputText and drops only the syllable being composed, 나.
        Type(field, "ㅎㅏㄴㅏ\b");
        Assert.Equal("ab하", field.text);
        // The first Backspace removes 하 and the second removes b.
        field.Backspace();
        field.Backspace();
        Assert.Equal("a", field.text);
        Type(field, "ㅎㅏㄴ");
        // The syllable being composed, 한, goes whole.
        field.Backspace();
        Assert.Equal("a", field.text);
    }
}
