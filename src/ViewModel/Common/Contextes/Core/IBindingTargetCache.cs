/*
 * Cache of properties and commands keyed by name, with register methods and bool-returning TryGet
 * lookups.
 */
using System;

namespace Assets.ViewModel.Common.Contextes.Core
{
    public interface IBindingTargetCache
    {
        void RegisterProperty(string name, Property value);

        void RegisterCommand(string name, Delegate value);

        bool TryGetProperty(string name, out Property value);

        bool TryGetCommand(string name, out Delegate value);
    }
}
