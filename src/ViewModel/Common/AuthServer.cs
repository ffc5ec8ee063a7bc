/*
 * Selectable auth server choices, numbered 0 to 3.
 */
namespace Assets.ViewModel.Common
{
    public enum AuthServer
    {
        SuperTestFantasyUnity = 0,
        MeldetecServer = 1,
        RenrivoServer = 2,
        ProductionServer = 3,
    }
}
