namespace Assets.Model.Base.Gameplay.Alliances.Notifications
{
    /// <summary>
    /// What changed in the alliance, told by a server notification.
    /// </summary>
    public enum AllianceNotificationType
    {
        CityCreated,
        CityUpgradeStarted,
        CityUpgradeFinished,
        CityUpgradeInterrupted,
        CityDowngraded,
        CityTeleported,
        CityUnitsChanged,
        CityTechnologyUpgradeStarted,
        CityTechnologyUpgradeFinished,
        CityRefreshEffectiveLevels,
        AllianceResourcesChanged,
        AllianceEnemyCityDowngraded
    }
}
