// The plug-in as BepInEx starts it, with the test folder as the game's folder.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The tests share one process, the PlayerPrefs table, the config file and the static event lists,
/// so each goes through Start, which takes away what an earlier start hooked up.
/// </summary>
public class TaldeTecTests
{
    /// <summary>
    /// Flags for the plug-in's private static members: OnSceneLoaded, OnTextChanged and flipLeft.
    /// </summary>
    private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static;
    private const string Arabic = "ﺍﻟﻌﺮﺑﻴﺔ";

    // The game starts the plug-in once a process, so the patch and handlers of an earlier start go first.
    private static void Start()
    {
        // Removes the patches made under the plug-in's id, so an earlier start's patches are not
        // stacked on the same methods.
        new Harmony("tests").UnpatchAll("sample.author.obdalix.subnautica");
        // A delegate made from the same static method equals the one added before, so it removes
        // that one; without it each scene load would run once per earlier start.
        SceneManager.sceneLoaded -= (UnityAction<Scene, LoadSceneMode>)Delegate.CreateDelegate(
            typeof(UnityAction<Scene, LoadSceneMode>), typeof(TaldeTec).GetMethod("OnSceneLoaded", Private));
        // The same for the text handler, whose removal FastAction does with -=.
        TMPro_EventManager.TEXT_CHANGED_EVENT.Remove((Action<UnityEngine.Object>)Delegate.CreateDelegate(
            typeof(Action<UnityEngine.Object>), typeof(TaldeTec).GetMethod("OnTextChanged", Private)));
        new GameObject("BepInEx_Manager").AddComponent<TaldeTec>();
    }

