// The host's part, as BepInEx and the game would do it around the plug-in, then what came out.
// Run it in the game's folder: the config and the stored preferences are written there.
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

Console.OutputEncoding = System.Text.Encoding.UTF8;

// BepInEx loads the plug-in: a GameObject gets the TaldeTec component and Unity calls its Awake.
new GameObject("BepInEx_Manager").AddComponent<TaldeTec>();

// The game makes its Language, which loads the stored language.
var language = new GameObject("Language").AddComponent<Language>();
Console.WriteLine("language: " + language.GetCurrentLanguage());
Console.WriteLine("LanguageArabic = " + language.Get("LanguageArabic") + ", Arabic = " + language.Get("Arabic"));

// The main menu: a root canvas, a child canvas holding MainMenuRightSide and a text in the game's font.
var root = new GameObject("Menu", typeof(RectTransform), typeof(Canvas));
var side = new GameObject("RightSide", typeof(RectTransform), typeof(Canvas), typeof(MainMenuRightSide));
side.transform.SetParent(root.transform, false);
var title = new GameObject("Title", typeof(RectTransform));
title.transform.SetParent(side.transform, false);
title.AddComponent<TextMeshProUGUI>().font = new TMP_FontAsset();
SceneManager.LoadScene("MainMenu");
SceneManager.LoadScene("MainMenu");
var credits = root.transform.GetComponentsInChildren<TMP_Text>(true).Where(t => t.gameObject.name == "ObdalixCredit").ToArray();
Console.WriteLine("ObdalixCredit labels: " + credits.Length);
foreach (var credit in credits) Print("credit", credit);

// Each argument as a left-aligned text on that canvas.
foreach (var arg in args)
{
    var go = new GameObject("Text", typeof(RectTransform));
    go.transform.SetParent(root.transform, false);
    ((RectTransform)go.transform).sizeDelta = new Vector2(900f, 200f);
    var text = go.AddComponent<TextMeshProUGUI>();
    text.text = arg;
    Print("text", text);
}

// Each line's characters in the order they are drawn from left to right, and where it starts and ends.
static void Print(string what, TMP_Text text)
{
    var info = text.textInfo;
    for (int l = 0; l < info.lineCount; l++)
    {
        var line = info.lineInfo[l];
        var chars = info.characterInfo.Skip(line.firstCharacterIndex).Take(line.lastCharacterIndex - line.firstCharacterIndex + 1)
            .Where(c => c.character != '\n').OrderBy(c => c.origin).ToList();
        if (chars.Count == 0) continue;
        Console.WriteLine($"{what} line {l + 1}: \"{new string(chars.Select(c => c.character).ToArray())}\" drawn from x = {chars.First().origin} to {chars.Max(c => c.xAdvance)}");
    }
}
