using System.Collections.Generic;
using System.Linq;
using Assets.Model.Gameplay;

namespace Assets.ViewModel.Common.Contextes.Core
{
    /// <summary>
    /// A list of item contexts built from data, bound by views as a collection. GetSetter fills
    /// it with items of a chosen item type, each set from one value.
    /// </summary>
    public class ContextList<T> : Collection<T> where T : Context
    {
        public IList<T> List
        {
            get { return Items; }
        }

        /// <summary>
        /// Fills the list with new items of the list's own type, each set from one value.
        /// </summary>
        public void Set<TV>(UserReadContext user, IEnumerable<TV> values)
        {
            GetSetter(values).Set(user);
        }

        public SetterAs<TV> GetSetter<TV>(IEnumerable<TV> values)
        {
            return new SetterAs<TV>(this, values);
        }

        public class SetterAs<TV>
        {
            private readonly ContextList<T> _list;
            private readonly IEnumerable<TV> _values;

            public SetterAs(ContextList<T> list, IEnumerable<TV> values)
            {
                _list = list;
                _values = values;
            }

            public void Set<TItem>() where TItem : T, ISettableContext<TV>, new()
            {
                _list.Set(_values == null ? null : _values.Select(v =>
                {
                    var item = new TItem();
                    item.Set(v);
                    return (T)item;
                }).ToList());
            }

            public void Set(System.Func<T> make)
            {
                _list.Set(_values == null ? null : _values.Select(v =>
                {
                    var item = make();
                    ((ISettableContext<TV>)item).Set(v);
                    return item;
                }).ToList());
            }

            /// <summary>
            /// Items of the list's own type; it must take values of TV.
            /// </summary>
            public void Set(UserReadContext user)
            {
                _list.Set(_values == null ? null : _values.Select(v =>
                {
                    var item = System.Activator.CreateInstance<T>();
                    ((ISettableContext2<TV>)item).Set(user, v);
                    return item;
                }).ToList());
            }

            public void Set<TItem>(UserReadContext user) where TItem : T, ISettableContext2<TV>, new()
            {
                _list.Set(_values == null ? null : _values.Select(v =>
                {
                    var item = new TItem();
                    item.Set(user, v);
                    return (T)item;
                }).ToList());
            }
        }
    }
}
