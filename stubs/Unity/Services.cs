// Stand-in for UnityEngine.Networking (UnityWebRequest, over a real HttpClient), Unity's Localization package
// (locales and string tables from data files) and DOTween (DOAnchorPos with easing, driven by the frame loop),
// written for the cabinet's scripts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Networking
{
    /// <summary>Sends a real HTTP request; the operation is done when it finishes or fails.</summary>
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        readonly string url, method;
        CancellationTokenSource cancel;
        /// <summary>Seconds; 0 means none.</summary>
        public int timeout { get; set; }
        public Result result { get; private set; }
        public string error { get; private set; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            Task<HttpResponseMessage> send;
            try { send = client.SendAsync(new HttpRequestMessage(new HttpMethod(method), url), cancel.Token); }
            catch (Exception e) { send = Task.FromException<HttpResponseMessage>(e); }
            send.ContinueWith(t =>
            {
                if (t.IsCompletedSuccessfully)
                {
                    // An HTTP status of 400 or more gives ProtocolError but leaves error null in
                    // this stub, unlike Unity, which also fills error with the HTTP status text.
                    result = (int)t.Result.StatusCode >= 400 ? Result.ProtocolError : Result.Success;
                    t.Result.Dispose();
                }
                else
                {
                    error = t.IsCanceled ? "Request timeout" : t.Exception.GetBaseException().Message;
                    result = Result.ConnectionError;
                }
                op.done = true;
            }, TaskScheduler.Default);
            return op;
        }
        public void Dispose() => cancel?.Dispose();
    }
    public class UnityWebRequestAsyncOperation : AsyncOperation { }
}

namespace UnityEngine.Localization
{
    public struct LocaleIdentifier
    {
        public string Code { get; }
        public LocaleIdentifier(string code) { Code = code; }
    }
    public class Locale
    {
        internal readonly Dictionary<string, StringTable> tables;
        public LocaleIdentifier Identifier { get; }
        internal Locale(string code, Dictionary<string, StringTable> tables) { Identifier = new LocaleIdentifier(code); this.tables = tables; }
    }
}

namespace UnityEngine.Localization.Tables
{
    public class StringTable
    {
        readonly Dictionary<string, string> entries;
        internal StringTable(Dictionary<string, string> entries) { this.entries = entries; }
        public StringTableEntry GetEntry(string key) => entries.TryGetValue(key, out var v) ? new StringTableEntry(v) : null;
    }
    public class StringTableEntry
    {
        public string LocalizedValue { get; }
        internal StringTableEntry(string value) { LocalizedValue = value; }
    }
}

namespace UnityEngine.Localization.Settings
{
    /// <summary>
    /// Locales and tables come from &lt;exe folder&gt;/Resources/Localization/&lt;code&gt;.json, one file per locale
    /// (ordered by file name), each `{ "&lt;TableName&gt;": { "&lt;key&gt;": "&lt;value&gt;", ... }, ... }`.
    /// </summary>
    public static class LocalizationSettings
    {
        static List<Locale> locales;
        static Locale selected;
        /// <summary>
        /// The files load synchronously on first access and the returned operation is already done,
        /// unlike Unity's Localization package, whose initialization can finish only on a later
        /// frame.
        /// </summary>
        public static AsyncOperation InitializationOperation { get { Load(); return new AsyncOperation { done = true }; } }
        public static LocalesProvider AvailableLocales { get { Load(); return new LocalesProvider { Locales = locales }; } }
        /// <summary>The chosen locale, else the first one.</summary>
        public static Locale SelectedLocale { get { Load(); return selected ?? locales.FirstOrDefault(); } set => selected = value; }
        public static LocalizedStringDatabase StringDatabase { get; } = new LocalizedStringDatabase();

        static void Load()
        {
            if (locales != null) return;
            var dir = Path.Combine(AppContext.BaseDirectory, "Resources", "Localization");
            locales = !Directory.Exists(dir) ? new List<Locale>() : Directory.GetFiles(dir, "*.json").OrderBy(Path.GetFileName, StringComparer.Ordinal)
                .Select(f => new Locale(Path.GetFileNameWithoutExtension(f), JObject.Parse(File.ReadAllText(f)).Properties().ToDictionary(
                    t => t.Name, t => new StringTable(((JObject)t.Value).Properties().ToDictionary(e => e.Name, e => (string)e.Value))))).ToList();
        }
        internal static void Reset() { locales = null; selected = null; }
    }
    public class LocalesProvider
    {
        public List<Locale> Locales { get; internal set; }
    }
    public class LocalizedStringDatabase
    {
        /// <summary>The table of the selected locale, or null.</summary>
        public StringTable GetTable(string tableReference) =>
            LocalizationSettings.SelectedLocale?.tables.GetValueOrDefault(tableReference);
    }
}

namespace DG.Tweening
{
    public enum Ease { Unset, Linear, OutQuad, InOutQuad, OutCubic, OutQuint }

    /// <summary>Tweens advance in game time, once a frame, from EngineHost.Step.</summary>
    public abstract class Tween
    {
        internal static readonly List<Tween> all = new List<Tween>();
        internal Ease ease = Ease.OutQuad;
        internal abstract bool Advance(float deltaTime);
        internal static void Tick(float deltaTime)
        {
            foreach (var t in all.ToArray())
                if (!t.Advance(deltaTime)) all.Remove(t);
        }
        internal static float Eval(Ease e, float t) => e switch
        {
            Ease.Linear => t,
            Ease.InOutQuad => t < 0.5f ? 2 * t * t : 1 - MathF.Pow(2 - 2 * t, 2) / 2,
            Ease.OutCubic => 1 - MathF.Pow(1 - t, 3),
            Ease.OutQuint => 1 - MathF.Pow(1 - t, 5),
            _ => 1 - (1 - t) * (1 - t),
        };
    }
    public abstract class Tweener : Tween { }

    sealed class AnchorTween : Tweener
    {
        readonly RectTransform target;
        readonly Vector2 to;
        readonly float duration;
        Vector2 from;
        float elapsed = -1;
        internal AnchorTween(RectTransform target, Vector2 to, float duration) { this.target = target; this.to = to; this.duration = duration; }
        internal override bool Advance(float deltaTime)
        {
            if (!target) return false;
            if (elapsed < 0) { from = target.anchoredPosition; elapsed = 0; }
            elapsed += deltaTime;
            float t = duration > 0 ? Mathf.Clamp01(elapsed / duration) : 1;
            var k = Eval(ease, t);
            target.anchoredPosition = from + (to - from) * k;
            return t < 1;
        }
    }

    public static class ShortcutExtensions
    {
        /// <summary>Moves anchoredPosition to endValue over duration seconds (the start is read on the first frame).</summary>
        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            var t = new AnchorTween(target, endValue, duration);
            Tween.all.Add(t);
            return t;
        }
    }
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
    }
}
