/*
 * Reads gift limits and platform availability from JSON fragments embedded in sign-in parameters.
 * Each entry has the form "name:json". The generic reader finds an entry by prefix and
 * deserializes the text after the first colon. Missing entries keep the defaults of 3 attempts and
 * 20 block minutes, and the daily limit stays null. IsEnabled checks the device's OS against the
 * deserialized platform list.
 */
using Json = Assets.Serialization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Login;
using Assets.Model.Common.Settings;
namespace Assets.Model.Base.Common.Settings
{
    using System.Collections.Generic;
    using Assets.Model.Base.Gameplay;
    using Assets.Model.Base.Gameplay.Login;

    public class GiftSettings
    {
        private readonly List<int> _enabledOnPlatforms;

        public readonly int? DailyLimit;
        public readonly int MaxWrongAttempts = 3;
        public readonly double BlockMinutes = 20;

        public GiftSettings(SignInResultDto dto)
        {
            this._enabledOnPlatforms = FromJsonSettings<List<int>>(dto, "gift_platforms:");
            // Field initializers run before the constructor body, so the ?? falls back to 3 here,
            // and to 20 below, when the entry is absent.
            this.MaxWrongAttempts = FromJsonSettings<int?>(dto, "gift_attempts:") ?? this.MaxWrongAttempts;
            this.BlockMinutes = FromJsonSettings<double?>(dto, "gift_blockMinutes:") ?? this.BlockMinutes;
            this.DailyLimit = FromJsonSettings<int?>(dto, "gift_dailyLimit:");
        }

        public bool IsEnabled
        {
            get
            {
                var device = AppModel.Settings.Device.DeviceType;
                // On Android and iOS the feature needs that platform's id in gift_platforms, so a
                // missing list turns it off. Any other device type is always enabled.
                switch (device)
                {
                    case DeviceOSId.Android:
                        return this.Contains(this._enabledOnPlatforms, PlatformId.Android);
                    case DeviceOSId.iOs:
                        return this.Contains(this._enabledOnPlatforms, PlatformId.iOS);
                    default:
                        return true;
                }
            }
        }

        private T FromJsonSettings<T>(SignInResultDto dto, string name)
        {
            var parameter = dto.SignInParameters.Find(p => p != null && p.StartsWith(name));
            if (parameter == null)
            {
                return default(T);
            }

            // Cuts only at the first colon, so colons inside the JSON survive;
            // "gift_platforms:[1,2]" deserializes to a list holding 1 and 2.
            int index = parameter.IndexOf(':');
            var json = parameter.Substring(index + 1);
            return Json.JsonC.FromJsonStr<T>(json);
        }

        private bool Contains(List<int> platforms, PlatformId platform)
        {
            return platforms != null && platforms.Contains((int)platform);
        }
    }
}
