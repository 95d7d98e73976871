// Stand-in for TextMeshPro, Unity's text renderer: only the members TaldeTec and its host call.
// Nothing is drawn. Setting text runs a plain layout and then raises TEXT_CHANGED_EVENT, as
// TextMeshPro does after each layout: lines split at '\n' start at the box's left edge plus the
// left margin, each character advances half the font size, each visible one gets a quad.
using System;
using UnityEngine;

namespace TMPro
{
    public enum TMP_TextElementType { Character, Sprite }
    public enum HorizontalAlignmentOptions { Left = 1, Center = 2, Right = 4, Justified = 8, Flush = 16, Geometry = 32 }
    // The horizontal bits of HorizontalAlignmentOptions with a vertical one above them.
    public enum TextAlignmentOptions { TopLeft = 257, Center = 514, Bottom = 1026 }
    [Flags] public enum TMP_VertexDataUpdateFlags { None = 0, Vertices = 1, Uv0 = 2 }

    public class TMP_FontAsset : UnityEngine.Object { }

    public struct TMP_CharacterInfo
    {
        public char character;
        public TMP_TextElementType elementType;
        public float origin, xAdvance;
        public Vector3 bottomLeft, topLeft, topRight, bottomRight;
        public bool isVisible;
        public int materialReferenceIndex, vertexIndex;
    }

    public struct TMP_LineInfo
    {
        public int firstCharacterIndex, lastCharacterIndex;
        public HorizontalAlignmentOptions alignment;
        public float marginRight;
    }

    public struct TMP_MeshInfo
    {
        public Vector3[] vertices;
        public Vector2[] uvs0;
    }

    public class TMP_TextInfo
    {
        public int characterCount, lineCount;
        public TMP_CharacterInfo[] characterInfo;
        public TMP_LineInfo[] lineInfo;
        public TMP_MeshInfo[] meshInfo;
    }

    public class FastAction<A>
    {
        private Action<A> listeners;
        public void Add(Action<A> listener) { listeners += listener; }
        public void Remove(Action<A> listener) { listeners -= listener; }
        public void Call(A arg) { listeners?.Invoke(arg); }
    }

    public static class TMPro_EventManager
    {
        public static readonly FastAction<UnityEngine.Object> TEXT_CHANGED_EVENT = new FastAction<UnityEngine.Object>();
    }

    public class TMP_Text : MonoBehaviour
    {
        private string content;
        public TMP_FontAsset font;
        public float fontSize = 36f;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
        public bool enableWordWrapping = true, raycastTarget = true;
        public Color color = new Color(1f, 1f, 1f, 1f);
        public Vector4 margin;
        public TMP_TextInfo textInfo { get; private set; }
        // What UpdateVertexData was last given since the layout: stands for the push to the mesh.
        public TMP_VertexDataUpdateFlags pushed { get; private set; }
        public RectTransform rectTransform { get { return (RectTransform)transform; } }

        public string text
        {
            get { return content; }
            // Layout and the event run at once when text is set, so textInfo is current right
            // after; TextMeshPro instead marks the text dirty and lays it out later, on its next
            // update or ForceMeshUpdate.
            set { content = value; Layout(); TMPro_EventManager.TEXT_CHANGED_EVENT.Call(this); }
        }

        public void UpdateVertexData(TMP_VertexDataUpdateFlags flags) { pushed = flags; }

        private void Layout()
        {
            string s = content ?? "";
            // Lines break only at '\n': enableWordWrapping and the box width are not used, unlike
            // TextMeshPro, which wraps at the box edge.
            var lines = s.Split('\n');
            var mesh = new TMP_MeshInfo { vertices = new Vector3[4 * s.Length], uvs0 = new Vector2[4 * s.Length] };
            var info = new TMP_TextInfo
            {
                characterCount = s.Length, characterInfo = new TMP_CharacterInfo[s.Length],
                lineCount = lines.Length, lineInfo = new TMP_LineInfo[lines.Length], meshInfo = new[] { mesh },
            };
            // Every line starts at the left edge whatever the alignment, while TextMeshPro places
            // centered and right-aligned lines by that alignment.
            float advance = fontSize / 2f, start = rectTransform.rect.x + margin.x;
            int first = 0;
            for (int l = 0; l < lines.Length; l++)
            {
                // Every line but the last holds its '\n'.
                int last = first + lines[l].Length - (l + 1 < lines.Length ? 0 : 1);
                info.lineInfo[l] = new TMP_LineInfo
                {
                    firstCharacterIndex = first, lastCharacterIndex = last,
                    alignment = (HorizontalAlignmentOptions)((int)alignment & 0xFF),
                };
                float top = -l * fontSize, bottom = top - fontSize;
                for (int i = first; i <= last; i++)
                {
                    float x = start + (i - first) * advance;
                    var c = new TMP_CharacterInfo
                    {
                        character = s[i], origin = x, xAdvance = x + advance, isVisible = !char.IsWhiteSpace(s[i]), vertexIndex = 4 * i,
                        bottomLeft = new Vector3(x, bottom, 0f), topLeft = new Vector3(x, top, 0f),
                        topRight = new Vector3(x + advance, top, 0f), bottomRight = new Vector3(x + advance, bottom, 0f),
                    };
                    info.characterInfo[i] = c;
                    if (!c.isVisible) continue;
                    new[] { c.bottomLeft, c.topLeft, c.topRight, c.bottomRight }.CopyTo(mesh.vertices, 4 * i);
                    new[] { new Vector2(0f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(1f, 0f) }.CopyTo(mesh.uvs0, 4 * i);
                }
                first = last + 1;
            }
            textInfo = info;
            pushed = TMP_VertexDataUpdateFlags.None;
        }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
