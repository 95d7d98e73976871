// Stand-in for the game's own classes that TaldeTec touches. Language loads a language's strings
// from a plain "key=value" file, LanguageFiles/<language>.txt under the current folder, or none
// when there is no such file; MainMenuRightSide marks the main menu.
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Language : MonoBehaviour
{
    private static Language _main;
    private Dictionary<string, string> strings = new Dictionary<string, string>();
    private string currentLanguage;

    // The game makes its Language at start, with the language stored in PlayerPrefs.
    private void Awake()
    {
        _main = this;
        LoadLanguageFile(PlayerPrefs.GetString("Language", "English"));
    }

    public string GetCurrentLanguage() { return currentLanguage; }

    public string Get(string key)
    {
        string value;
        return strings.TryGetValue(key, out value) ? value : key;
    }

    public void SetCurrentLanguage(string language) { LoadLanguageFile(language); }

    // Not inlined, so a Harmony patch on it is always reached.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void LoadLanguageFile(string language)
    {
        currentLanguage = language;
        strings = PlayerPrefs.ReadPairs(Path.Combine("LanguageFiles", language + ".txt"));
    }
}

public class MainMenuRightSide : MonoBehaviour { }
