/*
 * Lays out and renders text with a Unity dynamic font as one textured quad per glyph, written
 * straight into the widget's geometry buffers. Static state is shared by every instance: the set
 * of characters seen in any text, the request string built from them, the size-normalized fonts,
 * and the list of live labels. When the font texture is rebuilt, the UVs of every live label are
 * rewritten. For one label, setting text runs Parse, Reserve, RegisterSymbols, RequestSymbols and
 * WrapText, in that order. WrapText stores the break indices, and BuildMesh, called from OnFill,
 * reads them to emit quads, attach an ellipsis, resize the rect and align the lines. Per-character
 * rules such as mesh count, spacing and limits come from IText, which is either this widget or a
 * UITextEffect. The caret and selection helpers read the finished vertex buffer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Assets.Views.Base.Common.Misc.Managing;
using UnityEngine;
using Object = UnityEngine.Object;
using Assets.Views.Common.Utils;

namespace Assets.Views.NGUI.Extensions.UI.Text
{
    [AddComponentMenu("NGUI/UI/UI Text")]
    [ExecuteInEditMode]
    [DisallowMultipleComponent]
    public class UIText : UIWidget, IUITextBuilder
    {
        /// <summary>
        /// One printed row as BuildMesh records it. The vertex range [StartVrtx, EndVrtx) and the
        /// character range [StartChar, EndChar) tell AlignLine which quads to shift and which
        /// characters to count when justifying.
        /// </summary>
        private struct Line
        {
            public float Width;
            public int StartVrtx, EndVrtx;
            public int StartChar, EndChar;

            public Line( float width, int startVert, int endVert, int startChar, int endChar )
            {
                Width = width;
                StartVrtx = startVert;
                EndVrtx = endVert;
                StartChar = startChar;
                EndChar = endChar;
            }
        }

        /// <summary>
        /// Keys for every character registered by any label. A BMP character is stored as its own
        /// code. A surrogate pair is stored as (low &lt;&lt; 16) ^ high, which RequestSymbols
        /// splits apart again with a char cast and a &gt;&gt; 16.
        /// </summary>
        private static readonly HashSet<int> _symbols = new HashSet<int>();
        private static readonly HashSet<char> _cantStartLine;
        private static readonly HashSet<char> _cantEndLine;
        /// <summary>
        /// The request string sent to fonts. It is rebuilt only when its length no longer equals
        /// _symbolsCount, which counts two per surrogate pair so that it matches the string length.
        /// </summary>
        private static string _requestedSymbols = null;
        /// <summary>
        /// _fontChanged is set by OnFontChanged while a request is running, so the request loop can
        /// restart. _reqSymCall stops OnFontChanged from starting a nested request during that
        /// loop.
        /// </summary>
        private static bool _fontChanged;
        private static bool _reqSymCall;
        private static int _symbolsCount;
        /// <summary>
        /// Fonts that have already received the current _requestedSymbols string. The set is
        /// cleared whenever the string is rebuilt.
        /// </summary>
        private static readonly HashSet<Font> _requestedFonts = new HashSet<Font>();

        /// <summary>
        /// Scratch lists shared by all instances. _wordSizes is filled by FitShrinkedSkale and
        /// _lines by BuildMesh, and each is cleared before use.
        /// </summary>
        private static readonly List<float>    _wordSizes;
        private static readonly List<Line>     _lines;
        private static readonly List<UIText>   _labelsList;
        /// <summary>
        /// Glyph sizes requested from the font. FitFontSize picks one of them for metrics, and the
        /// quads are then scaled by _fontScale.
        /// </summary>
        private static readonly int[]          _fontSizes   = {20, 30, 42};
        private static readonly StringBuilder  _sb          = new StringBuilder();
        /// <summary>
        /// Caret positions from the most recent GetCharacterIndexAtPosition call on any label, one
        /// per caret index, from before the first character to after the last.
        /// </summary>
        private static List<Vector2> _caretPoints;

        /// <summary>
        /// Maps a font name to the first Font instance seen with that name, so labels that use
        /// same-named fonts share one atlas and one request state.
        /// </summary>
        private static readonly Dictionary<string, Font> _fonts = new Dictionary<string, Font>();

        public enum Alignment
        {
            Automatic,
            Left,
            Center,
            Right,
            Justified
        }

        public enum Overflow
        {
            ShrinkContent,
            ClampContent,
            ResizeFreely,
            ResizeHeight
        }

        #region Fields

        [HideInInspector, SerializeField]
        public Font mFont;
        [SerializeField][HideInInspector]
        private bool mEllipsis;
        [SerializeField, HideInInspector]
        private int mFontSize = 16;
        [SerializeField, HideInInspector]
        private string mText = string.Empty;
        [SerializeField, HideInInspector]
        private Alignment mAlignment = Alignment.Automatic;
        [SerializeField, HideInInspector]
        private Overflow mOverflow = Overflow.ClampContent;
        public IUITextBuilder IText;

        /// <summary>
        /// Break indices produced by WrapText. A break on a space drops that space. At any other
        /// index the character starts the next line. text.Length is appended at the end, and it
        /// marks the close of the last line.
        /// </summary>
        private readonly List<int> _newLinesIndexs = new List<int>();

        private UITextEffect _textEffect;

        private Vector2 _printSize;
        private int _fittedFontSize; // Quality font size. (You can scale font only. it will be distorted)
        /// <summary>
        /// Characters before this index are printed. WrapText lowers it when the rect runs out of
        /// lines.
        /// </summary>
        private int _lastPrintedIndex;
        /// <summary>
        /// Index of the first vertex that belongs to the ellipsis dots, or int.MaxValue when there
        /// is no ellipsis. UpdateTextsUVs stops the normal walk at this index.
        /// </summary>
        private int _ellipsisVert = int.MaxValue;
        /// <summary>
        /// Ratio of mFontSize to _fittedFontSize. It converts glyph metrics taken at the atlas size
        /// into widget units.
        /// </summary>
        private float _fontScale;
        /// <summary>
        /// Extra factor below 1 chosen by FitShrinkedSkale in ShrinkContent mode, and 1 in other
        /// modes.
        /// </summary>
        private float _shrinkedScale;

        private Color32 color32;

        #endregion

        #region IUITextBuilder

        /// <summary>
        /// Defaults used when IText is this widget: zero spacing, no encoding, no width, height or
        /// line limits, one quad per character, and no parsing or style coloring. UITextEffect
        /// supplies its own values.
        /// </summary>
        Vector2 IUITextBuilder.Spacing { get; set; }
        bool IUITextBuilder.Encoding { get; set; }
        Vector2 IUITextBuilder.EffectDistance { get; set; }
        Color32 IUITextBuilder.EffectColor { get; set; }
        UITextEffect.FontEffect IUITextBuilder.EffectStyle { get; set; }
        int IUITextBuilder.MaxLineCount { get { return int.MaxValue; } set { } }
        void IUITextBuilder.Parse(){ }
        void IUITextBuilder.ChangeStylesColor( Color value ){ }
        bool IUITextBuilder.ChekMaxWidth( float w ) { return false; }
        bool IUITextBuilder.ChekMaxHeight( float h ) { return false; }
        int IUITextBuilder.MeshesPerChar( int index, bool findCloses ) { return 1; }
        void IUITextBuilder.SizeLimit(){}

        /// <summary>
        /// Newlines and indexes outside the text have no quad. Every other index counts as printed,
        /// including spaces.
        /// </summary>
        bool IUITextBuilder.IsPrintedChar(int index)
        {
            if( index < 0 || index >= text.Length || text[index] == '\n' ) return false;
            return true;
        }

        /// <summary>
        /// Vertex buffers are sized from this value, one slot per character plus three for the
        /// ellipsis dots. Newlines are counted even though they emit no quad.
        /// </summary>
        int IUITextBuilder.PrintedChars()
        {
            return !IsEllipsis ? mText.Length : mText.Length + 3;
        }

        #endregion

        #region Properties

        /// <summary>
        /// With IText set to this widget, the line count is fixed at int.MaxValue, so the getter
        /// returns true and the setter has no effect. Only an effect component can store the limit.
        /// </summary>
        public bool multiLine
        {
            get
            {
                return IText.MaxLineCount > 1;
            }
            set
            {
                IText.MaxLineCount = !value ? 1 : int.MaxValue;
            }
        }

        #endregion

        #region Static

        /// <summary>
        /// Adds each character of the text to the shared symbol set and grows _symbolsCount by the
        /// number of chars the new entries will add to the request string. A surrogate that is not
        /// part of a valid pair is skipped.
        /// </summary>
        private static void RegisterSymbols( string text )
        {
            for ( int i = 0; i < text.Length; i++ )
            {
                char cr = text[i];
                if ( char.IsHighSurrogate( cr ) || char.IsLowSurrogate( cr ) )
                {
                    if ( i < text.Length - 1 )
                    {
                        char rd = text[i + 1];
                        if ( char.IsSurrogatePair( cr, rd ) )
                        {
                            i++;
                            // For example, U+1F600 arrives as 0xD83D then 0xDE00, giving key
                            // 0xDE00D83D. The shift can make the key negative, but the char casts
                            // in RequestSymbols still recover both halves.
                            var channel = (rd << 16);
                            var regi = (channel) ^ cr;
                            if ( _symbols.Add( regi ) )
                            {
                                _symbolsCount += 1;
                                _symbolsCount += 1;
                            }
                        }
                    }
                }
                else
                {
                    if ( _symbols.Add( cr ) ) _symbolsCount += 1;
                }
            }
        }

        /// <summary>
        /// A null font is returned unchanged. Otherwise the first font registered under this name
        /// wins, and later instances with the same name resolve to it.
        /// </summary>
        private static Font GetFont( Font fnt )
        {
            if( !fnt ) return fnt;
            Font rfont;
            if ( !_fonts.TryGetValue( fnt.name, out rfont ) )
            {
                rfont = fnt;
                _fonts.Add( fnt.name, fnt );
            }
            return rfont;
        }

        /// <summary>
        /// Makes sure the font has every registered symbol at each size in _fontSizes. If any
        /// request rebuilt the texture, or the call was forced, it then refreshes the UVs of the
        /// labels for every registered font.
        /// </summary>
        private static void RequestSymbols( Font font, bool force = false )
        {
            int keySymbol;
            // The request string is rebuilt only when new symbols have been added since the last
            // build. Otherwise a font that already got the current string is only queried again
            // when force is set.
            if( _requestedSymbols == null || _requestedSymbols.Length != _symbolsCount)
            {
                // Capacity is set to the number of keys, which is at most the string length,
                // because a pair adds two chars.
                _sb.Length = 0;
                _sb.Capacity = _symbols.Count;
                foreach ( var s in _symbols )
                {
                    keySymbol = s;
                    char ch = (char)keySymbol;
                    if ( !char.IsHighSurrogate( ch ) && !char.IsLowSurrogate( ch ) )
                    {
                        _sb.Append( ch );
                    }
                    else
                    {
                        // The low 16 bits held the high surrogate and the upper bits the low one.
                        // The upper bits are appended second so the pair keeps its original order.
                        char ch1 = (char) (keySymbol >> 16);
                        if ( char.IsSurrogatePair( ch, ch1 ) )
                        {
                            _sb.Append( ch );
                            _sb.Append( ch1 );
                        }
                    }
                }
                _requestedSymbols = _sb.ToString();
                // Every font must receive the new string, so fonts that got the old string are
                // forgotten.
                _requestedFonts.Clear();
            }
            else if(!force && _requestedFonts.Contains( font )) return;

            bool tmpChanged = false;
            int iter = 0;
            // A texture rebuild during one size's request can drop glyphs requested earlier at the
            // other sizes, so the loop restarts from the first size until a full pass finishes
            // without a rebuild.
            do
            {
                _fontChanged = false;
                // iter is checked before it is incremented, so up to _fontSizes.Length + 1 passes
                // are tried, which is four with the current table. The next attempt throws.
                if(iter++ > _fontSizes.Length) throw new InvalidOperationException("Infinite font characters request!");
                _reqSymCall = true;
                foreach ( int t in _fontSizes )
                {
                    font.RequestCharactersInTexture( _requestedSymbols, t, FontStyle.Normal );
                    tmpChanged |= _fontChanged;
                    if(_fontChanged) break;
                }
            } while ( _fontChanged );
            _reqSymCall = false;
            _requestedFonts.Add( font );
            // Rebuilt atlases move glyph UV rectangles, so the quads already built by each label
            // get new UVs without their positions being recomputed.
            if ( tmpChanged || force )
            {
                foreach ( var val in _fonts ) UpdateTextsUVs( val.Value );
            }
        }

        /// <summary>
        /// Handler for Unity's Font.textureRebuilt. A rebuild outside our own request forces a full
        /// re-request for that font, which also refreshes the UVs. The flag tells a running request
        /// loop to restart.
        /// </summary>
        private static void OnFontChanged( Font font )
        {
            if( !_reqSymCall ) RequestSymbols( font, true );
            _fontChanged = true;
        }

        /// <summary>
        /// Writes the four UVs of one quad in Print's corner order: top-left, bottom-left,
        /// bottom-right, top-right. A flipped glyph is stored rotated in the atlas, so its corners
        /// are permuted.
        /// </summary>
        private static void SetQuadUVs( Vector2[] uvs, int index, CharacterInfo info )
        {
            var r = info.uv;
            if ( info.flipped )
            {
                uvs[index] = new Vector2( r.xMax, r.yMin );
                uvs[index + 1] = new Vector2( r.xMin, r.yMin );
                uvs[index + 2] = new Vector2( r.xMin, r.yMax );
                uvs[index + 3] = new Vector2( r.xMax, r.yMax );
            }
            else
            {
                uvs[index] = new Vector2( r.xMin, r.yMax );
                uvs[index + 1] = new Vector2( r.xMin, r.yMin );
                uvs[index + 2] = new Vector2( r.xMax, r.yMin );
                uvs[index + 3] = new Vector2( r.xMax, r.yMax );
            }
        }

        /// <summary>
        /// For each live label on this font, walks the printed characters in the order BuildMesh
        /// printed them and overwrites only UVs, four per mesh, up to the first ellipsis vertex.
        /// The dot quads are then refilled and the result is pushed to the draw call.
        /// </summary>
        private static void UpdateTextsUVs(Font targetFont)
        {
            foreach ( var label in _labelsList )
            {
                if(label == null || label.Font != targetFont || label.geometry.uvs.buffer == null) continue;

                var count = 0;
                for ( var a = 0; a < label._lastPrintedIndex && count < label._ellipsisVert; a++ )
                {
                    CharacterInfo symInfo;
                    var c = label.text[a];
                    // A space at a break index was dropped by BuildMesh and owns no quad, so it
                    // must not consume UV slots here.
                    if( label._newLinesIndexs.Contains(a) && c == ' ') continue;
                    if ( !label.GetCharacterInfo( c, out symInfo ) ) continue;

                    for ( int i2 = label.IText.MeshesPerChar(a, false), k = 0; k < i2; k++ )
                    {
                        float left, right, bottom, top;
                        Vector2 vec;
                        var uvs = label.geometry.uvs.buffer;
                        if ( symInfo.flipped )
                        {
                            left = symInfo.uv.xMin;
                            right = symInfo.uv.xMax;
                            top = symInfo.uv.yMax;
                            bottom = symInfo.uv.yMin;
                            vec.x = right;
                            vec.y = bottom;
                            uvs[count++] = vec;
                            vec.x = left;
                            vec.y = bottom;
                            uvs[count++] = vec;
                            vec.x = left;
                            vec.y = top;
                            uvs[count++] = vec;
                            vec.x = right;
                            vec.y = top;
                            uvs[count++] = vec;
                        }
                        else
                        {
                            left = symInfo.uv.xMin;
                            right = symInfo.uv.xMax;
                            bottom = symInfo.uv.yMin;
                            top = symInfo.uv.yMax;
                            vec.x = left;
                            vec.y = top;
                            uvs[count++] = vec;
                            vec.x = left;
                            vec.y = bottom;
                            uvs[count++] = vec;
                            vec.x = right;
                            vec.y = bottom;
                            uvs[count++] = vec;
                            vec.x = right;
                            vec.y = top;
                            uvs[count++] = vec;
                        }
                    }
                }
                CharacterInfo dotInfo;
                // Every whole quad from _ellipsisVert to the end of the buffer gets the dot
                // glyph's UVs. This includes quads of characters that the ellipsis replaced.
                if ( label._ellipsisVert < label.geometry.uvs.size && label.GetCharacterInfo( '.', out dotInfo ) )
                {
                    for ( var v = label._ellipsisVert; v + 4 <= label.geometry.uvs.size; v += 4 ) SetQuadUVs( label.geometry.uvs.buffer, v, dotInfo );
                }
                // Sends the new UVs to the existing draw call without calling OnFill again.
                label.UpdateDrawCallUVDirectly();
            }
        }

        #endregion

        /// <summary>
        /// Effective glyph height after shrinking. For example, mFontSize 16 with shrink 0.5 gives
        /// 8. ShrinkedFontScale turns atlas metrics into units: a fitted size of 20 gives 0.8 * 0.5
        /// = 0.4.
        /// </summary>
        public float ShrinkedFontSize { get { return _shrinkedScale * mFontSize; } }
        public float ShrinkedFontScale { get { return _shrinkedScale * _fontScale; } }

        public Alignment alignment { get { return mAlignment; } set { if(value == mAlignment) return; mAlignment = value; MarkAsChanged(); } }
        /// <summary>
        /// Justified text never gets an ellipsis. The setter reallocates because PrintedChars adds
        /// three slots when the ellipsis is enabled.
        /// </summary>
        public bool IsEllipsis { get { return mEllipsis && alignment != Alignment.Justified; } set { if( value == mEllipsis ) return; mEllipsis = value; Reserve(); MarkAsChanged(); } }

        /// <summary>
        /// Styles owned by the effect component are recolored together with the base color.
        /// </summary>
        public override Color color
        {
            get { return mColor; }
            set
            {
                if ( mColor != value )
                {
                    base.color = value;
                    IText.ChangeStylesColor( value );
                }
            }
        }

        public override float alpha
        {
            get { return base.alpha; }
            set
            {
                if ( mColor.a != value )
                {
                    base.alpha = value;
                    IText.ChangeStylesColor( color );
                }
            }
        }

        /// <summary>
        /// The value is routed through GetFont so same-named fonts share state. The symbols are
        /// requested before rewrapping because wrapping reads glyph advances.
        /// </summary>
        public Font Font { get { return mFont; } set { if ( value == mFont ) return; mFont = GetFont( value ); if ( mFont ) { RequestSymbols( mFont ); WrapText(); } MarkAsChanged(); } }

        /// <summary>
        /// Assigning text wraps and resizes but does not build the mesh. The mesh is built later
        /// from OnFill.
        /// </summary>
        public string text
        {
            get
            {
                return mText;
            }
            set
            {
                SetAndBuildText(value, false);
            }
        }

        public int fontSize
        {
            get
            {
                return mFontSize;
            }
            // Order matters: FitFontSize picks the atlas size and scale, WrapText measures with
            // them, and FitRect uses the new print size.
            set
            {
                if ( value == mFontSize ) return;
                mFontSize = value;
                FitFontSize();
                WrapText();
                FitRect();
                MarkAsChanged();
            }
        }

        public override Material material
        {
            get { return Font == null ? null : Font.material; }
        }

        public Overflow overflowMethod
        {
            get
            {
                return mOverflow;
            }
            set
            {
                if ( value == mOverflow ) return;
                mOverflow = value;
                MarkAsChanged();
            }
        }

        /// <summary>
        /// The setter only grows each component. WrapText and BuildMesh reset the field directly,
        /// and each added line then widens or heightens it.
        /// </summary>
        private Vector2 printSize
        {
            get
            {
                return _printSize;
            }
            set
            {
                if (value.x > _printSize.x) _printSize.x = value.x;
                if (value.y > _printSize.y) _printSize.y = value.y;
            }
        }

        /// <summary>
        /// A string equal to the current text is ignored.
        /// </summary>
        public void SetAndBuildText( string txt, bool build = true )
        {
            if ( mText == txt ) return;
            // A null or empty value becomes a zero-width space, so later steps always have at
            // least one character to wrap and measure.
            mText = string.IsNullOrEmpty( txt ) ? "\u200B" : txt;
            IText.Parse();
            // Reserve sizes the buffers from IText.PrintedChars, so it runs after the text and
            // parse data are updated.
            Reserve();
            RegisterSymbols( mText );
            // Symbols are registered and requested before WrapText, because GetCharacterInfo needs
            // the glyphs in the atlas to return real advances.
            RequestSymbols( Font );
            WrapText();
            if ( build ) BuildMesh();
            else FitRect();
            MarkAsChanged();
        }

        public void RemoveEffectComponent()
        {
            _textEffect = null;
            UpdateEffectComponent();
            MarkAsChanged();
        }

        public void AddEffectComponent()
        {
            // Existing components are reused. The effect is wired in as IText before Parse so that
            // the effect does the parsing.
            _textEffect = gameObject.GetOrAddComponent<UITextEffect>();
            UpdateEffectComponent();
            IText.Parse();
            MarkAsChanged();
        }

        #region Main

        public UIText()
        {
            IText = this;
            _fontScale = 1f;
            _shrinkedScale = 1f;
        }

        /// <summary>
        /// Field initializers run first, so _symbols and _fonts already exist here. _fonts is
        /// replaced by a new empty dictionary.
        /// </summary>
        static UIText()
        {
            _wordSizes = new List<float>();
            _lines = new List<Line>();

            _requestedSymbols = null;
            _labelsList = new List<UIText>();
            _fonts = new Dictionary<string, Font>();
            // The static subscription is made once per domain load, not per instance.
            Font.textureRebuilt += OnFontChanged;
            // The dot is pre-registered for the ellipsis, and U+FFFD is pre-registered as well.
            // The count of 2 matches the two BMP entries.
            _symbols.Add( '.' );
            _symbols.Add( '\uFFFD' );
            _symbolsCount = 2;

            // CheckEndStartChars uses these tables for Eastern wrapping. A break is moved back
            // while the character at the break is in _cantStartLine or the character before it is
            // in _cantEndLine.
            _cantStartLine = new HashSet<char>( new[]{ '!', '%', ')', '.', ':', ';', '>', '?', ']', '}', '°',
                '·', 'ˇ', 'ˉ', '―', '’', '”', '„', '‟', '›', '℃', '、', '。', 
                '〃', '〆', '〈', '《', '「', '『', '〕', '〗', '〞', '︵', '︹', '︽', '︿', '﹃', 
                '﹘', '﹚', '﹜', '！', '＂', '％', '＇', '）', '，', '．', '：', '；', '？', '］', '｀', '｜', '｝', '～', '¢', '–', 
                '—', '•', '‥', '‧', '†', '╴', '︰', '︱', '︲', '︳', '︷', '︻', '﹁', '﹏', '﹐', '﹑', '﹒', '\uFE53', 
                '﹔', '﹕', '﹖', '､', 'ヽ', 'ヾ', 'ー', 'ァ', 'ィ', 'ゥ', 'ェ', 'ォ', 'ッ', 'ャ', 'ュ', 'ョ', 
                'ヮ', 'ヵ', 'ヶ', 'ぁ', 'ぃ', 'ぅ', 'ぇ', 'ぉ', 'っ', 'ゃ', 'ゅ', 'ょ', 'ゎ', 'ゕ', 'ゖ', 'ㇰ', 
                'ㇱ', 'ㇲ', 'ㇳ', 'ㇴ', 'ㇵ', 'ㇶ', 'ㇷ', 'ㇸ', 'ㇹ', 'ㇺ', 'ㇻ', 'ㇼ', 'ㇽ', 'ㇾ', 'ㇿ', '々', 
                '〻', '‼', '⁇', '⁈', '⁉', '‐', '゠', '〜', '・', '‡', '」', '〉', '》', '』', '】', '〙', '〟', '｠',
                '»', '¨', '∶', '‖' } );
            _cantEndLine = new HashSet<char>( new[]{ '$', '(', '£', '¥', '‘', '“', '々', '〇', '〉', '》', '」', '〔', '〖', '〝', '﹗', 
                '﹙', '﹛', '￡', '‵', '︴', '︶', '︸', '︺', '︼', '︾', '﹀', '﹂', '〘', '｟', '«', '．', '\\', '…', '‥',
                '〳', '〴', '〵', '{', '[', '$', '(', '£', '¥', '‘', '“', '々', '〇', '〈', '《', '「', '『', '【', '〔', '［', '＄', '（', '［', '｛', 
                '｠', '£', '￥', '￦', '#', '*', '·' } );
        }

        #endregion

        #region Unity Methods
        
        /// <summary>
        /// After deserialization, the cached font is restored, the atlas size is fitted, IText is
        /// rewired and the text's symbols are registered. Size limits and parsing come before
        /// Reserve because Reserve reads the printed character count.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            
            _textEffect = GetComponent<UITextEffect>();
            mFont = GetFont( Font );
            FitFontSize();
            UpdateEffectComponent();
            RegisterSymbols( mText );

            IText.SizeLimit();
            IText.Parse();
            Reserve();
            if ( Font ) RequestSymbols( Font );
        }

        protected override void OnStart()
        {
            base.OnStart();
            WrapText();
            FitRect();
        }

        /// <summary>
        /// Joining _labelsList lets atlas rebuilds reach this label, and subscribing to
        /// OnSizeChanged rewraps the text whenever the widget is resized.
        /// </summary>
        protected override void OnInit()
        {
            base.OnInit();
            _labelsList.Add( this );
            OnSizeChanged += WrapText;
        }
        
        /// <summary>
        /// The label is removed from the shared list and unsubscribed before base teardown, so
        /// atlas callbacks skip it while it is disabled.
        /// </summary>
        protected override void OnDisable()
        {
            _labelsList.Remove(this);
            OnSizeChanged -= WrapText;
            base.OnDisable();
        }

        #endregion
        
        #region Update
        
        /// <summary>
        /// The lists passed in are not used. BuildMesh writes straight into geometry's buffers and
        /// sets their sizes.
        /// </summary>
        public override void OnFill( BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols )
        {
            BuildMesh();
        }

        /// <summary>
        /// Measures the text against the rect and fills _newLinesIndexs and _lastPrintedIndex for
        /// BuildMesh. Breaks are made at explicit newlines, at the last space or hyphen for Western
        /// text, or at any allowed character for Eastern text. The pass stops when no more lines
        /// fit.
        /// </summary>
        public void WrapText() //Find and mark new line chars
        {
            FitShrinkedSkale();
            _newLinesIndexs.Clear();
            _printSize = Vector3.zero;
            // Starts at three quarters of a line so the first row sits below the top edge. Only
            // pos.x takes part in the fitting; pos.y only advances.
            var pos = new Vector2( 0f, ShrinkedFontSize * 0.75f );
            var lastSpace = int.MaxValue;
            var rectSize = GetRectSize();
            var lastX = 0f;
            _lastPrintedIndex = 0;
            var a = 0;
            for ( ; a < text.Length; a++ )
            {
                var ch = text[a];
                // An explicit newline becomes a break when another line fits. Otherwise everything
                // from here on is left out.
                if ( ch == '\n' )
                {
                    if ( HasSpaceForNewLine( rectSize, _newLinesIndexs.Count ) )
                    {
                        pos = AddLineFake( pos, a );
                        continue;
                    }
                    break;
                }
                // Records the width before the space and its index as the fallback break point for
                // word wrapping.
                if ( ch == ' ' )
                {
                    lastX = pos.x;
                    lastSpace = a;
                }
                if( !IText.IsPrintedChar(a) ) continue;

                CharacterInfo characterInfo;
                if ( !GetCharacterInfo( ch, out characterInfo ) ) continue;
                float printCharSpaceWidth = characterInfo.advance * ShrinkedFontScale;
                // A single glyph wider than the rect cannot be placed. Returning leaves
                // _lastPrintedIndex at 0, so BuildMesh prints nothing.
                if ( printCharSpaceWidth > rectSize.x )
                {
                    return;
                }
                float printedTotal = printCharSpaceWidth + pos.x;
                if ( HasSpaceForChar( printedTotal, rectSize ) )
                {
                    // After a hyphen that fits, the next character becomes a break candidate, so
                    // hyphenated words can split after the dash.
                    if ( ch == '-' )
                    {
                        lastX = pos.x;
                        lastSpace = a + 1;
                    }
                    pos.x = printedTotal;
                    continue;
                }
                if ( HasSpaceForNewLine( rectSize, _newLinesIndexs.Count ) )
                {
                    var lastChar = a;
                    // Both helpers rewind a, so the loop's increment resumes at the first
                    // character of the new line, and that character is measured again from x = 0.
                    int fakeLineChar = IsEastern( a ) ? CheckEndStartChars( ref a ) : GetNewLineIndex( lastX, ref pos, ref lastSpace, ref a );
                    if ( _newLinesIndexs.Contains( fakeLineChar ) ) //already contains? Step back before start conflict line chars
                    {
                        fakeLineChar = lastChar;
                        a = lastChar = lastChar - 1;
                    }
                    pos = AddLineFake( pos, fakeLineChar );
                    continue;
                }
                break;
            }
            // The final fake line at text.Length adds the height of the last row to the print
            // size.
            _lastPrintedIndex = a;
            AddLineFake( pos, text.Length );
        }

        /// <summary>
        /// Emits quads for the characters before _lastPrintedIndex, closing a Line at each break
        /// index, then adds the ellipsis, resizes the rect and aligns. It needs WrapText to have
        /// run with the current text and size.
        /// </summary>
        private void BuildMesh()
        {
            // In ClampContent mode, a widget shorter than one font size gets no quads printed.
            if( mHeight < fontSize && mOverflow == Overflow.ClampContent) return;
            color32 = mColor;
            // The widget's final alpha is baked into the vertex color once for all quads.
            color32.a = (byte)( color32.a * finalAlpha );
            _lines.Clear();
            var startChar = 0;
            var startVert = 0;
            var linesCount = 0;
            _printSize = Vector3.zero;
            var pos = new Vector2( 0f, ShrinkedFontSize * 0.75f );
            for ( var a = 0; a < _lastPrintedIndex; a++ )
            {
                var ch = text[a];
                // The line is closed before this character. A space at the break is the one that
                // caused the wrap and is not drawn.
                if ( _newLinesIndexs.Contains(a) )
                {
                    pos = AddLine( pos, a, ref startChar, ref startVert, ref linesCount );
                    if( ch == ' ' ) continue;
                }
                if( !IText.IsPrintedChar(a) ) continue;

                CharacterInfo characterInfo;
                if ( GetCharacterInfo( ch, out characterInfo ) )
                {
                    pos = IText.Print( characterInfo, a, pos, false );
                }
            }
            // The ellipsis is placed after the last printed glyph, before the final line is
            // closed, so its quads fall within that line's vertex range.
            pos = AttachEllipsis( pos, _lastPrintedIndex );
            AddLine( pos, _lastPrintedIndex, ref startChar, ref startVert, ref linesCount );
            // FitRect may change mWidth or mHeight, and AlignLines uses them, so FitRect must come
            // first.
            FitRect();
            AlignLines();
        }

        /// <summary>
        /// When text was cut off, draws three dots at the end of the last line. Trailing characters
        /// are dropped until the dots fit, and the dots reuse their quads; extra dots are appended
        /// with Print. Returns the pen position after the dots.
        /// </summary>
        private Vector2 AttachEllipsis( Vector2 pos, int charIndex )
        {
            _ellipsisVert = int.MaxValue;
            if( !IsEllipsis || text.Length == charIndex) return pos;

            var rectSize = GetRectSize();
            var verts = geometry.verts;
            CharacterInfo characterInfo;
            if ( !GetCharacterInfo( '.', out characterInfo ) ) return pos;
            var ldotSpace = characterInfo.advance * ShrinkedFontScale * 3;
            if ( mWidth < ldotSpace ) return pos;
            var counter = 0;
            // Each step drops one more character. pos.x moves to the top-right x of the quad
            // before the dropped range, which is the right edge of the last character kept.
            while ( !HasSpaceForChar( pos.x + ldotSpace, rectSize ) )
            {
                counter += 4 * IText.MeshesPerChar( charIndex -= 1, true );
                var i = verts.size - counter - 1;
                pos.x = i >= 0 ? verts[i].x : 0f;
            }
            // The first replaced vertex. UpdateTextsUVs gives every quad from here on the dot's
            // UVs.
            _ellipsisVert = verts.size - counter;
            // Leaves a gap of a quarter of the dot's advance between the kept text and the dots.
            pos.x += characterInfo.advance * ShrinkedFontScale / 4;
            for ( var i = 3; i > 0; i-- )
            {
                if ( counter > 0 ) //replace verticies
                {
                    // Each mesh of the replaced character keeps its offset from that character's
                    // last mesh, so offsets added by effects carry over to the dot.
                    var meshes = 4 * IText.MeshesPerChar( charIndex++, true );
                    var preVert = verts[verts.size - counter + meshes - 4];
                    for ( var j = 0; j < meshes; j+=4 )
                    {
                        int index = verts.size - counter;
                        var ofset = verts[index] - preVert;
                        ConvertChar( characterInfo, index, pos, ofset );
                        counter -= 4;
                    }
                    pos.x += characterInfo.advance * ShrinkedFontScale;
                }
                else //Print ellipsis
                {
                    // Once no replaced quads are left, the remaining dots are appended as new
                    // quads.
                    pos = IText.Print( characterInfo, charIndex, pos, true );
                }
            }

            return pos;
        }

        /// <summary>
        /// Appends one quad for the glyph at pos: UVs, color and vertices are written at the
        /// current buffer size, the three list sizes grow by four, and the pen moves right by the
        /// scaled advance. The return value is the new pen position.
        /// </summary>
        public Vector2 Print( CharacterInfo chInfo, int index, Vector2 pos, bool isEllipsisis )
        {
            CheckBufferSize();
            var uvs = geometry.uvs.buffer;
            var cols = geometry.cols.buffer;
            var verts = geometry.verts.buffer;
            // All three lists are kept at the same size, so the uv size is used as the shared
            // write index.
            var startIndex = geometry.uvs.size;
            var currentItter = startIndex;
            var charWidth = chInfo.advance * ShrinkedFontScale;
            float left, right, bottom, top;
            Vector2 vec;
            if ( chInfo.flipped )
            {
                left = chInfo.uv.xMin;
                right = chInfo.uv.xMax;
                top = chInfo.uv.yMax;
                bottom = chInfo.uv.yMin;
                vec.x = right;
                vec.y = bottom;
                uvs[currentItter++] = vec;
                vec.x = left;
                vec.y = bottom;
                uvs[currentItter++] = vec;
                vec.x = left;
                vec.y = top;
                uvs[currentItter++] = vec;
                vec.x = right;
                vec.y = top;
                uvs[currentItter] = vec;
            }
            else
            {
                left = chInfo.uv.xMin;
                right = chInfo.uv.xMax;
                bottom = chInfo.uv.yMin;
                top = chInfo.uv.yMax;
                vec.x = left;
                vec.y = top;
                uvs[currentItter++] = vec;
                vec.x = left;
                vec.y = bottom;
                uvs[currentItter++] = vec;
                vec.x = right;
                vec.y = bottom;
                uvs[currentItter++] = vec;
                vec.x = right;
                vec.y = top;
                uvs[currentItter] = vec;
            }

            currentItter = startIndex;
            cols[currentItter++] = color32;
            cols[currentItter++] = color32;
            cols[currentItter++] = color32;
            cols[currentItter] = color32;

            left = chInfo.minX * ShrinkedFontScale + pos.x;
            right = chInfo.maxX * ShrinkedFontScale + pos.x;
            // Vertex y is glyph metric minus pen y, so each new line, which has a larger pos.y, is
            // drawn lower.
            bottom = chInfo.minY * ShrinkedFontScale - pos.y;
            top = chInfo.maxY * ShrinkedFontScale - pos.y;
            // A glyph under one unit wide is given the advance width and an extra advance of
            // height, so the quad keeps a visible area.
            if ( right - left < 1 )
            {
                right += charWidth;
                top += charWidth;
            }
            var pVec = new Vector3( left, top, 0.0f );
            currentItter = startIndex;
            verts[currentItter++] = pVec;
            pVec.x = left;
            pVec.y = bottom;
            verts[currentItter++] = pVec;
            pVec.x = right;
            pVec.y = bottom;
            verts[currentItter++] = pVec;
            pVec.x = right;
            pVec.y = top;
            verts[currentItter++] = pVec;
            // currentItter is now startIndex + 4, which grows all three lists by one quad.
            geometry.uvs.size = currentItter;
            geometry.cols.size = currentItter;
            geometry.verts.size = currentItter;
            pos.x += charWidth;
            return pos;
        }

        /// <summary>
        /// Resizes the widget to the printed text in the resize modes, rounding each dimension up
        /// to an even number. For example, print size 101.4 x 37 becomes 102 x 38. A size change
        /// raises the event, which runs WrapText again.
        /// </summary>
        public void FitRect()
        {
            var oldH = mHeight;
            var oldW = mWidth;

            switch ( mOverflow )
            {
                case Overflow.ResizeFreely:
                    var w = Mathf.RoundToInt( printSize.x );
                    var h = Mathf.RoundToInt( printSize.y );
                    if ( ( w & 1 ) == 1 ) w += 1;
                    if ( ( h & 1 ) == 1 ) h += 1;
                    mWidth = w;
                    mHeight = h;
                    break;
                case Overflow.ResizeHeight:
                    var newH = Mathf.Max( minHeight, Mathf.RoundToInt( printSize.y ) );
                    if ( ( newH & 1 ) == 1 ) newH += 1;
                    mHeight = newH;
                    break;
            }
            // The width never drops below 2 units, whatever the mode.
            if ( mWidth < 2 ) mWidth = 2;

            if ( oldW != mWidth || oldH != mHeight ) RaiseSizeChange();
        }

        /// <summary>
        /// The pivot offset is computed once after FitRect and used for every line.
        /// </summary>
        private void AlignLines()
        {
            var pivotOfs = GetPivotOffset();
            foreach ( var l in _lines )
            {
                AlignLine( l.Width, l.StartVrtx, l.EndVrtx, l.StartChar, l.EndChar, pivotOfs );
            }
        }

        /// <summary>
        /// Moves the quads of one line into place for the pivot and the alignment. For justified
        /// text, the gaps between the printed characters are spread so that the last glyph ends at
        /// the widget width.
        /// </summary>
        private void AlignLine( float printedWidth, int startVert, int endVert, int startChar, int endChar, Vector3 offset )
        {
            if (geometry.verts.size == 0) return;
            var fixedAlignment = mAlignment;
            var fixedOffset = 0f;
            var verts = geometry.verts.buffer;
            // Automatic takes the horizontal side of the pivot: left pivots align left, right
            // pivots align right, and middle pivots center.
            if (mAlignment == Alignment.Automatic)
            {
                if ( mPivot == Pivot.Left || mPivot == Pivot.BottomLeft || mPivot == Pivot.TopLeft )
                {
                    fixedAlignment = Alignment.Left;
                }
                else if ( mPivot == Pivot.Right || mPivot == Pivot.BottomRight || mPivot == Pivot.TopRight )
                {
                    fixedAlignment = Alignment.Right;
                }
                else if ( mPivot == Pivot.Center || mPivot == Pivot.Bottom || mPivot == Pivot.Top )
                {
                    fixedAlignment = Alignment.Center;
                }
            }

            switch ( fixedAlignment )
            {
                case Alignment.Right:
                    fixedOffset = mWidth - printedWidth;
                    break;
                case Alignment.Center:
                    fixedOffset = (mWidth - printedWidth) * 0.5f;
                    break;
                // For example, width 100, last vertex x 88 and 5 printed characters give 4 gaps
                // and a divider of 3, so character i moves by 3 * i and the last one moves by 12.
                // ResizeFreely skips justification and keeps the pivot offset.
                case Alignment.Justified:
                    if (mOverflow == Overflow.ResizeFreely) break;
                    fixedOffset = mWidth - printedWidth;
                    var printedChars = -1;
                    if ( endChar > text.Length ) endChar = text.Length;
                    for ( var i = startChar; i < endChar; i++ )
                    {
                        printedChars += ! IText.IsPrintedChar( i ) ? 0 : 1;
                    }
                    if(printedChars < 1) break;
                    var divider = (mWidth - verts[endVert - 1].x) / printedChars;
                    var baseOfs = offset.x;
                    var index = 0;
                    for ( ; startVert < endVert; startChar++ )
                    {
                        // Spaces dropped at a wrap and characters with no meshes have no quads, so
                        // they neither take vertices nor count as gaps.
                        if ( _newLinesIndexs.Contains( startChar ) && text[startChar] == ' ' ) continue;
                        var meshCount = IText.MeshesPerChar( startChar, false );
                        if( meshCount < 1) continue;
                        offset.x = baseOfs + divider * index++;
                        for ( var i = 0; i < meshCount; i++ )
                        {
                            verts[startVert++] += offset;
                            verts[startVert++] += offset;
                            verts[startVert++] += offset;
                            verts[startVert++] += offset;
                        }
                    }
                        return;
            }
            // A negative offset, from a line wider than the widget, is ignored, so such a line
            // stays at the left edge.
            if ( fixedOffset > 0.0f ) offset.x += fixedOffset;
            for ( var i = startVert; i < endVert; i++ ) verts[i] += offset;
        }

        /// <summary>
        /// In ShrinkContent mode, finds the largest whole size, starting at min(fontSize, mHeight),
        /// at which greedy word packing fits both the width and mHeight / size lines. The result is
        /// stored as _shrinkedScale rounded to two decimals.
        /// </summary>
        private void FitShrinkedSkale()
        {
            if ( overflowMethod != Overflow.ShrinkContent )
            {
                _shrinkedScale = 1f;
                return;
            }
            _wordSizes.Clear();
            var wordSize = 0f;
            for ( int i = 0, l = mText.Length-1; i <= l; i++ )
            {
                char c = mText[i];
                bool t = c == '\n';
                if (!IText.IsPrintedChar(i) && !t)
                {
                    if( i == l ) _wordSizes.Add(wordSize);
                    continue;
                }
                CharacterInfo sInfo;
                GetCharacterInfo( c, out sInfo );
                wordSize += sInfo.advance * _fontScale;
                // A word ends at a newline, space, hyphen or the last character, and an Eastern
                // character also ends one once it exceeds the width. The word includes its ending
                // character's advance. Newline-terminated words are stored negative as a flag.
                if ( t || c == ' ' || c == '-' || i == l || (IsEastern( c ) && wordSize > mWidth) )
                {
                    _wordSizes.Add( t ? -wordSize : wordSize );
                    wordSize = 0;
                }
            }

            var completed = false;
            // The start is capped at the widget height, and the increment makes the first pass
            // test that size.
            float size = fontSize <= mHeight ? fontSize : mHeight;
            size++;
            while ( !completed )
            {
                completed = true;
                size--;
                var l = 1;
                var totalWordWidth = 0f;
                // For example, fontSize 20 and mHeight 30 start at size 20, scale 1, one line. If
                // the text needs two lines, sizes drop until 15, where the scale is 0.75 and 30 /
                // 15 = 2 lines fit.
                _shrinkedScale = (float) Math.Round(size / fontSize, 2);
                var h = (int) (mHeight / size);
                // If the size falls to zero or below, the scale becomes 0 and the search ends.
                if (Mathf.Approximately( _shrinkedScale, 0f ) || _shrinkedScale < 0)
                {
                    _shrinkedScale = 0;
                    return;
                }
                for ( var i = 0; i < _wordSizes.Count; i++ )
                {
                    var charInfo = _wordSizes[i];
                    var newLine = (charInfo < 0);
                    var charWidth = Math.Abs( charInfo ) * _shrinkedScale;
                    if ( charWidth > mWidth )
                    {
                        completed = false;
                        break;
                    }
                    
                    totalWordWidth += charWidth;
                    // Overflowing the width moves the word to a new line with its own width. A
                    // newline flag starts a new empty line after the word.
                    if ( totalWordWidth > mWidth || newLine )
                    {
                        totalWordWidth = !newLine ? charWidth : 0;
                        l++;
                        if ( l > h )
                        {
                            completed = false;
                            break;
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// True when the character at the index or either neighbour counts as Eastern, so both
        /// sides of an Eastern/Western boundary use per-character wrapping.
        /// </summary>
        private bool IsEastern(int ch)
        {
            return IsEastern( text[ch] ) || (ch > 0 && IsEastern( text[ch - 1] )) || (++ch < text.Length && IsEastern( text[ch] ));
        }

        /// <summary>
        /// Treats every code unit above U+2FFF as Eastern, which includes surrogate halves.
        /// </summary>
        private static bool IsEastern( char ch )
        {
            return ch > '\u2FFF';
        }

        /// <summary>
        /// Reads metrics at the fitted atlas size. When the font has no glyph, newline and carriage
        /// return report false, and other characters take the metrics of '?' and report true.
        /// </summary>
        public bool GetCharacterInfo(char chr, out CharacterInfo charInfo)
        {
            if ( mFont.GetCharacterInfo( chr, out charInfo, _fittedFontSize, FontStyle.Normal ) ) return true;

            if ( chr == '\n' || chr == '\r' ) return false;
            mFont.GetCharacterInfo( '?', out charInfo, _fittedFontSize, FontStyle.Normal );
            return true;
        }

        /// <summary>
        /// Grows all three buffers when fewer than four slots remain, then logs an error with this
        /// object as context.
        /// </summary>
        public void CheckBufferSize()
        {
            if ( geometry.uvs.size + 4 <= geometry.uvs.buffer.Length ) return;
            geometry.uvs.AllocateMore();
            geometry.cols.AllocateMore();
            geometry.verts.AllocateMore();
            Debug.LogError( "Something wrong. Buffer size out of range. Please Send that message to Alex Sample", gameObject );
        }

        /// <summary>
        /// Picks the smallest atlas size not below the requested size, or the largest if none
        /// qualifies. For example, 16 uses 20 (scale 0.8), 35 uses 42, and 50 uses 42 (scale about
        /// 1.19).
        /// </summary>
        private void FitFontSize()
        {
            _fittedFontSize = _fontSizes[_fontSizes.Length - 1];
            _fontScale = (float)mFontSize / _fittedFontSize;
            foreach (var sz in _fontSizes)
            {
                if (sz < mFontSize) continue;
                _fittedFontSize = sz;
                _fontScale = (float) mFontSize / sz;
                return;
            }
        }
        
        /// <summary>
        /// Anchors override the resize modes. A fully anchored ResizeFreely label shrinks, one
        /// anchored left and right clamps, and ResizeHeight anchored top and bottom shrinks.
        /// </summary>
        protected override void OnAnchor()
        {
            if (mOverflow == Overflow.ResizeFreely) //Old mOverflow handler for scene backward compatibility
            {
                if ( isFullyAnchored )
                {
                    mOverflow = Overflow.ShrinkContent;
                }
                else if ( leftAnchor.target != null && rightAnchor.target != null )
                {
                    mOverflow = Overflow.ClampContent;
                }
            }
            else if ( mOverflow == Overflow.ResizeHeight && topAnchor.target != null && bottomAnchor.target != null )
            {
                mOverflow = Overflow.ShrinkContent;
            }
            base.OnAnchor();
        }

        /// <summary>
        /// Axes that the overflow mode lets the widget grow along are unbounded for wrapping: both
        /// axes for ResizeFreely and only height for ResizeHeight.
        /// </summary>
        private Vector2 GetRectSize()
        {
            var rectSize = new Vector2( mWidth, mHeight );
            if ( mOverflow == Overflow.ResizeFreely )
            {
                rectSize.x = float.MaxValue;
                rectSize.y = float.MaxValue;
            }
            else if ( mOverflow == Overflow.ResizeHeight )
            {
                rectSize.y = float.MaxValue;
            }
            return rectSize;
        }

        /// <summary>
        /// Overwrites the UVs and positions of the quad at index in place with the glyph at pos
        /// plus ofset. Colors and buffer sizes are left as they are.
        /// </summary>
        private void ConvertChar( CharacterInfo charInfo, int index, Vector2 pos, Vector2 ofset )
        {
            float left, right, bottom, top;
            Vector2 vec;
            var uvs = geometry.uvs.buffer;
            var verts = geometry.verts.buffer;
            if ( charInfo.flipped )
            {
                left = charInfo.uv.xMin;
                right = charInfo.uv.xMax;
                top = charInfo.uv.yMax;
                bottom = charInfo.uv.yMin;
                vec.x = right;
                vec.y = bottom;
                uvs[index] = vec;
                vec.x = left;
                vec.y = bottom;
                uvs[index + 1] = vec;
                vec.x = left;
                vec.y = top;
                uvs[index + 2] = vec;
                vec.x = right;
                vec.y = top;
                uvs[index + 3] = vec;
            }
            else
            {
                left = charInfo.uv.xMin;
                right = charInfo.uv.xMax;
                bottom = charInfo.uv.yMin;
                top = charInfo.uv.yMax;
                vec.x = left;
                vec.y = top;
                uvs[index] = vec;
                vec.x = left;
                vec.y = bottom;
                uvs[index + 1] = vec;
                vec.x = right;
                vec.y = bottom;
                uvs[index + 2] = vec;
                vec.x = right;
                vec.y = top;
                uvs[index + 3] = vec;
            }

            left = charInfo.minX * ShrinkedFontScale + pos.x + ofset.x;
            right = charInfo.maxX * ShrinkedFontScale + pos.x + ofset.x;
            bottom = charInfo.minY * ShrinkedFontScale - pos.y + ofset.y;
            top = charInfo.maxY * ShrinkedFontScale - pos.y + ofset.y;
            verts[index].x = left;
            verts[index].y = top;
            verts[index + 1].x = left;
            verts[index + 1].y = bottom;
            verts[index + 2].x = right;
            verts[index + 2].y = bottom;
            verts[index + 3].x = right;
            verts[index + 3].y = top;
        }

        /// <summary>
        /// The builder's width limit is checked first, and a limit that is hit refuses the
        /// character.
        /// </summary>
        private bool HasSpaceForChar( float printWidth, Vector2 rectSize )
        {
            if ( IText.ChekMaxWidth( printWidth ) ) return false;
            return printWidth <= rectSize.x;
        }

        /// <summary>
        /// The current line and the new one must both fit. For example, with a line height of 20, a
        /// height of 50 allows the first break (40) but refuses the second (60). The line-count
        /// check also keeps the total at or below MaxLineCount.
        /// </summary>
        private bool HasSpaceForNewLine(Vector2 rectSize, int lines)
        {
            var printHeight = printSize.y + (ShrinkedFontSize + IText.Spacing.y) * 2;
            if ( IText.ChekMaxHeight( printHeight ) ) return false;
            return lines + 1 < IText.MaxLineCount && printHeight <= rectSize.y;
        }

        /// <summary>
        /// Records a break during wrapping and grows the print size to the break count times the
        /// line height.
        /// </summary>
        private Vector2 AddLineFake(Vector2 pos, int index)
        {
            _newLinesIndexs.Add(index);
            printSize =  new Vector2(pos.x, _newLinesIndexs.Count * (ShrinkedFontSize + IText.Spacing.y));
            pos.y += ShrinkedFontSize + IText.Spacing.y;
            pos.x = 0;
            return pos;
        }

        /// <summary>
        /// Closes a line in BuildMesh, recording its width and its vertex and character ranges, and
        /// starts the next line at the current buffer size.
        /// </summary>
        private Vector2 AddLine(Vector2 pos, int endChar, ref int startChar, ref int startVert, ref int linesCount)
        {
            printSize =  new Vector2( pos.x, ++linesCount * ( ShrinkedFontSize + IText.Spacing.y ) );
            _lines.Add( new Line( pos.x, startVert, geometry.verts.size, startChar, endChar ) );
            startVert = geometry.verts.size;
            startChar = endChar;
            pos.y += ShrinkedFontSize + IText.Spacing.y;
            pos.x = 0;
            return pos;
        }

        /// <summary>
        /// Walks back from the overflowing index to the first spot where neither kinsoku table
        /// forbids a break. It returns that index and leaves index one before it for the loop's
        /// increment. If it reaches the start, it breaks at the original index instead.
        /// </summary>
        private int CheckEndStartChars( ref int index )
        {
            var stable = index;
            while ( index > 0 )
            {
                var thisChar = text[index];
                var prevChar = text[index-1];
                if ( _cantStartLine.Contains( thisChar ) || _cantEndLine.Contains( prevChar ) )
                {
                    index -= 1;
                    continue;
                }
                stable = index;
                index -= 1;
                return stable;
            }
            index = stable;
            index -= 1;
            return stable;
        }

        /// <summary>
        /// Picks the break for Western text and rewinds index so wrapping resumes after it. For "ab
        /// cd" overflowing at 'd' (index 4), last is 2, so the space at 2 becomes the break, index
        /// becomes 2 and the line width is width("ab").
        /// </summary>
        private int GetNewLineIndex( float spaceWidth, ref Vector2 pos, ref int last, ref int index )
        {
            if ( last == int.MaxValue ) //last - space, index - last printed
            {
                last = index;
                index -= 1;
            }
            else if ( last > 0 && text[last - 1] == '-' ) //Connected with char limit, in-word - 1line 2word, point newline to word and step up word for minus char
            {
                index = last - 1;
                pos.x = spaceWidth;
            }
            else //able to wrap word - 1line 2word, point newline to word
            {
                index = last;
                pos.x = spaceWidth;
            }
            var l = last;
            last = int.MaxValue;
            return l;
        }
        
        /// <summary>
        /// The x offset is -width * pivot.x. The two y terms add up to (1 - pivot.y) * printed
        /// height. For example, a center pivot with width 100 and printed height 40 gives (-50,
        /// 20).
        /// </summary>
        private Vector2 GetPivotOffset()
        {
            var po = pivotOffset;
            var vOfs = (Vector2)Vector3.zero;
            vOfs.x = Mathf.Lerp( 0f, -mWidth, po.x );
            vOfs.y = Mathf.Lerp( mHeight, 0f, po.y ) + Mathf.Lerp( printSize.y - mHeight, 0f, po.y );
            vOfs.x = Mathf.Round( vOfs.x );
            vOfs.y = Mathf.Round( vOfs.y );
            return vOfs;
        }
        
        /// <summary>
        /// Sets the buffers to four slots per printed character and empties them. Existing arrays
        /// are resized; if any is missing, all three are allocated new.
        /// </summary>
        public void Reserve()
        {
            int charLen = IText.PrintedChars() * 4;
            if ( geometry.cols.buffer != null && geometry.uvs.buffer != null && geometry.verts.buffer != null )
            {
                geometry.cols.Clear();
                geometry.uvs.Clear();
                geometry.verts.Clear();
                Array.Resize( ref geometry.cols.buffer, charLen );
                Array.Resize( ref geometry.uvs.buffer, charLen );
                Array.Resize( ref geometry.verts.buffer, charLen );
                
            }
            else
            {
                geometry.cols.buffer = new Color32[charLen];
                geometry.uvs.buffer = new Vector2[charLen];
                geometry.verts.buffer = new Vector3[charLen];
            }
        }

        /// <summary>
        /// Only one builder is used at a time: the effect component if one is attached, otherwise
        /// this widget. The effect receives a back-reference.
        /// </summary>
        public void UpdateEffectComponent()
        {
            if ( _textEffect != null )
            {
                IText = _textEffect;
                _textEffect.SetUIText( this );
            }
            else
            {
                IText = this;
            }
        }

        /// <summary>
        /// Returns the index of the first character of the longest suffix of txt that fits the rect
        /// width, summing advance plus spacing from the end. With width 50, 12 units per char and
        /// "abcdefg", the result is 3, which keeps "defg". Zero-advance characters add nothing.
        /// </summary>
        public int CalculateOffsetToFit( string txt )
        {
            if ( string.IsNullOrEmpty( txt ) ) return 0;

            var rectSize = GetRectSize();
            var width = rectSize.x;

            if ( width < 1f ) return 0;

            RegisterSymbols( txt );
            RequestSymbols( Font );
            var totalW = 0f;
            var startingPos = txt.Length - 1;
            for ( int i = txt.Length - 1; i >= 0; i-- )
            {
                CharacterInfo characterInfo;
                if(!GetCharacterInfo( txt[i], out characterInfo )) continue;
                var y = characterInfo.advance * ShrinkedFontScale;
                if ( System.Math.Abs( 0f - y ) > 1e-06 ) 
                    totalW += y + IText.Spacing.x;
                if( totalW > width ) break;
                startingPos = i;
            }
            return startingPos >= 0 ? startingPos : 0;
        }

        /// <summary>
        /// Rebuilds _caretPoints from the vertex buffer, one point per caret index from 0 to
        /// text.Length, and returns the index whose boundary midpoint is nearest to the position.
        /// The position is in local space, converted from world space unless convert is false.
        /// </summary>
        public int GetCharacterIndexAtPosition( Vector3 worldPos, bool precise, bool convert = true )
        {
            if( _caretPoints == null) _caretPoints = new List<Vector2>();
            else _caretPoints.Clear();
            var caretPoints = geometry.verts.buffer;
            if( string.IsNullOrEmpty( text ) || caretPoints.Length == 0 ) return 0;

            var step = ShrinkedFontSize;
            float startOfs, bestDist = float.MaxValue;
            var bestPlusDeltaLine = false;
            var size = GetPivotOffset();
            startOfs = size.y;
            var position = (Vector2)(convert ? cachedTransform.InverseTransformPoint( worldPos ) : worldPos);
            var nextMesh = IText.MeshesPerChar( 0, false ) * 4;
            // Index 0 uses the left edge of the first quad, the midpoint of its top-left and
            // bottom-left vertices.
            var bestIndex = AddCaretPoint( caretPoints[0], caretPoints[1], position, 0, startOfs, step, ref bestDist);
            for ( var a = 1; a < text.Length; a++)
            {
                // Newlines and dropped wrap spaces have no quad, so their caret sits at the right
                // edge of the previous quad. The flag puts the next caret at the left of the
                // following line.
                if ( text[a] == '\n' || (_newLinesIndexs.Contains(a) && text[a] == ' ') )
                {
                    var point0 = nextMesh - 1 <= 0 ? Vector3.zero : caretPoints[nextMesh - 1];
                    var point1 = nextMesh - 2 <= 0 ? Vector3.zero : caretPoints[nextMesh - 2];
                    bestIndex = AddCaretPoint( point0, point1, position, bestIndex, startOfs, step, ref bestDist );
                    bestPlusDeltaLine = true;
                }
                else
                {
                    // Normally the point sits between the previous quad's bottom-right vertex and
                    // this quad's top-left vertex. Right after a line break, it uses this quad's
                    // bottom-left vertex instead.
                    var mch = Mathf.Clamp( !bestPlusDeltaLine ? nextMesh - 2 : nextMesh + 1, 0, caretPoints.Length );
                    bestIndex = AddCaretPoint( caretPoints[nextMesh], caretPoints[mch], position, bestIndex, startOfs, step, ref bestDist );
                    nextMesh += IText.MeshesPerChar( a, false ) * 4;
                    bestPlusDeltaLine = false;
                }
            }

            Vector2 point2;
            Vector2 point22;
            // The caret after the last character sits at the end of the last glyph. If the text
            // ends on a break, it sits one line lower at the x of the first vertex.
            if ( !bestPlusDeltaLine )
            {
                point2 = caretPoints[nextMesh - 1];
                point22 = caretPoints[nextMesh - 2];
            }
            else
            {
                point2.x = caretPoints[0].x;
                point2.y = caretPoints[nextMesh - 1].y - (step + IText.Spacing.y);
                point22 = point2;
            }
            bestIndex = AddCaretPoint( point2, point22, position, bestIndex, startOfs, step, ref bestDist );
            return bestIndex;
        }

        /// <summary>
        /// Scores the raw midpoint by distance, then stores a copy with y snapped to the bottom of
        /// its row. For example, offset 20, height 16 and y 10 give row 1 and a stored y of 4. The
        /// caret quad then spans that row.
        /// </summary>
        private int AddCaretPoint(Vector2 left, Vector2 right, Vector2 position, int bestIndex, float offset, float caretHeight, ref float bestDistanse)
        {
            var center = new Vector2( 0.5f * (left.x + right.x), 0.5f * (left.y + right.y) );
            var dist = Vector2.Distance( center, position );
            var line = Math.Abs( (int)((center.y - offset) / caretHeight) );
            center.y = offset - caretHeight * ++line;
            _caretPoints.Add( center );
            if ( dist < bestDistanse )
            {
                bestDistanse = dist;
                bestIndex = _caretPoints.Count - 1;
            }
            return bestIndex;
        }
        
        /// <summary>
        /// Clears and refills the caret geometry, and the highlight geometry when a range is
        /// selected, with flat quads. Each vertex gets the texture-center UV and the given color
        /// with alpha scaled by finalAlpha.
        /// </summary>
        public void PrintOverlay( int start, int end, UIGeometry caret, UIGeometry highlight, Color caretColor, Color highlightColor )
        {
            if ( caret == null ) return;
            caret.Clear();
            var caretVert = caret.verts.size;
            var uv = new Vector2( 0.5f, 0.5f );
            var ca = finalAlpha;
            if ( highlight != null && start != end )
            {
                highlight.Clear();
                var highlightVert = highlight.verts.size;
                PrintCaretAndSelection( start, end, caret.verts, highlight.verts );
                if ( highlight.verts.size > highlightVert )
                {
                    var col = new Color(highlightColor.r, highlightColor.g, highlightColor.b, highlightColor.a * ca);
                    for ( var i = highlightVert; i < highlight.verts.size; i++ )
                    {
                        highlight.uvs.Add( uv );
                        highlight.cols.Add( col );
                    }
                }
            }
            else
            {
                PrintCaretAndSelection( start, end, caret.verts, null );
            }

            var col1 = new Color( caretColor.r, caretColor.g, caretColor.b, caretColor.a * ca );
            for ( var i = caretVert; i < caret.verts.size; i++ )
            {
                caret.uvs.Add( uv );
                caret.cols.Add( col1 );
            }
        }

        /// <summary>
        /// Draws a 2-unit-wide caret at caret index end and one highlight quad per pair of
        /// neighbouring caret points between start and end.
        /// </summary>
        private void PrintCaretAndSelection( int start, int end, BetterList<Vector3> caret, BetterList<Vector3> highlight )
        {
            var b = end;
            if ( start > end )
            {
                end = start;
                start = b;
            }

            // Called only to rebuild _caretPoints for the current layout. The returned index is
            // not used.
            GetCharacterIndexAtPosition( Vector2.zero, false );
            var scaledFontSize = ShrinkedFontSize;
            var halfOfFontSize = scaledFontSize * 0.5f;
            var count = _caretPoints.Count;
            if ( count < 0 || start > count || end > count ) return;
            var center = Vector2.zero;
            // A caret index with no point falls back to the pivot-derived origin, shifted a line
            // for top or bottom pivots.
            if ( end < 0 || end >= _caretPoints.Count )
            {
                center -= GetPivotOffset();
                if ( pivot == Pivot.Top || pivot == Pivot.TopLeft || pivot == Pivot.TopRight )
                {
                    center.y -= scaledFontSize;
                }
                else if ( pivot == Pivot.Bottom || pivot == Pivot.BottomLeft || pivot == Pivot.BottomRight )
                {
                    center.y += scaledFontSize;
                }
            }
            else
            {
                center = _caretPoints[end];
            }

            caret.Add( new Vector3( center.x - 1, center.y + scaledFontSize ) );
            caret.Add( new Vector3( center.x - 1, center.y ) );
            caret.Add( new Vector3( center.x + 1, center.y ) );
            caret.Add( new Vector3( center.x + 1, center.y + scaledFontSize ) );

            if ( highlight != null && start >= 0 )
            {
                for ( var i = start; i < end; )
                {
                    var v1 = _caretPoints[i];
                    var v2 = _caretPoints[++i];
                    // A pair whose next point lies more than half a line lower crosses a line
                    // break, so no highlight is drawn across it.
                    if(v1.y - v2.y > halfOfFontSize ) continue;
                    highlight.Add( new Vector3( v1.x, v1.y + scaledFontSize ) );
                    highlight.Add( new Vector3( v1.x, v1.y ) );
                    highlight.Add( new Vector3( v2.x, v2.y ) );
                    highlight.Add( new Vector3( v2.x, v2.y + scaledFontSize ) );
                }
            }
        }

        /// <summary>
        /// Moves the point of the current caret index up or down one line, or 1000 units left or
        /// right for Home and End. It then finds the nearest caret point in local space.
        /// _caretPoints must already be filled for this text.
        /// </summary>
        public int GetCharacterIndex( int currentIndex, KeyCode key )
        {
            if( string.IsNullOrEmpty( text ) ) return 0;
            var pos = _caretPoints[currentIndex];
            if ( key == KeyCode.UpArrow ) pos.y += ShrinkedFontSize;
            else if (key == KeyCode.DownArrow) pos.y -= ShrinkedFontSize;
            else if (key == KeyCode.Home) pos.x -= 1000f;
            else if (key == KeyCode.End) pos.x += 1000f;
            return GetCharacterIndexAtPosition( pos, false, false );
        }
    }
}
