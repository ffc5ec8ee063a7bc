/*
 * Fills read-only text for an about screen each time the context is enabled. It builds a
 * multi-line device summary from the stored device settings plus memory sizes reported by the
 * engine, and it also sets the user id, the bundle version and a summary of the settings. Two
 * handlers open external policy pages through the engine's URL opener.
 */
using System;
using System.Text;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Misc;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using UnityEngine;

namespace Assets.ViewModel.Forms.Settings
{
    public class AboutContext : SimpleContext
    {
        /// <summary>
        /// Pairs a type with a count and a total byte size.
        /// </summary>
        public class TypeInfo
        {
            public Type Type;
            public long Count;
            public long TotalBytes;
        }

        public readonly StringProperty DeviceInfo = new StringProperty();
        public readonly StringProperty UserId = new StringProperty();
        public readonly StringProperty Version = new StringProperty();
        public readonly StringProperty HiddenInfo = new StringProperty();

        protected override void OnEnabled()
        {
            var deviceData = AppModel.Settings.Device;
            // One labelled line per field, each ended by AppendLine, so the text can be shown as a
            // block.
            DeviceInfo.Set(new StringBuilder()
                .AppendLine("Device: " + deviceData.Device)
                .AppendLine("DeviceType: " + deviceData.DeviceType)
                .AppendLine("DeviceLocale: " + deviceData.DeviceLocale)
                .AppendLine("ModelAndProduct: " + deviceData.ModelAndProduct)
                .AppendLine("OperatingSystem: " + deviceData.OperatingSystem)
                .AppendLine("OsVersion: " + deviceData.OsVersion)
                .AppendLine("PushNotificationsToken: " + deviceData.PushNotificationsToken)
                .AppendLine("VendorIdentifier: " + deviceData.VendorIdentifier)
                .AppendLine("IncrementalVersion: " + deviceData.IncrementalVersion)
                .AppendLine("AdvertiserIdentifier: " + deviceData.AdvertiserIdentifier)
                .AppendLine("ApiLevel: " + deviceData.ApiLevel)
                .AppendLine("RAM: " + SystemInfo.systemMemorySize)
                .AppendLine("Graphics memory: " + SystemInfo.graphicsMemorySize)
                .ToString());

            UserId.Set($"UserID: {AppModel.UserId}");
            Version.Set($"v.{CurrentBundleVersion.Version}");
            // Kept apart from DeviceInfo; its text comes entirely from the settings' own summary
            // method.
            HiddenInfo.Set(AppModel.Settings.ToUserInfoString());
        }

        public void OnPrivacyPolicy()
        {
            Application.OpenURL("http://company.example/privacy-policy/");
        }

        public void OnTermsAndConditions()
        {
            Application.OpenURL("http://company.example/terms-of-use/");
        }
    }
}
