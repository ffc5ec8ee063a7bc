using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Common.Contextes
{
    /// <summary>
    /// Enables and disables together the child contexts a context holds in its fields, its base
    /// classes' fields included, less the fields named as ignored.
    /// </summary>
    public class ContextChildren
    {
        private readonly IContext _context;
        private readonly HashSet<string> _ignored;
        private IContext[] _children;

        public ContextChildren(IContext context, IEnumerable<string> ignoredNames = null)
        {
            _context = context;
            _ignored = new HashSet<string>(ignoredNames ?? Enumerable.Empty<string>());
        }

        /// <summary>
        /// Built on first use, when the fields are set.
        /// </summary>
        private IContext[] Children
        {
            get { return _children ?? (_children = BuildChildren().ToArray()); }
        }

        public void Enable()
        {
            foreach (var child in Children)
                child.Enable();
        }

        public void Disable()
        {
            foreach (var child in Children)
                child.Disable();
        }

        private IEnumerable<IContext> BuildChildren()
        {
            for (var type = _context.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!typeof(IContext).IsAssignableFrom(field.FieldType) || _ignored.Contains(field.Name))
                        continue;
                    var child = field.GetValue(_context) as IContext;
                    if (child != null && !ReferenceEquals(child, _context))
                        yield return child;
                }
            }
        }
    }
}
