/*
 * At startup the plugin binds two settings and, on first use only, writes Arabic to PlayerPrefs
 * and to the live Language object. It then patches the game's language loader with a postfix and
 * subscribes to TextMeshPro's text-changed event and Unity's scene-loaded event. Each TextMeshPro
 * layout goes to Rtl.Apply, which works on the character, line and mesh arrays TextMeshPro has
 * already filled. Apply orders each right-to-left line with Order, shifts quads with Move and
 * flips bracket UVs with MirrorGlyph, and the handler then pushes the changed vertices and UVs
 * back to the mesh. The static busy set ties the event handler to its own mesh update.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// TaldeTec for Subnautica. Draws the game's Arabic TextMeshPro text right to
/// left, switches the game to Arabic the first time it runs, adds the Arabic
/// language name to the game's string table and puts a credit line on the main menu.
/// </summary>
[BepInPlugin("sample.author.obdalix.subnautica", "TaldeTec", "1.0.0")]
public class TaldeTec : BaseUnityPlugin
{
    public const string LanguageName = "Arabic";
    private const string Credit = "ﻣﻮﻗﻊ ﻣﺜﺎﻝ : SAMPLE AUTHOR";

    /// <summary>
    /// Read on every text change; the handler treats a null entry as on.
    /// </summary>
    private static ConfigEntry<bool> flipLeft;
    /// <summary>
    /// Persisted flag that keeps the first-run language switch from happening twice.
    /// </summary>
    private static ConfigEntry<bool> selectedOnce;

    private void Awake()
    {
        flipLeft = Config.Bind("Display", "RightAlignLeftText", true,
            "Left-aligned Arabic lines are drawn at the right edge of their text box");
        selectedOnce = Config.Bind("Language", "ArabicSelectedOnce", false,
            "Set by the mod after it switched the game to Arabic the first time");
        try
        {
            // Only the first time the mod is used is the language written: after that the
            // game's stored choice is the user's own and is never overruled.
            if (!selectedOnce.Value)
            {
                // The flag is saved right after the language is written, so if anything later in
                // this block throws, the next start still does not rewrite the language.
                PlayerPrefs.SetString("Language", LanguageName);
                PlayerPrefs.Save();
                selectedOnce.Value = true;
                Config.Save();
                // Reads the private static _main; when it is still null only the stored preference
                // is changed.
                var main = Traverse.Create(typeof(Language)).Field("_main").GetValue<Language>();
                if (main != null) main.SetCurrentLanguage(LanguageName);
            }

            // Adds the Arabic language name after the game has read its language file.
            var harmony = new Harmony("sample.author.obdalix.subnautica");
            // Type.GetMethod(string) finds only public methods, so the postfix has to stay public
            // and static.
            harmony.Patch(
                AccessTools.Method(typeof(Language), "LoadLanguageFile"),
                postfix: new HarmonyMethod(typeof(TaldeTec).GetMethod("LoadLanguageFilePostfix")));

            // Every time TextMeshPro lays out a text, its Arabic lines are reordered.
            TMPro_EventManager.TEXT_CHANGED_EVENT.Add(OnTextChanged);

            // The credit line is placed when the main menu's scene is loaded.
            SceneManager.sceneLoaded += OnSceneLoaded;
            Logger.LogInfo("TaldeTec ready");
        }
        catch (Exception e)
        {
            // One catch covers the whole block, so an exception here also skips every registration
            // after the failing step.
            Logger.LogError("init failed: " + e);
        }
    }

    // Puts the credit on the root canvas of the main menu, once per canvas.
    private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        try
        {
            // Runs on every scene load; scenes without a MainMenuRightSide return here.
            var menu = UnityEngine.Object.FindObjectOfType<MainMenuRightSide>();
            if (menu == null) return;
            var canvas = menu.GetComponentInParent<Canvas>();
            if (canvas == null) return;
            canvas = canvas.rootCanvas;
            // This name check keeps one label per root canvas across repeated loads; it must match
            // the name given on the next lines.
            if (canvas.transform.Find("ObdalixCredit") != null) return;
            // The font the game's own text takes, or none.
            var texts = canvas.GetComponentsInChildren<TMP_Text>(true);
            TMP_Text fontSource = null;
            for (int i = 0; i < texts.Length; i++)
            {
                if (texts[i].font != null) { fontSource = texts[i]; break; }
            }
            var go = new GameObject("ObdalixCredit", typeof(RectTransform));
            go.transform.SetParent(canvas.transform, false);
            // The bottom of the window, in the middle.
            var rt = (RectTransform)go.transform;
            // Anchor and pivot both sit at bottom centre, so the 900 by 40 box rests 12 units
            // above the bottom edge.
            rt.anchorMin = new Vector2(0.5f, 0.0f);
            rt.anchorMax = new Vector2(0.5f, 0.0f);
            rt.pivot = new Vector2(0.5f, 0.0f);
            rt.anchoredPosition = new Vector2(0f, 12f);
            rt.sizeDelta = new Vector2(900f, 40f);
            var tmp = go.AddComponent<TextMeshProUGUI>();
            if (fontSource != null) tmp.font = fontSource.font;
            tmp.fontSize = 24f;
            tmp.alignment = TextAlignmentOptions.Bottom;
            // With wrapping off the credit stays on one line even if it is wider than the box.
            tmp.enableWordWrapping = false;
            // Clicks pass through the label to whatever is under it.
            tmp.raycastTarget = false;
            tmp.color = new Color(1f, 1f, 1f, 0.85f);
            tmp.text = Credit;
            // Last sibling means it is drawn over the canvas's other children.
            go.transform.SetAsLastSibling();
        }
        catch (Exception e)
        {
            Debug.LogError("[Obdalix] credit: " + e);
        }
    }

    // Adds the Arabic language name to the game's string table where the loaded file
    // does not already have it.
    public static void LoadLanguageFilePostfix(Language __instance)
    {
        try
        {
            // Reads the loader's private strings table.
            var dict = Traverse.Create(__instance).Field("strings").GetValue<Dictionary<string, string>>();
            if (dict == null) return;
            // Only missing keys are added, so values from the file win; the postfix runs after
            // every load, so the keys come back after a reload.
            if (!dict.ContainsKey("LanguageArabic")) dict["LanguageArabic"] = "ﺍﻟﻌﺮﺑﻴﺔ";
            if (!dict.ContainsKey(LanguageName)) dict[LanguageName] = "ﺍﻟﻌﺮﺑﻴﺔ";
        }
        catch (Exception e) { Debug.LogError("[Obdalix] language: " + e); }
    }

    /// <summary>
    /// Instance IDs of texts whose update is in progress.
    /// </summary>
    private static readonly HashSet<int> busy = new HashSet<int>();
    private static void OnTextChanged(UnityEngine.Object obj)
    {
        var tmp = obj as TMP_Text;
        if (tmp == null) return;
        int id = tmp.GetInstanceID();
        if (busy.Contains(id)) return; // our own update re-ran this event
        busy.Add(id);
        // Only vertices and UV0 are pushed, the two arrays Apply changes; the finally block frees
        // the ID even after an exception so later layouts are handled.
        try { if (Rtl.Apply(tmp, flipLeft == null || flipLeft.Value)) tmp.UpdateVertexData(TMP_VertexDataUpdateFlags.Vertices | TMP_VertexDataUpdateFlags.Uv0); }
        catch (Exception e) { Debug.LogError("[Obdalix] rtl: " + e); }
        finally { busy.Remove(id); }
    }
}

/// <summary>
/// Visual-order fix for TextMeshPro: reorders the laid-out characters of each line
/// that holds right-to-left text by moving their quads.
/// </summary>
public static class Rtl
{
    // Hebrew and Arabic blocks + Presentation Forms A and B.
    public static bool IsRtl(char c)
    {
        // Checks a single UTF-16 unit: U+0627 gives true, 'A' gives false.
        return (c >= 0x0590 && c <= 0x08FF)
            || (c >= 0xFB1D && c <= 0xFDFF)
            || (c >= 0xFE70 && c <= 0xFEFF);
    }

    // bidi directions. Neutrals are 'N'.
    private static char Dir(TMP_CharacterInfo ci)
    {
        // Sprites and digits count as L, Arabic-Indic digits too, so a number keeps its order;
        // other characters in the IsRtl blocks are R and Latin letters are L.
        if (ci.elementType == TMP_TextElementType.Sprite) return 'L';
        char c = ci.character;
        if (char.IsDigit(c)) return 'L';
        if (IsRtl(c)) return 'R';
        if (char.IsLetterOrDigit(c)) return 'L';
        return 'N';
    }

    // Simplified bidi ordering over one line of characters. Explicit formatting codes
    // are not handled.
    public static List<int> Order(char[] d, char[] chars)
    {
        // d is rewritten in place; chars must be as long as d.
        int n = d.Length;
        // Separators and signs next to digits take the direction of the number, so a
        // number is not broken by the neutral it contains.
        for (int i = 0; i < n; i++)
        {
            if (d[i] != 'N') continue;
            char c = chars[i];
            if (("%.,:+-$/").IndexOf(c) < 0) continue;
            // Worked cases: '.' in "3.5" and '%' in "50%" become L; '-' in "-5" becomes L; '-' in
            // "5-" and '.' in "x.5" stay N.
            bool digitBefore = i > 0 && char.IsDigit(chars[i - 1]);
            bool digitAfter = i + 1 < n && char.IsDigit(chars[i + 1]);
            if (!digitBefore || !digitAfter && c != '%')
            {
                if (!digitAfter) continue;        // prefix sign with no digit after it
                if (c != '+' && c != '-' && c != '$') continue;
            }
            d[i] = 'L';
        }

        // A run of neutrals becomes L only between two L characters, otherwise R; the
        // ends of the line count as R.
        int s = 0;
        while (s < n)
        {
            if (d[s] != 'N') { s++; continue; }
            int e = s; while (e < n && d[e] == 'N') e++;
            // In "abc def" the space sits between L and L and becomes L; a space between an Arabic
            // and a Latin word becomes R.
            char l = s > 0 ? d[s - 1] : 'R';
            char r = e < n ? d[e] : 'R';
            var runDir = (l == 'L' && r == 'L') ? 'L' : 'R';
            for (int i = s; i < e; i++) d[i] = runDir;
            s = e;
        }

        // Runs are laid out from the end of the line back to its start: an L run keeps
        // its order, an R run is reversed.
        var order = new List<int>(n);
        // Example: dirs R R L L emits 2,3 and then 1,0, so order is [2,3,1,0]; the first entry is
        // drawn at the left edge, so the whole line reads as a right-to-left paragraph.
        int hi = n;
        while (hi > 0)
        {
            int lo = hi - 1;
            while (lo > 0 && d[lo - 1] == d[hi - 1]) lo--;
            if (d[hi - 1] == 'L') { for (int i = lo; i < hi; i++) order.Add(i); }
            else { for (int i = hi - 1; i >= lo; i--) order.Add(i); }
            hi = lo;
        }
        return order;
    }

    // which edge of the text box the line has to stick to once its width is known
    private static bool LeftAligned(HorizontalAlignmentOptions a)
    {
        // Flush and Justified lines count as left-aligned too.
        return a == HorizontalAlignmentOptions.Left || a == HorizontalAlignmentOptions.Flush
            || a == HorizontalAlignmentOptions.Justified;
    }

    // Reorders every line holding right-to-left text and, if asked, moves left-aligned
    // lines to the right edge of the box.
    // Returns whether it had anything to do, so the caller knows whether the vertex
    // data needs rebuilding over what changed just now.
    public static bool Apply(TMP_Text t, bool flipLeft)
    {
        var ti = t.textInfo;
        // Nothing has been laid out yet.
        if (ti == null || ti.characterCount == 0) return false;
        var ch = ti.characterInfo;
        // One pass to decide whether the text has anything of ours in it at all.
        bool any = false;
        for (int i = 0; i < ti.characterCount; i++)
            if (IsRtl(ch[i].character)) { any = true; break; }
        // A text with no right-to-left character returns here without any per-line work.
        if (!any) return false;
        var rect = t.rectTransform.rect;
        var margin = t.margin;
        bool touched = false;
        for (int li = 0; li < ti.lineCount; li++)
        {
            var line = ti.lineInfo[li];
            var idx = new List<int>();
            bool rtl = false;
            // The characterCount bound keeps line ranges from running past the filled character
            // array.
            for (int i = line.firstCharacterIndex; i <= line.lastCharacterIndex && i < ti.characterCount; i++)
            {
                char c = ch[i].character;
                // Skipped characters keep their positions.
                if (c == '\n' || c == '\r' || c == 0x200B || c == 0x00AD) continue; // soft hyphens have no glyph
                idx.Add(i);
                if (IsRtl(c)) rtl = true;
            }
            // Lines without right-to-left text stay as TextMeshPro laid them out.
            if (!rtl || idx.Count == 0) continue;
            // trailing spaces are left out of the reordering
            int m = idx.Count;
            while (m > 0 && ch[idx[m - 1]].character == ' ') m--;
            // The line was only spaces.
            if (m == 0) continue;
            var dirs = new char[m]; var chars = new char[m];
            // Span from the smallest origin to the largest xAdvance of the kept characters;
            // reordered characters are packed from its left end.
            float left = float.MaxValue, right = float.MinValue;
            for (int i = 0; i < m; i++)
            {
                var info = ch[idx[i]];
                dirs[i] = Dir(info); chars[i] = info.character;
                left = Mathf.Min(left, info.origin); right = Mathf.Max(right, info.xAdvance);
            }
            var order = Order(dirs, chars);
            float cur = left, nudge = 0f;
            if (flipLeft && LeftAligned(line.alignment))
            {
                // Example: xMax 400, margin.z 10 and marginRight 0 give boxR 390; with right at
                // 250 the nudge is 140.
                float boxR = rect.xMax - margin.z - line.marginRight;
                if (boxR > right) nudge = boxR - right;
            }
            // Trailing spaces are moved by the same nudge as the rest of the line.
            for (int k = m; k < idx.Count; k++)
            {
                int at = idx[k];
                // Trailing spaces are not reordered, only nudged, so they stay at the line's right
                // end.
                if (nudge != 0f) { Move(ti, ref ch[at], nudge); touched = true; }
            }
            foreach (int o in order)
            {
                int at = idx[o];
                var c = ch[at];
                // Example: with origin 100 and cur 50 the shift is -50, and cur then moves on by
                // the glyph width w.
                float w = c.xAdvance - c.origin;
                float shift = cur + nudge - c.origin;
                cur += w;
                // brackets inside right-to-left text are drawn mirrored
                if (dirs[o] == 'R' && c.isVisible && "()[]{}<>«»".IndexOf(c.character) >= 0)
                { MirrorGlyph(ti, c); touched = true; }
                // The bracket mirroring above runs even when the character needs no shift.
                if (Mathf.Abs(shift) < 0.0001f) continue;
                Move(ti, ref ch[at], shift);
                touched = true;
            }
        }
        return touched;
    }

    // Swaps the quad's UVs left for right. Vertex order is bottom-left, top-left,
    // top-right, bottom-right.
    private static void MirrorGlyph(TMP_TextInfo ti, TMP_CharacterInfo ci)
    {
        // ci is a copy, but only the shared UV array is written.
        var uv = ti.meshInfo[ci.materialReferenceIndex].uvs0;
        int v = ci.vertexIndex;
        // Exchanging bottom-left with bottom-right and top-left with top-right flips the glyph
        // horizontally.
        var bl = uv[v]; uv[v] = uv[v + 3]; uv[v + 3] = bl;
        var tl = uv[v + 1]; uv[v + 1] = uv[v + 2]; uv[v + 2] = tl;
    }

    private static void Move(TMP_TextInfo ti, ref TMP_CharacterInfo ci, float s)
    {
        // Invisible characters such as spaces have no quad; only their stored positions move.
        if (ci.isVisible)
        {
            var vs = ti.meshInfo[ci.materialReferenceIndex].vertices;
            int v = ci.vertexIndex;
            for (int i = 0; i < 4; i++) vs[v + i].x += s;
        }
        // Through ref, the stored array entry is updated along with the quad.
        ci.origin += s; ci.xAdvance += s;
        ci.bottomLeft.x += s; ci.topLeft.x += s; ci.topRight.x += s; ci.bottomRight.x += s;
    }
}
