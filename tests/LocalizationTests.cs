/*
 * Tests that the manager takes its language from the encrypted Output/ats.bin, or else from the
 * bundle, and that an unknown language falls back to the first locale. They also check that
 * LocalizedText labels follow language changes and that Loc.Get formats arguments and returns the
 * key when nothing matches. Each test writes any ATS file before the manager is first used, then
 * steps frames until it is initialized.
 */
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LocalizationTests : WorldTest
{
    void WriteAts(string language)
    {
        // Output is created first, as Encrypted.Write does for the launcher's files.
        Directory.CreateDirectory(Path.Combine(Dir, "Output"));
        LibAES256.Instance.Write(MHFileManager.PathForDocumentsFile("Output/ats.bin"), "{\"UserID\":\"u1\",\"Language\":\"" + language + "\"}");
    }

    static LocalizationManager Initialized()
    {
        var manager = LocalizationManager.Instance;
        // Initialization finishes over frames, so engine frames are stepped until the manager
        // reports it is ready.
        StepUntil(() => manager.IsInitialized);
        return manager;
    }

    // 11: the language comes from the ATS file, LocalizedText applies its key and follows a language change
    [Fact]
    public void LanguageFromAtsAndLocalizedTextFollowsChanges()
    {
        WriteAts("en");
        var go = new GameObject("Label", typeof(RectTransform));
        var text = go.AddComponent<Text>();
        var localized = go.AddComponent<LocalizedText>();
        // The private key is set before the manager initializes, so the label has it when the
        // language is applied.
        typeof(LocalizedText).GetField("key", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(localized, "common.confirm");

        var manager = Initialized();
        // One more frame lets the label take its text.
        EngineHost.Step(0.05f);
        Assert.Equal("en", Loc.CurrentLanguage);
        Assert.Equal("OK", text.text);

        manager.SetLanguage("ko");
        Steps(0.2f);
        Assert.Equal("확인", text.text);
    }

    [Fact]
    public void WithoutAtsFileTheBundledLanguageIsUsed()
    {
        Initialized();
        Assert.Equal("ko", Loc.CurrentLanguage);
        Assert.Equal("기기 연결 중...", Loc.Get("loading_connecting_device"));
    }

    [Fact]
    public void UnknownLanguageFallsBackToTheFirstLocale()
    {
        WriteAts("fr");
        Initialized();
        // "fr" is no locale, so the first locale, "en", is used.
        Assert.Equal("en", Loc.CurrentLanguage);
    }

    [Fact]
    public void FormatArgumentsAndMissingKeys()
    {
        Assert.Equal("common.confirm", Loc.Get("common.confirm"));   // not initialized yet: the key
        Initialized();
        Assert.Equal("확인", Loc.Get("common.confirm", "unused"));
        Assert.Equal("no.such.key", Loc.Get("no.such.key"));
        Assert.Equal("3명", Loc.Get("{0}명", 3));                      // a missing key is formatted as the text
        Assert.Equal("{0명", Loc.Get("{0명", 3));                      // a bad format gives the text back
    }

    [Fact]
    public void GetTextAsyncAnswersOnceInitialized()
    {
        string answer = null;
        // The callback is held until initialization, so nothing answers yet.
        LocalizationManager.Instance.GetTextAsync("common.confirm", s => answer = s);
        Assert.Null(answer);
        StepUntil(() => answer != null);
        Assert.Equal("확인", answer);
    }
}
