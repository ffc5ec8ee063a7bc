/*
 * Name-keyed registry of binding targets, where properties and command delegates are registered
 * and looked up separately.
 */
using System;

namespace Assets.ViewModel.Base.Common.Contextes.Core {
  public interface IBindingTargetCache {
    void RegisterProperty(string name, Property value);
    void RegisterCommand(string name, Delegate value);
    bool TryGetProperty(string name, out Property value);
    bool TryGetCommand(string name, out Delegate value);
  }
}
