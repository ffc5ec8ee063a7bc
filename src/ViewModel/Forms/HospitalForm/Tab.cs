/*
 * Hospital form tabs; BuildingInfo is 0, the default.
 */
namespace Assets.ViewModel.Forms.HospitalForm
{
    public enum Tab
    {
        BuildingInfo,
        Hospital
    }
}