    // A text of the running plug-in, in a box from x = -50 to 50.
    private static TMP_Text Text(string content, TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft)
    {
        Start();
        // A 100-wide box around a centered pivot: rect.x is -50, where the stub starts each line.
        var text = new GameObject("Text", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
        text.alignment = alignment;
        // Only the right margin is set, so the right edge a line can reach is 50 - 10 = 40.
        text.margin = new Vector4(0f, 0f, 10f, 0f);
        // Setting text lays it out and raises TEXT_CHANGED_EVENT, so the plug-in's handler has run
        // when this returns.
        text.text = content;
        return text;
    }

    private static string Drawn(TMP_Text text)
    {
        // Sorting by origin gives the characters in the order they are drawn from left to right.
        return new string(text.textInfo.characterInfo.OrderBy(c => c.origin).Select(c => c.character).ToArray());
    }

    private static float UvLeft(TMP_Text text, char bracket)
    {
        var c = text.textInfo.characterInfo.First(ci => ci.character == bracket);
        // The first vertex is the bottom-left corner, whose u the stub sets to 0; 1 means the
        // glyph's UVs were swapped left for right.
        return text.textInfo.meshInfo[0].uvs0[c.vertexIndex].x;
    }

    [Fact]
    public void FirstStartSwitchesToArabicAndLaterStartsLeaveTheStoredChoice()
    {
        var config = Path.Combine("BepInEx", "config", "sample.author.obdalix.subnautica.cfg");
        // Without the config this is a first start.
        File.Delete(config);
        PlayerPrefs.SetString("Language", "English");
        // Its Awake loads the stored English before the plug-in starts.
        var language = new GameObject("Language").AddComponent<Language>();
        Start();
        Assert.Equal("Arabic", language.GetCurrentLanguage());
        Assert.Contains("Language=Arabic", File.ReadAllLines("PlayerPrefs.txt"));
        Assert.Contains("ArabicSelectedOnce = True", File.ReadAllText(config));

        PlayerPrefs.SetString("Language", "English");
        // The config now holds ArabicSelectedOnce = True, so the stored English is expected to
        // stay.
        Start();
        Assert.Equal("English", PlayerPrefs.GetString("Language"));
    }

    [Fact]
    public void LoadedLanguageGetsTheArabicNamesWhereItsFileLacksThem()
    {
        Start();
        Directory.CreateDirectory("LanguageFiles");
        // The file gives Arabic but no LanguageArabic.
        File.WriteAllText(Path.Combine("LanguageFiles", "Test.txt"), "Arabic=عربي\n");
        var language = new GameObject("Language").AddComponent<Language>();
        language.SetCurrentLanguage("Test");
        Assert.Equal(Arabic, language.Get("LanguageArabic"));
        Assert.Equal("عربي", language.Get("Arabic"));
    }

    [Fact]
    public void MenuSceneGetsOneCreditInTheGameFontAndOtherScenesNone()
    {
        Start();
        var hud = new GameObject("Hud", typeof(RectTransform), typeof(Canvas));
        // The Hud canvas has no MainMenuRightSide, so no credit is expected there.
        SceneManager.LoadScene("Hud");
        Assert.Null(hud.transform.Find("ObdalixCredit"));

        var font = new TMP_FontAsset();
        var root = new GameObject("Menu", typeof(RectTransform), typeof(Canvas));
        var side = new GameObject("RightSide", typeof(RectTransform), typeof(Canvas), typeof(MainMenuRightSide));
        side.transform.SetParent(root.transform, false);
        var title = new GameObject("Title", typeof(RectTransform));
        title.transform.SetParent(side.transform, false);
        title.AddComponent<TextMeshProUGUI>().font = font;
        SceneManager.LoadScene("MainMenu");
        // A second load of the menu must not add a second credit, which Assert.Single checks.
        SceneManager.LoadScene("MainMenu");
        var credit = Assert.Single(root.transform.GetComponentsInChildren<TMP_Text>(true), t => t.gameObject.name == "ObdalixCredit");
        Assert.Same(font, credit.font);
        Assert.Equal("ﻣﻮﻗﻊ ﻣﺜﺎﻝ : SAMPLE AUTHOR", credit.text);
    }

    [Fact]
    public void ArabicTextIsDrawnRightToLeftAndPushed()
    {
        var text = Text("سلام abc 12");
        Assert.Equal("abc 12 مالس", Drawn(text));
        // Reordered text must push both positions and UVs; each visible glyph's first vertex must
        // sit at its new origin.
        Assert.Equal(TMP_VertexDataUpdateFlags.Vertices | TMP_VertexDataUpdateFlags.Uv0, text.pushed);
        Assert.All(text.textInfo.characterInfo.Where(c => c.isVisible),
            c => Assert.Equal(c.origin, text.textInfo.meshInfo[0].vertices[c.vertexIndex].x));
    }

    [Fact]
    public void NumbersKeepTheirSignsAndNeutralsTakeTheDirectionAroundThem()
    {
        Assert.Equal("-3.5% ع", Drawn(Text("ع -3.5%")));
        Assert.Equal("١٢٣ ع", Drawn(Text("ع ١٢٣")));
        // Once the line holds an Arabic letter, the Latin words are expected to keep their order
        // but to stand right of it.
        Assert.Equal("ع abc def", Drawn(Text("abc def ع")));
        Assert.Equal("abc ع", Drawn(Text("ع abc")));
    }

    [Fact]
    public void BracketsAreMirroredOnlyInRightToLeftRuns()
    {
        Assert.Equal(1f, UvLeft(Text("ع (ب)"), '('));
        // The bracket lies inside a left-to-right run, so it keeps u = 0.
        Assert.Equal(0f, UvLeft(Text("ع x(a)y"), '('));
    }

    [Fact]
    public void LeftAlignedLinesMoveToTheRightEdgeOnlyWithTheSetting()
    {
        // Three characters of 18 (36 / 2) end at 40, the right edge; centered, the stub's -50 + 3
        // * 18 = 4 is left alone.
        Assert.Equal(40f, Text("ع ب").textInfo.characterInfo.Max(c => c.xAdvance));
        Assert.Equal(4f, Text("ع ب", TextAlignmentOptions.Center).textInfo.characterInfo.Max(c => c.xAdvance));
        var text = Text("ع ب");
        var setting = (ConfigEntry<bool>)typeof(TaldeTec).GetField("flipLeft", Private).GetValue(null);
        setting.Value = false;
        // Setting text again lays it out again under the changed setting.
        text.text = "ع ب";
        Assert.Equal(4f, text.textInfo.characterInfo.Max(c => c.xAdvance));
    }

    [Fact]
    public void TextWithoutRightToLeftCharactersIsLeftAsLaidOut()
    {
        var text = Text("abc (d)");
        Assert.Equal("abc (d)", Drawn(text));
        // Layout resets pushed to None, so None shows the plug-in pushed nothing.
        Assert.Equal(TMP_VertexDataUpdateFlags.None, text.pushed);
    }
}
