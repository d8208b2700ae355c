/*
 * Input modules for the EventSystem. CustomInputModule skips every frame while the application
 * lacks focus, sends touches first and handles the mouse only when there are no touches. It then
 * runs move and submit navigation unless an earlier event was used. OnlyMouseInputModule handles
 * the mouse alone, with no focus check, touch or navigation.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Localization;

public class CustomInputModule : StandaloneInputModule
{
    private bool ShouldIgnoreEventsOnNoFocus()
    {
        // Always true, so every unfocused frame is dropped.
        return true;
    }

    public override void Process()
    {
        // Ignore input client had lost focus
        if (!eventSystem.isFocused && ShouldIgnoreEventsOnNoFocus())
            return;

        // If the selected object uses this update event, the move and submit events are skipped.
        bool usedEvent = SendUpdateEventToSelectedObject();

        if (!ProcessTouchEvents() && input.mousePresent)
            ProcessMouseEvent();

        if (eventSystem.sendNavigationEvents)
        {
            if (!usedEvent)
                usedEvent |= SendMoveEventToSelectedObject();

            if (!usedEvent)
                SendSubmitEventToSelectedObject();
        }
    }

    private bool ProcessTouchEvents()
    {
        for (int i = 0; i < input.touchCount; ++i)
        {
            Touch touch = input.GetTouch(i);

            // Indirect touches are skipped.
            if (touch.type == TouchType.Indirect)
                continue;

            bool pressed, released;
            PointerEventData pointerData = GetTouchPointerEventData(touch, out pressed, out released);

            ProcessTouchPress(pointerData, pressed, released);

            if (!released)
            {
                ProcessMove(pointerData);
                ProcessDrag(pointerData);
            }
            else
            {
                // A released touch drops its stored pointer data.
                RemovePointerData(pointerData);
            }
        }
        // True whenever any touch exists, even if all were indirect, which still suppresses mouse
        // processing that frame.
        return input.touchCount > 0;
    }
}
 
public class OnlyMouseInputModule : StandaloneInputModule
{
    public override void Process()
    {
        ProcessMouseEvent();
    }
}
