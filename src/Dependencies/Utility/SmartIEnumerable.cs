using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Dependencies.Utility
{
    /// <summary>
    /// A sequence that may be null and that is turned into a list only when asked to, so that an
    /// array or a list passes through as it is and a lazy query is run once.
    /// </summary>
    public struct SmartIEnumerable<T> : IEnumerable<T>
    {
        private IEnumerable<T> _source;
        private IList<T> _list;

        public SmartIEnumerable(IEnumerable<T> source)
        {
            _source = source;
            _list = source as IList<T>;
        }

        public bool IsNull
        {
            get { return _source == null; }
        }

        /// <summary>
        /// Runs a lazy source through to the end unless it is already a list.
        /// </summary>
        public void ForceIfNotCasted()
        {
            if (_list == null && _source != null)
            {
                _list = _source.ToList();
                _source = _list;
            }
        }

        public int Count
        {
            get { return _list != null ? _list.Count : _source.Count(); }
        }

        public T this[int index]
        {
            get { return _list != null ? _list[index] : _source.ElementAt(index); }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return (_source ?? Enumerable.Empty<T>()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public static implicit operator SmartIEnumerable<T>(T[] array)
        {
            return new SmartIEnumerable<T>(array);
        }

        public static implicit operator SmartIEnumerable<T>(List<T> list)
        {
            return new SmartIEnumerable<T>(list);
        }
    }
}
