using UnityEngine;

namespace Assets.Views.NGUI.Extensions.UI.Text
{
    /// <summary>
    /// Builds the quads of a UIText: the label itself, or the effect component on it that adds a
    /// shadow or outline copy of each char.
    /// </summary>
    public interface IUITextBuilder
    {
        Vector2 Spacing { get; set; }
        bool Encoding { get; set; }
        Vector2 EffectDistance { get; set; }
        Color32 EffectColor { get; set; }
        UITextEffect.FontEffect EffectStyle { get; set; }
        int MaxLineCount { get; set; }
        void Parse();
        void ChangeStylesColor(Color value);
        bool ChekMaxWidth(float w);
        bool ChekMaxHeight(float h);
        int MeshesPerChar(int index, bool findCloses);
        void SizeLimit();
        bool IsPrintedChar(int index);
        int PrintedChars();
        Vector2 Print(CharacterInfo chInfo, int index, Vector2 pos, bool isEllipsisis);
    }
}
