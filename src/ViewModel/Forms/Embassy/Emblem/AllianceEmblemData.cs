/*
 * Models an alliance emblem as three ids (background, logo, colour). It converts them to image
 * names, a palette colour, and a compact text form such as "bg:3,img:17,col:5". Setters accept
 * only ids from MinId to the matching maximum and otherwise keep the old value, so a new instance
 * holds -1 for each id until valid ids arrive. AllianceEmblemString writes the text form and reads
 * it back. Static helpers build the same names and colours from a bare id.
 */
using System.Text.RegularExpressions;
using UnityEngine;

namespace Assets.ViewModel.Forms.Embassy.Emblem
{
    public class AllianceEmblemData
    {
        public const int MinId = 1;
        public const int MaxBackgroundId = 20;
        public const int MaxLogoId = 92;
        public const int MaxColorId = 22;

        /// <summary>
        /// -1 marks an id that was never validly set; image names built from it contain -1.
        /// </summary>
        private int _backgroundId = -1;
        private int _colorId = -1;
        private int _logoId = -1;
        /// <summary>
        /// Palette indexed by colour id minus one; its 22 entries match MaxColorId.
        /// </summary>
        public static Color[] Colors =
            {
                Color255(128,0,0),
                Color255(222,18,18),
                Color255(255,46,46), 
                Color255(227,83,0),
                Color255(255,183,0), 
                Color255(251,255,0),
                Color255(128,255,0),
                Color255(105,186,0),
                Color255(2,115,0),
                Color255(0,255,183),
                Color255(0,143,143),
                Color255(0,119,255),
                Color255(14,68,176),
                Color255(18,75,220),
                Color255(86,49,235),
                Color255(154,54,255),
                Color255(211,36,255),
                Color255(225,31,147),
                Color255(255,13,91),
                Color255(255,255,255),
                Color255(82,82,82),
                Color255(36,36,36)
            };

        private const string LogoImageNameFormat = "alliance_emblem_logo_{0}";
        private const string BackgroundImageNameFormat = "alliance_emblem_background_{0}";
        private const string BackgroundImageMaskNameFormat = "alliance_emblem_background_{0}_mask";
        private const string AllianceEmblemStringFormat = "bg:{0},img:{1},col:{2}";

        public AllianceEmblemData()
        {
        }

        /// <summary>
        /// Converts 0-255 channels to Unity's 0-1 floats, so 255 gives 1 and 128 gives about 0.502;
        /// alpha is 1.
        /// </summary>
        public static Color Color255(byte r, byte g, byte b)
        {
            return new Color(r/255f, g/255f, b/255f);
        }

        /// <summary>
        /// Each id passes through its range-checked setter, so an invalid id is ignored without
        /// affecting the others.
        /// </summary>
        public AllianceEmblemData Set(int backgroundId, int colorId, int logoId)
        {
            BackgroundId = backgroundId;
            ColorId = colorId;
            LogoId = logoId;

            return this;
        }

        /// <summary>
        /// Parses the string and stores the alliance id, then returns this for chaining.
        /// </summary>
        public AllianceEmblemData Set(string emblemString, long allianceId)
        {
            AllianceEmblemString = emblemString;
            AllianceId = allianceId;

            return this;
        }

        public int LogoId { get { return _logoId;} set
        {
            if (value >= MinId && value <= MaxLogoId)
            {
                _logoId = value;
            }
        }}

        public int BackgroundId { get { return _backgroundId; } set
        {
            if (value >= MinId &&  value <= MaxBackgroundId)
            {
                _backgroundId = value;
            }
        }}

        public int ColorId { get { return _colorId; } set
        {
            if (value >= MinId && value <= MaxColorId)
            {
                _colorId = value;
            }
        }}

        public string LogoImageName { get { return string.Format(LogoImageNameFormat, _logoId);} }

        public string BackgroundImageName { get { return string.Format(BackgroundImageNameFormat, _backgroundId);} }

        public string BackgroundImageMaskName { get { return string.Format(BackgroundImageMaskNameFormat, _backgroundId); } }

        public Color Color { get
        {
            // An unset id (-1) gives black; the setter's range check keeps any other stored value
            // within the palette.
            if (_colorId == -1 || _colorId > Colors.Length) return UnityEngine.Color.black;
            return Colors[_colorId - 1];
        } }

        public string AllianceEmblemString
        {
            get
            {
                return string.Format(AllianceEmblemStringFormat, _backgroundId, _logoId, _colorId);
            }
            // Digit runs are read in order, whatever their labels: "bg:3,img:17,col:5" gives
            // background 3, logo 17 and colour 5. A missing run leaves val at 0, which the setters
            // reject, so that id stays unchanged. Minus signs are not matched, so "bg:-1" yields
            // background 1.
            set {
                var reg = new Regex(@"\d+");
                var match = reg.Match(value);
                int val;
                int.TryParse(match.Groups[0].Value, out val);
                BackgroundId = val;
                match = match.NextMatch();
                int.TryParse(match.Groups[0].Value, out val);
                LogoId = val;
                match = match.NextMatch();
                int.TryParse(match.Groups[0].Value, out val);
                ColorId = val;
            }
        }

        public long AllianceId { get; set; }

        /// <summary>
        /// The static builders use the same formats as the instance name properties, but apply no
        /// range check.
        /// </summary>
        public static string GenerateBackgroundImageName(int backgroundId)
        {
            return string.Format(BackgroundImageNameFormat, backgroundId);
        }

        public static string GenerateBackgroundImageMaskName(int backgroundId)
        {
            return string.Format(BackgroundImageMaskNameFormat, backgroundId);
        }

        public static string GenerateLogoImageName(int logoId)
        {
            return string.Format(LogoImageNameFormat, logoId);
        }

        public static Color GetColorById(int colorId)
        {
            // Same lookup as the Color property but for any id; an out-of-range id gives black.
            if (colorId < MinId || colorId > Colors.Length) return UnityEngine.Color.black;
            return Colors[colorId - 1];
        }
    }
}
