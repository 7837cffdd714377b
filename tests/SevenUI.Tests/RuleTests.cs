/*
 * Unit tests for the helper rules, run without a running game: StyleRecorder's record and restore,
 * the tight timer format, splitting and captioning item stats text, and the corruption lines. The
 * timer cases trace seconds through to formatted strings. The stats and corruption cases pair each
 * rich-text input with its expected parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RoR2;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace SevenUI.Tests;

public class RuleTests
{
    private static readonly Color Red = new(1f, 0f, 0f, 1f);

    /// <summary>
    /// xUnit builds a new instance for each test, so Host.Reset runs before every one.
    /// </summary>
    public RuleTests() => Host.Reset();

    /// <summary>
    /// Builds a UI component on a new object that has a RectTransform.
    /// </summary>
    private static T Make<T>(string name) where T : Component => new GameObject(name, typeof(RectTransform)).AddComponent<T>();

    [Fact]
    public void StyleRecorderPutsBackTheFirstRecordedLookThenForgetsIt()
    {
        var recorder = new StyleRecorder();
        Image image = Make<Image>("image"), copy = Make<Image>("copy");
        TMP_Text label = Make<TextMeshProUGUI>("label");
        // Pass records each object and then changes it. Restore must bring back the first pass's
        // values, not the second's.
        void Pass(Color color, string text, float size, bool on)
        {
            image.color = color;
            label.text = text;
            label.fontSize = size;
            recorder.Record(image);
            recorder.Record(label);
            recorder.RecordText(label);
            recorder.SetLocalScale(image.transform, Vector3.one * size);
            recorder.SetEnabled(label, on);
            recorder.SetActive(copy.gameObject, on);
        }
        Pass(Red, "game", 20f, false);
        Pass(Color.gray, "ours", 9f, true);
        // RecordAs makes copy restore to image's first recorded colour, so copy ends Red although
        // it was never set to Red.
        recorder.RecordAs(copy, image);

        recorder.Restore();

        Assert.Equal((Red, Red), (image.color, copy.color));
        // SetEnabled and SetActive bring back the state from before their first call, true here,
        // not the false they set.
        Assert.Equal(("game", 20f, true, true), (label.text, label.fontSize, label.enabled, copy.gameObject.activeSelf));
        Assert.Equal(Vector3.one, image.transform.localScale);
        // Restore empties the recorder, so a later record starts over and Color.clear is restored,
        // not Red.
        Assert.Equal(0, recorder.Count);
        image.color = Color.clear;
        recorder.Record(image);
        image.color = Color.white;
        recorder.Restore();
        Assert.Equal(Color.clear, image.color);
    }

    [Fact]
    public void StyleRecorderRestoresValuesThenRunsEachUndoOnceThenRemovesWhatItAdded()
    {
        var recorder = new StyleRecorder();
        Image image = Make<Image>("image");
        RectTransform rect = image.rectTransform;
        rect.anchoredPosition = new Vector2(1f, 1f);
        // Restore ends at (5, 5), the position RecordRect saw, and not at the later (9, 9).
        recorder.SetAnchoredPosition(rect, new Vector2(5f, 5f));
        recorder.RecordRect(rect);
        rect.anchoredPosition = new Vector2(9f, 9f);
        image.color = Red;
        recorder.Record(image);
        image.color = Color.gray;
        var added = new GameObject("added", typeof(RectTransform));
        added.transform.SetParent(rect, false);
        recorder.Add(added);
        var seen = new List<string>();
        // The undo notes whether the colour is already back and whether added still exists. "True
        // True" means values are restored before the undo runs and before added is removed.
        // Registering the same delegate twice runs it once.
        Action undo = () => seen.Add($"{image.color == Red} {(bool)added}");
        recorder.OnRestore(undo);
        recorder.OnRestore(undo);

        recorder.Restore();
        Assert.Equal(new Vector2(5f, 5f), rect.anchoredPosition);
        Assert.Equal(new[] { "True True" }, seen);
        // Added objects are deactivated and unparented at once. Unity's Destroy only takes effect
        // after the frame.
        Assert.False(added.activeSelf);
        Assert.Null(added.transform.parent);
        Host.RunFrame();
        Assert.False(added);
    }

    [Fact]
    public void StyleRecorderTakesNoDestroyedObjectsAndPrunesThemOnceRecordsPileUp()
    {
        var recorder = new StyleRecorder();
        // 256 images are recorded and then destroyed.
        List<Image> many = Enumerable.Range(0, 256).Select(i => Make<Image>("many")).ToList();
        many.ForEach(recorder.Record);
        many.ForEach(i => Object.DestroyImmediate(i.gameObject));
        recorder.Record(many[0]);
        recorder.SetActive(many[0].gameObject, false);
        recorder.Disable(many[0]);
        // Recording, activating or disabling a destroyed object adds nothing, so the count stays
        // at 256.
        Assert.Equal(256, recorder.Count);

        recorder.Record(Make<Image>("kept"));
        // Recording a live object prunes the 256 dead entries, leaving 1.
        Assert.Equal(1, recorder.Count);
    }

    private static string Text(TimerStringFormatter format, double seconds)
    {
        var text = new StringBuilder();
        format.AppendToStringBuilder(seconds, text);
        return text.ToString();
    }

    /// <summary>
    /// Each unit is written with exactly two digits.
    /// </summary>
    private static TimerStringFormatter.Format.Unit Unit(double rate, string prefix, string suffix) =>
        new() { conversionRate = rate, minDigits = 2, maxDigits = 2, prefix = prefix, suffix = suffix };

    [Fact]
    public void TightTimerSpacesWholeUnitsOnceDropsSubSecondOnesAndLeavesTheGamesFormat()
    {
        var original = ScriptableObject.CreateInstance<TimerStringFormatter>();
        original.format = new TimerStringFormatter.Format
        {
            prefix = "<mspace=1em>", suffix = "</mspace>",
            units = new[] { Unit(60d, "<mspace=0.5em>", "</mspace>"), Unit(1d, ":", ""), Unit(0.01d, ".", "") }
        };

        TimerStringFormatter tight = TightTimerFormat.Of(original);

        // 75.25 seconds is 1 minute 15 seconds. The hundredths unit is dropped, each whole unit is
        // wrapped once at 0.46em, and the outer wrapper goes.
        Assert.Equal("<mspace=0.46em>01</mspace>:<mspace=0.46em>15</mspace>", Text(tight, 75.25));
        Assert.Equal("<mspace=1em><mspace=0.5em>01</mspace>:15.25</mspace>", Text(original, 75.25));
        // The tight format is cached per original, and passing a tight format returns that same
        // format.
        Assert.Same(tight, TightTimerFormat.Of(original));
        Assert.Same(tight, TightTimerFormat.Of(tight));
        Assert.True(TightTimerFormat.IsTight(tight));
        Assert.False(TightTimerFormat.IsTight(original));
        Assert.Null(TightTimerFormat.Of(null));
        Object.DestroyImmediate(tight);
        // Once the cached copy is destroyed, a new one is built.
        TimerStringFormatter rebuilt = TightTimerFormat.Of(original);
        Assert.True(rebuilt);
        Assert.NotSame(tight, rebuilt);
        // 3725.4 seconds gives 62 minutes 5 seconds, so minutes are not carried into hours.
        Assert.Equal("<mspace=0.46em>62</mspace>:<mspace=0.46em>05</mspace>", Text(TightTimerFormat.MinutesSeconds(), 3725.4));
    }

    [Theory]
    [InlineData("Kills explode.\n\nOn kill:\n<color=\"white\">Damage: </color><style=\"cIsDamage\">12%</style>\nRadius: <style=\"cIsUtility\">8m</style>",
        "Kills explode.", "On kill:", "Damage|Radius", "12%|8m")]
    [InlineData("<size=90%>Heals.\n<color=\"white\">Healing</color>\nProc Coefficients 1.0\n\nStacks linearly.</size>",
        "Heals.\n\nStacks linearly.", "", "Healing|Proc Coefficients 1.0", "|")]
    [InlineData("Fires.\n<color=\"white\">Bonus <style=cIsDamage>12</style> </color><style=\"cStack\">per stack.</style>",
        "Fires.", "", "Bonus", "12 per stack")]
    [InlineData("A.\n\nLine one\nLine two:\n<color=\"white\">X: </color><style=\"cIsDamage\">1</style>",
        "A.\n\nLine one\nLine two:", "", "X", "1")]
    [InlineData("<color=\"white\">Damage: </color><style=\"cIsDamage\">5</style>\n\nOn hit:",
        "<color=\"white\">Damage: </color><style=\"cIsDamage\">5</style>\n\nOn hit:", "", "", "")]
    [InlineData("<size=80%>Does things.\n\nOn hit:</size>", "Does things.", "", "", "")]
    public void ItemStatsSplitCutsProseCaptionLabelsAndValues(string text, string description, string caption, string labels, string values)
    {
        // The size wrapper is stripped. Text that starts with a stat before any prose is left
        // whole as description.
        ItemStatsText.Parts parts = ItemStatsText.Split(text);

        Assert.Equal((description, caption), (parts.Description, parts.Caption));
        Assert.Equal((labels, values), (string.Join("|", parts.Labels), string.Join("|", parts.Values)));
    }

    [Fact]
    public void ItemStatsWithCaptionPutsTheCaptionAboveTheFirstStatOnly()
    {
        const string loss = "Bleeds.\n\n<color=\"white\">Chance: </color><style=\"cIsDamage\">10%</style>";
        const string caption = "With one less stack, you will have:";

        // The caption goes on its own line directly before the first stat. Text without stats is
        // returned unchanged, and null stays null.
        string captioned = ItemStatsText.WithCaption(loss, caption);

        Assert.Equal("Bleeds.\n\n" + caption + "\n<color=\"white\">Chance: </color><style=\"cIsDamage\">10%</style>", captioned);
        Assert.Equal((caption, "Chance"), (ItemStatsText.Split(captioned).Caption, ItemStatsText.Split(captioned).Labels.Single()));
        Assert.Equal("No stats here.", ItemStatsText.WithCaption("No stats here.", caption));
        Assert.Null(ItemStatsText.WithCaption(null, caption));
    }

    private static string Void(string text) => $"<color=#{ColorUtility.ToHtmlStringRGB(Palette.CountVoid)}>{text}</color>";

    [Fact]
    public void CorruptionLinesNameTheHeldVoidFormAndTheHeldOriginals()
    {
        GameHost.StartRun();
        Inventory inventory = GameHost.Player.inventory;
        ItemIndex dagger = ItemCatalog.FindItemIndex("BleedOnHit"), needletick = ItemCatalog.FindItemIndex("BleedOnHitVoid");
        GameHost.GiveItem("BleedOnHit", 2);

        // Holding only daggers gives no line. Corrupts names the held originals with their count.
        Assert.Equal("", Corruption.Line(dagger, inventory));
        Assert.Equal("Corrupts your Tri-Tip Dagger x2", Corruption.Corrupts(needletick, inventory));
        Assert.Equal("", Corruption.Corrupts(ItemCatalog.FindItemIndex("MissileVoid"), inventory));
        Assert.Equal("", Corruption.Corrupts(needletick, null));

        GameHost.GiveItem("BleedOnHitVoid");
        // After two daggers and one Needletick were given, into is 3 and originals is 0.
        Corruption.Counts(dagger, inventory, out int into, out int originals);
        Assert.Equal((3, 0), (into, originals));
        Assert.Equal(Void("Corrupted by Needletick"), Corruption.Line(dagger, inventory));
        Assert.Equal("", Corruption.Corrupts(needletick, inventory));
    }

    [Theory]
    [InlineData("Collapse. <style=cIsVoid>Corrupts all Tri-Tip Daggers</style>.", "Collapse. <style=cIsVoid>LINE</style>.")]
    [InlineData("<style=cIsVoid>First</style> then <style=cIsVoid>Corrupts all</style><style=cStack>(+1)</style>.",
        "<style=cIsVoid>First</style> then <style=cIsVoid>LINE</style>.")]
    [InlineData("Plain.<style=cIsVoid></style>", "Plain.<style=cIsVoid></style>\n<style=cIsVoid>LINE</style>")]
    [InlineData(null, null)]
    public void CorruptsLineReplacesTheGamesLastVoidSentenceOrFollowsTheText(string description, string expected)
    {
        // A non-empty last cIsVoid span is replaced, together with a cStack span right after it.
        // An empty one gets the line appended on a new line. Null stays null.
        Assert.Equal(expected, Corruption.WithCorrupts(description, "LINE"));
        // An empty line leaves the description unchanged.
        Assert.Equal(description, Corruption.WithCorrupts(description, ""));
    }

    [Fact]
    public void LookingGlassCorruptionNoteBecomesAVoidColouredBlock()
    {
        const string text = "Bleeds.\n\nHas been corrupted by: <style=cIsVoid>Needletick</style>\n";
        const string gap = "\n<line-height=60%>\n</line-height>";

        Assert.True(Corruption.HasLookingGlassNote(text));
        Assert.False(Corruption.HasLookingGlassNote("Bleeds."));
        // The note loses its inner tags and is coloured void. A 60% line-height gap goes before it
        // and after it.
        Assert.Equal("Bleeds." + gap + "\n" + Void("Has been corrupted by: Needletick") + gap + "\n", Corruption.StyleLookingGlassNote(text));
    }
}
