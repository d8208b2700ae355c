using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Counts the pool's spawn and despawn calls.
/// </summary>
public class Pooled : MonoBehaviour, IPoolable
{
    public int spawns, despawns;
    public void OnSpawn() => spawns++;
    public void OnDespawn() => despawns++;
}
/// <summary>
/// A subtype, used to check that Get matches the pooled type.
/// </summary>
public class OtherPooled : Pooled { }

public class UtilityTests : WorldTest
{
    static Image MakeCursor()
    {
        var camera = new GameObject("Camera").AddComponent<Camera>();
        var cursor = new GameObject("Cursor", typeof(RectTransform)).AddComponent<Image>();
        var events = new GameObject("CursorEvent").AddComponent<CursorEvent>();
        // Set assigns CursorEvent's non-public fields.
        InputFieldTests.Set(events, "UICamera", camera);
        InputFieldTests.Set(events, "cursor", cursor);
        return cursor;
    }

    /// <summary>
    /// One step after each move, so the cursor's update sees the new position.
    /// </summary>
    static void MoveMouse(float x, float y) { Input.mousePosition = new Vector3(x, y); EngineHost.Step(0.05f); }

    // 23: the cursor goes where the mouse moves and hides after 2 s without a move
    [Fact]
    public void CursorFollowsTheMouseAndHidesWhenStill()
    {
        var cursor = MakeCursor();
        MoveMouse(100, 200);
        Steps(1.5f);
        // The second move restarts the 2 s. At 1.5 s after it the cursor still shows; at 2.1 s it
        // is hidden.
        MoveMouse(300, 400);
        Steps(1.5f);
        Assert.True(cursor.gameObject.activeSelf);
        Assert.Equal(new Vector2(300, 400), (Vector2)cursor.transform.position);
        Steps(0.6f);
        Assert.False(cursor.gameObject.activeSelf);
        MoveMouse(310, 400);
        Assert.True(cursor.gameObject.activeSelf);
    }

    // 23: a press hides it at once; moves while pressed and the release don't show it; the next move does
    [Fact]
    public void CursorHiddenWhilePressed()
    {
        var cursor = MakeCursor();
        MoveMouse(100, 200);
        Input.PressKey(KeyCode.Mouse0);
        EngineHost.Step(0.05f);
        Assert.False(cursor.gameObject.activeSelf);
        MoveMouse(300, 400);
        // The move while pressed and the release both leave the cursor hidden.
        Input.ReleaseKey(KeyCode.Mouse0);
        EngineHost.Step(0.05f);
        Assert.False(cursor.gameObject.activeSelf);
        MoveMouse(310, 400);
        Assert.True(cursor.gameObject.activeSelf);
    }

    static (PoolManager, Pooled) Pool()
    {
        var prefab = new GameObject("Bullet");
        prefab.SetActive(false);
        return (new GameObject("PoolManager").AddComponent<PoolManager>(), prefab.AddComponent<Pooled>());
    }

    // 25: copies are handed out active, taken back inactive under their pool, reused, all returned, then cleared
    [Fact]
    public void PoolGetReturnReturnAllClear()
    {
        var (pools, prefab) = Pool();
        // With one copy made at the start, a second Get still hands out a new copy.
        pools.RegisterPool("bullet", prefab, 1);
        var a = pools.Get<Pooled>("bullet");
        var b = pools.Get<Pooled>("bullet");
        Assert.NotSame(a, b);
        Assert.True(a.gameObject.activeSelf && a.spawns == 1);
        // b is unparented so the test can check that Return puts it back under Pool_bullet.
        b.transform.SetParent(null);
        pools.Return("bullet", b);
        Assert.False(b.gameObject.activeSelf);
        Assert.Equal(1, b.despawns);
        Assert.Equal("Pool_bullet", b.transform.parent.name);
        Assert.Same(b, pools.Get<Pooled>("bullet"));

        pools.ReturnAllObjects();
        Assert.False(a.gameObject.activeSelf || b.gameObject.activeSelf);
        pools.ClearAll();
        EngineHost.Step(0.05f);
        // Destroyed copies only compare equal to null after the step.
        Assert.True(a == null && b == null);
        Assert.Null(pools.Get<Pooled>("bullet"));
    }

