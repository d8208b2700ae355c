using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class InputModuleTests : WorldTest
{
    static readonly Vector2 OnKey = new Vector2(540, 960);
    CustomInputField field;
    KeyButton key;

    /// <summary>An event system with the module, and a canvas with an on-screen keyboard of one key "G" at the screen centre.</summary>
    void Scene<TModule>() where TModule : BaseInputModule
    {
        var system = new GameObject("EventSystem");
        system.AddComponent<EventSystem>();
        system.AddComponent<TModule>();
        var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
        field = new GameObject("Field").AddComponent<CustomInputField>();
        field.SetMasking(false);
        var page = new GameObject("Keyboard", typeof(RectTransform));
        // The page is inactive until WifiInputPage has its field, so its startup code sees it.
        page.SetActive(false);
        page.transform.SetParent(canvas.transform, false);
        var g = new GameObject("G", typeof(RectTransform), typeof(TextMeshProUGUI));
        g.transform.SetParent(page.transform, false);
        key = g.AddComponent<KeyButton>();
        key.keyId = "G";
        page.AddComponent<WifiInputPage>().customInputField = field;
        page.SetActive(true);
    }

    static void Touch(TouchPhase phase, TouchType type = TouchType.Direct)
    {
        // One touch with a fixed finger id over the key.
        Input.SetTouches(new Touch { fingerId = 3, position = OnKey, phase = phase, type = type });
        EngineHost.Step(0.05f);
    }

    // 24: a direct touch presses the key under it (it types and shrinks) and its release lets it go
    [Fact]
    public void DirectTouchPressesAndReleasesAKey()
    {
        Scene<CustomInputModule>();
        Touch(TouchPhase.Began);
        Assert.Equal("g", field.text);
        // A pressed key shrinks to 0.9 until released.
        Assert.Equal(0.9f, key.transform.localScale.x, 3);
        Touch(TouchPhase.Ended);
        Assert.Equal(1f, key.transform.localScale.x, 3);
    }

    // 24: nothing without focus; an indirect touch is skipped and still keeps the mouse out; with no touch the mouse presses
    [Fact]
    public void FocusIndirectTouchesAndMouse()
    {
        Scene<CustomInputModule>();
        // With the application unfocused, touches press nothing.
        Application.isFocused = false;
        Touch(TouchPhase.Began);
        Assert.Equal("", field.text);

        Application.isFocused = true;
        Input.mousePosition = OnKey;
        // The mouse is held over the key while an indirect touch arrives, yet nothing is typed.
        Input.PressKey(KeyCode.Mouse0);
        Touch(TouchPhase.Began, TouchType.Indirect);
        Assert.Equal("", field.text);

        // A new mouse press is needed; the press held through the touch frame never counted.
        Input.ReleaseKey(KeyCode.Mouse0);
        EngineHost.Step(0.05f);
        Input.PressKey(KeyCode.Mouse0);
        EngineHost.Step(0.05f);
        Assert.Equal("g", field.text);
    }

    // 24: OnlyMouseInputModule presses with the mouse, focused or not, and ignores touches
    [Fact]
    public void OnlyMouseModuleTakesTheMouseOnly()
    {
        Scene<OnlyMouseInputModule>();
        Touch(TouchPhase.Began);
        Assert.Equal("", field.text);

        // This module presses with the mouse even while the application is unfocused.
        Application.isFocused = false;
        Input.mousePosition = OnKey;
        Input.PressKey(KeyCode.Mouse0);
        EngineHost.Step(0.05f);
        Assert.Equal("g", field.text);
    }
}
