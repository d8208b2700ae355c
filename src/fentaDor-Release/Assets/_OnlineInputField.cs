/*
 * Shows the text held by a CustomInputField in a display Text and shows a placeholder object only
 * while that text is empty. A missing input field counts as empty text. SetText and Clear reset
 * the field's buffer and then call RefreshDisplay, so the label and placeholder match the new
 * value.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 온라인용 커스텀 입력 필드 래퍼
/// CustomInputField 기반 입력 지원
/// </summary>
public class OnlineInputField : MonoBehaviour
{
    [SerializeField] private Text displayText;
    [SerializeField] private GameObject placeholder;
    [SerializeField] public CustomInputField customInputField;

    public string GetText()
    {
        if (customInputField != null)
        {
            // A null field text is returned as an empty string, so IsEmpty, GetTrimmedText and
            // RefreshDisplay never receive null.
            return customInputField.text ?? "";
        }
        return "";
    }

    public void SetText(string value)
    {
        if (customInputField != null)
        {
            // The buffer is cleared first, so SetText replaces the text instead of appending to
            // it; a null or empty value leaves the buffer empty.
            customInputField.ClearBuffer();
            if (!string.IsNullOrEmpty(value))
            {
                customInputField.InputText(value);
            }
        }
        RefreshDisplay();
    }

    public void Clear()
    {
        if (customInputField != null)
        {
            customInputField.ClearBuffer();
        }
        RefreshDisplay();
    }

    public bool IsEmpty()
    {
        return string.IsNullOrEmpty(GetText());
    }

    public string GetTrimmedText()
    {
        return GetText()?.Trim() ?? "";
    }

    public void RefreshDisplay()
    {
        string text = GetText();

        if (displayText != null)
        {
            displayText.text = text;
        }

        if (placeholder != null)
        {
            placeholder.SetActive(string.IsNullOrEmpty(text));
        }
    }
}