    // 25: a full pool gives null; a second register, a stranger's or a second return change nothing; no pool of another key or type
    [Fact]
    public void PoolLimitsAndRefusals()
    {
        var (pools, prefab) = Pool();
        // None made at the start and at most 1. The second register with 5 changes nothing, so a
        // second Get is null.
        pools.RegisterPool("bullet", prefab, 0, 1);
        pools.RegisterPool("bullet", prefab, 5);
        var a = pools.Get<Pooled>("bullet");
        Assert.Null(pools.Get<Pooled>("bullet"));
        // The prefab was never handed out by the pool, so returning it calls no OnDespawn.
        pools.Return("bullet", prefab);
        Assert.Equal(0, prefab.despawns);
        pools.Return("bullet", a);
        // The second return of the same copy is ignored, so it is handed out once, not twice.
        pools.Return("bullet", a);
        Assert.Equal(1, a.despawns);
        Assert.Same(a, pools.Get<Pooled>("bullet"));
        Assert.Null(pools.Get<Pooled>("bullet"));
        Assert.Null(pools.Get<OtherPooled>("bullet"));
        Assert.Null(pools.Get<Pooled>("shell"));
    }

    // 26: the button sound (through Define.PlayUISound), the move sound and an effect, each on its source, unmuted
    [Fact]
    public void SoundsPickTheirClips()
    {
        var go = new GameObject("SoundMgr");
        var sound = go.AddComponent<SoundMgr>();
        sound.UI_Sound = go.AddComponent<AudioSource>();
        sound.Eft_Sound = go.AddComponent<AudioSource>();
        // Clips are picked by index: btn first, miss second.
        sound.UI_audioclip = new[] { "btn", "miss" }.Select(n => new AudioClip { name = n }).ToArray();
        // Eight effect clips named by index, so BEEP is shown to pick clip 2.
        sound.EFT_audioclip = Enumerable.Range(0, 8).Select(i => new AudioClip { name = "eft" + i }).ToArray();
        EngineHost.Step(0.05f);
        // Both are set so the test can show that PlayUISound clears them.
        sound.UI_Sound.mute = sound.UI_Sound.loop = true;

        Define.PlayUISound();
        Assert.Equal("btn", sound.UI_Sound.played.name);
        Assert.False(sound.UI_Sound.mute || sound.UI_Sound.loop);
        Assert.True(Define.bUISound);
        sound.Play_MoveSound();
        Assert.Equal("miss", sound.UI_Sound.played.name);
        sound.Play_Eftsound(SoundMgr.eEFT_SOUND.eEFT_SOUND_BEEP);
        Assert.Equal("eft2", sound.Eft_Sound.played.name);
    }

    static Image Shown(GameObject go, bool onChild)
    {
        // With onChild the image sits on a child, which is what FadeOutChild fades.
        var holder = onChild ? new GameObject("Effect", typeof(RectTransform)) : go;
        if (onChild) holder.transform.SetParent(go.transform);
        return holder.AddComponent<Image>();
    }

    // 26: FadeIN shows an image and fades it in; FadeOut / FadeOutChild fade it (or the first child's) out, then destroy or hide it
    [Fact]
    public void FadesInAndOut()
    {
        var co = Singleton<IEnumerators>.Instance;
        var page = new GameObject("Page", typeof(RectTransform));
        var image = Shown(page, false);
        // The page starts inactive, so the test shows that FadeIN activates it.
        page.SetActive(false);
        co.StartCoroutine(co.FadeINCoroutine(page, 0.1f));
        Assert.True(page.activeSelf);
        Assert.Equal(0f, image.color.a);
        EngineHost.Step(0.05f);
        Assert.InRange(image.color.a, 0.01f, 0.5f);
        StepUntil(() => image.color.a == 1f);

        // a one-second fade at 60 frames a second lasts a second, not a frame for each 1/255 of alpha
        co.StartCoroutine(co.FadeINCoroutine(page, 1f));
        // 1.05 s in 1/60 s steps is 63 frames. A fade using one frame per 1/255 of alpha would
        // need 255 frames.
        Steps(1.05f, 1 / 60f);
        Assert.Equal(1f, image.color.a);

        var objects = new GameObject[4];
        var images = new Image[4];
        for (int i = 0; i < 4; i++)
        {
            objects[i] = new GameObject("Faded" + i, typeof(RectTransform));
            images[i] = Shown(objects[i], i >= 2);
            // Even indices are destroyed and odd ones hidden. Indices 0 and 1 fade the object
            // itself; 2 and 3 fade the first child.
            bool destroy = i % 2 == 0;
            co.StartCoroutine(i < 2 ? co.FadeOutCoroutine(objects[i], 0.1f, destroy) : co.FadeOutChildCoroutine(objects[i], 0.1f, destroy));
        }
        StepUntil(() => objects.All(o => o == null || !o.activeSelf));
        for (int i = 0; i < 4; i++)
            if (i % 2 == 0) Assert.True(objects[i] == null);
            else Assert.True(objects[i] != null && images[i].color.a == 1f);
    }

