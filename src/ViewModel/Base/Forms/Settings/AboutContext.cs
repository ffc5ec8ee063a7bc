/*
 * Fills the About panel each time it is enabled. Device details from the settings and from Unity's
 * SystemInfo are joined into one multi-line string, alongside the user id, bundle version and a
 * settings summary. Two handlers open the privacy policy and terms pages with Application.OpenURL.
 */
using System;
using System.Text;
using Assets.Dependencies.Build;
using Assets.Model.Base;
using Assets.Model.Base.Common.Settings;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using UnityEngine;

namespace Assets.ViewModel.Base.Forms.Settings
{
    public class AboutContext : SimpleContext
    {
        public readonly StringProperty DeviceInfo = new StringProperty();
        public readonly StringProperty UserId = new StringProperty();
        public readonly StringProperty Version = new StringProperty();
        public readonly StringProperty HiddenInfo = new StringProperty();        

        public AboutContext() { }

        /// <summary>
        /// Runs on every enable, so the values are read afresh each time the panel opens.
        /// </summary>
        protected override void OnEnabled()
        {
            var d = AppModel.Settings.Device;

            // One "Label: value" line per field; the RAM and graphics memory figures come from
            // SystemInfo, which reports them in megabytes.
            var info = new StringBuilder()
                .AppendLine("Device: " + d.Device)
                .AppendLine("DeviceType: " + d.DeviceType)
                .AppendLine("DeviceLocale: " + d.DeviceLocale)
                .AppendLine("ModelAndProduct: " + d.ModelAndProduct)
                .AppendLine("OperatingSystem: " + d.OperatingSystem)
                .AppendLine("OsVersion: " + d.OsVersion)
                .AppendLine("PushNotificationsToken: " + d.PushNotificationsToken)
                .AppendLine("VendorIdentifier: " + d.VendorIdentifier)
                .AppendLine("IncrementalVersion: " + d.IncrementalVersion)
                .AppendLine("AdvertiserIdentifier: " + d.AdvertiserIdentifier)
                .AppendLine("ApiLevel: " + d.ApiLevel)
                .AppendLine("RAM: " + SystemInfo.systemMemorySize)
                .AppendLine("Graphics memory: " + SystemInfo.graphicsMemorySize);
            DeviceInfo.Set(info.ToString());
            
            UserId.Set(string.Format("UserID: {0}", AppModel.UserId));
            Version.Set(string.Format("v.{0}", BuildSettings.BundleVersion));
            // Filled from the settings' own user-info string.
            HiddenInfo.Set(AppModel.Settings.ToUserInfoString());
        }

        /// <summary>
        /// Application.OpenURL hands the page to the device's browser, which leaves the app.
        /// </summary>
        public void OnPrivacyPolicy() { Application.OpenURL("http://company.braredex.com/privacy-policy/"); }
        public void OnTermsAndConditions() { Application.OpenURL("http://company.braredex.com/terms-of-use/"); }

        public class TypeInfo
        {
            public Type Type;
            public long Count;
            public long TotalBytes;
        }
    }
}
