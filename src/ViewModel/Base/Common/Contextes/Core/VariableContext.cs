#region using

using UnityEngine;

#endregion

namespace Assets.ViewModel.Base.Common.Contextes.Core {
  /// <summary>
  /// Throws when variable is assigned.
  /// </summary>
  public delegate void VariableContextChangeDelegate();
}
