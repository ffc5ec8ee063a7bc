/*
 * Context with no members of its own; all its behaviour comes from SimpleContext.
 */
using Assets.ViewModel.Common.Contextes;

namespace Assets.ViewModel.Controls
{
  public class GameLoadingProgressContext : SimpleContext
  {
    
  }
}
