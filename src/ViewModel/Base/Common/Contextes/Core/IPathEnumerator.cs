#region using

using System.CodeDom;

#endregion

namespace Assets.ViewModel.Base.Common.Contextes.Core {
  /// <summary>
  /// Maintains internal path entires in structured format.  Second stop on binding element 
  /// path stream processing pipeline.  Uses object-pool pattern do not store it in 
  /// calling context.
  /// </summary>
  public interface IPathEnumerator {
    /// <summary>
    /// Instances come from a pool, so callers must not keep one after enumerating.
    /// </summary>
    int Count { get; }
    string Current { get; }
    /// <summary>
    /// CurrentAsIndex reads the current entry as an integer index.
    /// </summary>
    int CurrentAsIndex { get; }
    bool MoveNext();
    bool CanMoveNext();
  }
}