    // 26: an IEnumerators placed in the scene is the singleton; once its object is gone (the scene changed) the next call finds or makes another
    [Fact]
    public void SceneSingletonIsFoundAgainAfterItsObjectIsDestroyed()
    {
        var placed = new GameObject("IEnumerators").AddComponent<IEnumerators>();
        Assert.Same(placed, Singleton<IEnumerators>.Instance);
        UnityEngine.Object.Destroy(placed.gameObject);
        // The destroy takes effect at the step, so only then must Instance find or make another.
        EngineHost.Step(0.05f);
        var again = Singleton<IEnumerators>.Instance;
        Assert.True(again != null && again != placed);
    }

    // 21: off Windows there is no raw input to ask: the toggler shows the on-screen keyboard
    [Fact]
    public void KeyboardTogglerShowsTheKeyboardOffWindows()
    {
        Application.platform = RuntimePlatform.Android;
        var keyboard = new GameObject("Keyboard");
        keyboard.SetActive(false);
        var toggler = new GameObject("Toggler");
        // The toggler stays inactive until its field is set, because the keyboard is shown as it
        // activates, with no step in between.
        toggler.SetActive(false);
        InputFieldTests.Set(toggler.AddComponent<OnscreenKeyboardToggler>(), "keyboardContainer", keyboard);
        toggler.SetActive(true);
        Assert.True(keyboard.activeSelf);
    }

    // 26: DelayButtonOnClick clicks 0.2 s later, and never a button that isn't interactable
    [Fact]
    public void DelayedClickHonoursInteractable()
    {
        var co = Singleton<IEnumerators>.Instance;
        var button = new GameObject("Button").AddComponent<Button>();
        int clicks = 0;
        button.onClick.AddListener(() => clicks++);
        co.StartCoroutine(co.DelayButtonOnClick(button.gameObject));
        // No click at 0.1 s. The click lands by 0.3 s, after the 0.2 s delay.
        Steps(0.1f);
        Assert.Equal(0, clicks);
        Steps(0.2f);
        Assert.Equal(1, clicks);

        button.interactable = false;
        co.StartCoroutine(co.DelayButtonOnClick(button.gameObject));
        Steps(0.5f);
        Assert.Equal(1, clicks);
    }

    // 26: ToCenter puts the target in the middle; the random change picks each of the three heights, x and z kept
    [Fact]
    public void TargetHeights()
    {
        var game = new GameObject("Game_Mgr").AddComponent<Game_Mgr>();
        game.target = new GameObject("Target");
        game.target.transform.localPosition = new Vector3(7, 0, 3);
        game.TargetHeightToCenter();
        // The centre height is 1100; x and z are left unchanged.
        Assert.Equal(new Vector3(7, 1100, 3), game.target.transform.localPosition);
        var heights = new HashSet<float>();
        // 60 draws, so each of the three heights turns up.
        for (int i = 0; i < 60; i++)
        {
            game.TargetHeightRandomChange();
            var p = game.target.transform.localPosition;
            Assert.True(p.x == 7 && p.z == 3);
            heights.Add(p.y);
        }
        Assert.Equal(new[] { 1018f, 1100f, 1193f }, heights.OrderBy(y => y));
    }

    // 26: OnlineGameUI only warns, on start, that it is deprecated
    [Fact]
    public void OnlineGameUIWarnsItIsDeprecated()
    {
        var log = new StringWriter();
        var console = Console.Out;
        // Console output is captured and restored in finally, so a failure cannot leave later
        // tests writing into this StringWriter.
        Console.SetOut(log);
        try
        {
            new GameObject("OnlineGameUI").AddComponent<OnlineGameUI>();
            EngineHost.Step(0.05f);
        }
        finally { Console.SetOut(console); }
        Assert.Contains("Warning: [OnlineGameUI] This script is deprecated. Use Page3_Online instead.", log.ToString());
    }
}
