/*
 * Adds shadow or outline quads to a UIText's characters by printing each char extra times through
 * the UIText and then moving and recolouring the last four vertices of each extra print. SetUIText
 * must be called before IsPrintedChar, PrintedChars or Print, since these read _text. The parsing,
 * colour and size-limit members do nothing, and the width and height checks always return false.
 */
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.UI.Text
{
    /// <summary>
    /// Takes over building the quads of the UIText on the same object: each printed char gets,
    /// before its own quad, one copy in EffectColor moved by EffectDistance (Shadow) or four copies
    /// around it (Outline).
    /// </summary>
    [DisallowMultipleComponent]
    public class UITextEffect : MonoBehaviour, IUITextBuilder
    {
        public enum FontEffect
        {
            None,
            Shadow,
            Outline
        }

        public FontEffect Style = FontEffect.Shadow;
        public Vector2 Distance = new Vector2(1f, 1f);
        public Color32 Color = new Color32(0, 0, 0, 255);
        public Vector2 CharSpacing;
        public int MaxLines = int.MaxValue;

        private UIText _text;

        public void SetUIText(UIText text)
        {
            _text = text;
        }

        public Vector2 Spacing { get { return CharSpacing; } set { CharSpacing = value; } }
        public bool Encoding { get; set; }
        public Vector2 EffectDistance { get { return Distance; } set { Distance = value; } }
        public Color32 EffectColor { get { return Color; } set { Color = value; } }
        public FontEffect EffectStyle { get { return Style; } set { Style = value; } }
        public int MaxLineCount { get { return MaxLines; } set { MaxLines = value; } }

        private int Copies
        {
            // Extra quads per char: Outline 4, Shadow 1, None 0, so MeshesPerChar gives 5, 2 or 1.
            get { return Style == FontEffect.Outline ? 4 : Style == FontEffect.Shadow ? 1 : 0; }
        }

        public void Parse() { }

        public void ChangeStylesColor(Color value) { }

        public bool ChekMaxWidth(float w) { return false; }

        public bool ChekMaxHeight(float h) { return false; }

        public int MeshesPerChar(int index, bool findCloses) { return 1 + Copies; }

        public void SizeLimit() { }

        public bool IsPrintedChar(int index)
        {
            var text = _text.text;
            // Newlines and out-of-range indexes are not printed.
            return index >= 0 && index < text.Length && text[index] != '\n';
        }

        public int PrintedChars()
        {
            // The ellipsis adds three chars before the copies are counted: 10 chars with ellipsis
            // under Shadow give (10 + 3) * 2 = 26.
            var count = _text.IsEllipsis ? _text.text.Length + 3 : _text.text.Length;
            return count * (1 + Copies);
        }

        public Vector2 Print(CharacterInfo chInfo, int index, Vector2 pos, bool isEllipsisis)
        {
            // Each copy reuses pos and discards its result, so only the final real print moves the
            // pen. With Distance (1, 1) the offsets are (1,-1), (-1,-1), (1,1), (-1,1).
            for (var i = 0; i < Copies; i++)
            {
                // Outline copies go to the four diagonal corners; the shadow goes down-right.
                var ofs = new Vector3(i % 2 == 0 ? Distance.x : -Distance.x, i < 2 ? -Distance.y : Distance.y);
                _text.Print(chInfo, index, pos, isEllipsisis);
                var g = _text.geometry;
                // This treats the four vertices appended by the preceding _text.Print as that
                // copy's quad.
                for (var v = g.verts.size - 4; v < g.verts.size; v++)
                {
                    g.verts.buffer[v] += ofs;
                    g.cols.buffer[v] = Color;
                }
            }
            return _text.Print(chInfo, index, pos, isEllipsisis);
        }
    }
}
