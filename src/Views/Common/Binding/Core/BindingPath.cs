/*
 * Parses a dotted binding path such as "#1.Player.Name" into an optional context depth and a list
 * of segment names, and lets the owning binding prepend master segments inherited from ancestors.
 * Parsing is lazy: SetPath, like Unity deserialization, only stores the raw string, and Validate
 * (also called by GetEnumerator) splits it once until the next SetPath. The enumerator walks
 * master segments first, outermost first, then the path's own segments, and ToString rebuilds a
 * string from that same walk.
 */
using System.Collections.Generic;
using System.Text;
using Assets.ViewModel.Common.Contextes.Core;
using UnityEngine;

namespace Assets.Views.Common.Binding.Core
{
    [System.Serializable]
    public class BindingPath : IBindingPath
    {
        /// <summary>
        /// Sentinel depth stored when the path begins with "##", e.g. "##.Name" gives depth
        /// MaxDepth and the segment Name.
        /// </summary>
        public const int MaxDepth = -111;

        /// <summary>
        /// Only this raw string is serialized; the parsed fields below are private without
        /// SerializeField, so after loading they start at defaults and are rebuilt by Validate.
        /// </summary>
        [SerializeField]
        private string _pathString;

        private int _depth;
        private bool _hasDepth;
        /// <summary>
        /// Own segments in written order with empty segments dropped; null until parsed or after an
        /// empty SetPath.
        /// </summary>
        private List<string> _paths;
        /// <summary>
        /// False whenever _pathString has changed and ParseString has not yet run for it; Empty and
        /// ToString branch on it.
        /// </summary>
        private bool _parsed;
        /// <summary>
        /// Segments inherited from ancestor master paths, stored in reverse of their enumeration
        /// order and rebuilt by the owning binding on each controller scan.
        /// </summary>
        private readonly List<string> _masterPaths = new List<string>();

        [System.Obsolete("Do not use this ctor via code. User parametrized one")]
        public BindingPath()
        {
        }

        public BindingPath(string path)
        {
            SetPath(path);
        }

        public int? Depth
        {
            get { return _hasDepth ? _depth : (int?)null; }
        }

        public bool IsMaxDepth
        {
            get { return _hasDepth && _depth == BindingPath.MaxDepth; }
        }

        public bool HasMasters
        {
            get { return _masterPaths.Count > 0; }
        }

        public bool Empty
        {
            get
            {
                // Before parsing only the raw string can be judged; after parsing, a depth-only
                // path such as "#2" still counts as non-empty.
                if(_parsed)
                    return !_hasDepth && (_paths == null || _paths.Count == 0);
                else
                    return string.IsNullOrEmpty(_pathString);
            }
        }

        public void Validate()
        {
            if (!_parsed)
            {
                ParseString();
                _parsed = true;
            }
        }

        public IPathEnumerator GetEnumerator()
        {
            Validate();
            return new Enumerator(this);
        }

        public void SetPath(string path)
        {
            // An empty path clears the parsed state at once; a non-empty one only replaces the
            // string and leaves the old segments in place until the next Validate.
            if (string.IsNullOrEmpty(path))
            {
                _depth = 0;
                _hasDepth = false;
                _paths = null;
                _pathString = null;
                _parsed = false;
            }
            else
            {
                _pathString = path;
                _parsed = false;
            }
        }

        private void ParseString()
        {
            if (string.IsNullOrEmpty(_pathString))
            {
                _depth = 0;
                _hasDepth = false;
                _paths = null;
                return;
            }

            _parsed = true;
            if(_paths == null)
                _paths = new List<string>();
            else
                _paths.Clear();

            _hasDepth = false;
            var parts = _pathString.Split('.');
            // Examples: "#2.a.b" gives depth 2 and segments a, b; "##.a" gives MaxDepth and a;
            // "#x.a" parses no depth and falls through, keeping "#x" as an ordinary segment.
            if (_pathString.StartsWith("#"))
            {
                var p = parts[0];
                p = p.Substring(1);
                if (System.Int32.TryParse(p, out _depth))
                {
                    _hasDepth = true;
                }
                else if (p.Length == 1 && p.StartsWith("#"))
                {
                    _hasDepth = true;
                    _depth = MaxDepth;
                }

                if (_hasDepth)
                {
                    for (int i = 1; i < parts.Length; ++i)
                    {
                        var s = parts[i];
                        if (!string.IsNullOrEmpty(s))
                            _paths.Add(s);
                    }
                    // Returning here keeps the depth token out of the segment list.
                    return;
                }
            }
            for (int i = 0; i < parts.Length; ++i)
            {
                var s = parts[i];
                if(!string.IsNullOrEmpty(s))
                    _paths.Add(s);
            }
        }

