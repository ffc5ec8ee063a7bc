/*
 * Delegate shapes for commands taking zero, one or two untyped arguments, plus two parameterless
 * change notifications.
 */
namespace Assets.ViewModel.Common.Contextes.Core
{
    public delegate void Command();

    public delegate void CommandArg(object arg0);

    public delegate void CommandArgs(object arg0, object arg1);

    public delegate void NotifyPropertyChanged();

    public delegate void VariableContextChangeDelegate();
}