        /// <summary>
        /// Called once per ancestor master path, nearest first. Each dotted master is appended
        /// reversed, so walking the whole list from its end yields outermost masters first with
        /// each master's segments in written order: masters "c" then "a.b" are stored as c, b, a
        /// and enumerated a, b, c.
        /// </summary>
        public void AddMasterPath(string mPath)
        {
            if (mPath.Contains("."))
            {
                var masters = mPath.Split('.');
                for (int i = masters.Length - 1; i >= 0; --i)
                    _masterPaths.Add(masters[i]);
            }
            else
                _masterPaths.Add(mPath);
        }

        public void ClearMasterPaths()
        {
            _masterPaths.Clear();
        }

        /// <summary>
        /// Master segments are included because the enumerator is reused. The depth prefix is
        /// dropped when masters exist and depth is not positive: depth 0 with master "a" and own
        /// "b" prints "a.b", while without masters the same path prints "#0.b".
        /// </summary>
        public override string ToString()
        {
            if (!_parsed)
                return _pathString;
            if(_paths == null)
                return string.Empty;

            var res = new StringBuilder();

            bool depth = _hasDepth && (!HasMasters || _depth > 0);
            if (depth)
            {
                res.Append("#");
                res.Append(_depth);
            }

            var en = GetEnumerator();
            if (!en.MoveNext())
                return res.ToString();

            if(depth)
                res.Append(".");

            res.Append(en.Current);
            while (en.MoveNext())
            {
                res.Append(".");
                res.Append(en.Current);
            }

            return res.ToString();
        }

        /// <summary>
        /// Reads the path's lists live rather than copying them. The master phase counts _pos down
        /// from _masterPaths.Count, then switches to own segments counting up from -1.
        /// </summary>
        private struct Enumerator : IPathEnumerator
        {
            private readonly BindingPath _path;
            private bool _masters;
            private int _pos;

            public Enumerator(BindingPath path)
            {
                _path = path;
                _masters = path.HasMasters;
                // Starting one past the end makes the first MoveNext land on the last stored
                // master, which is the outermost one.
                _pos = path.HasMasters ? path._masterPaths.Count : -1;
            }

            public int Count
            {
                get
                {
                    // Total of masters and own segments, independent of the current position.
                    var res = _path._masterPaths.Count;
                    if(_path._paths != null)
                        res += _path._paths.Count;
                    return res;
                }
            }

            public string Current
            {
                get
                {
                    var lst = _masters ? _path._masterPaths : _path._paths;
                    return lst != null && _pos >= 0 && _pos < lst.Count ? lst[ _pos] : null;
                }
            }

            public bool CanMoveNext()
            {
                // With no own segment list nothing is enumerated, masters included.
                if (_path._paths == null)
                    return false;
                if (_masters)
                {
                    // Masters are exhausted; resetting _pos to -1 lets MoveNext's increment land
                    // on own index 0, and with no own segments enumeration ends here.
                    if (_pos == 0)
                    {
                        // reestablish to the normal list
                        if (_path._paths.Count <= 0)
                            return false;
                        _masters = false;
                        _pos = -1;
                    }
                    return true;
                }
                // Stops once _pos is on the last own segment.
                if (_pos >= _path._paths.Count-1)
                    return false;
                return true;
            }

            public bool MoveNext()
            {
                var res = CanMoveNext();
                if (res)
                    _pos += (_masters ? -1 : 1);
                return res;
            }
        }
    }
}
