/*
 * Thin wrappers over Google Analytics and server tracking commands. Screen and event logging skip
 * empty names, and any SDK exception is caught and logged rather than passed on. Guide-button
 * tracking runs a command only while a user is active. LogRateResult sends both a server command
 * and a Rate analytics event.
 */
using System;
using System.Reflection;
using Assets.Dependencies.Advertising.GoogleAnalyticsV3;
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;
using Assets.Model.Network.GameServer;
using Assets.Model.Network.GameServer.Managers;

using System.Collections.Generic;
using System.Linq;
using Assets.Dependencies.Notifications;
using Assets.Model.Base.Common.Analytics.Commands;
using Assets.Model.Base.Common.Analytics.Data;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Tracking;
using Assets.Serialization;
namespace Assets.Model.Common.Analytics
{
    public class AnalyticsManager
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public void LogScreen(string screen)
        {
            if (string.IsNullOrEmpty(screen))
            {
                return;
            }

            try
            {
                GoogleAnalyticsV3.getInstance().LogScreen(screen);
            }
            catch (Exception e)
            {
                Log.Error("Failed to send screen to Google Analytics", e);
            }
        }

        /// <summary>
        /// Returns without sending when category or action is null or empty. Label may be null, and
        /// count defaults to 0.
        /// </summary>
        public void LogEvent(
            string category,
            string action,
            string label = null,
            long count = 0)
        {
            if (string.IsNullOrEmpty(category))
            {
                Log.Warn("Empty category name");
                return;
            }

            if (string.IsNullOrEmpty(action))
            {
                Log.Warn("Empty action name");
                return;
            }

            try
            {
                GoogleAnalyticsV3.getInstance().LogEvent(category, action, label, count);
            }
            catch (Exception e)
            {
                Log.Error("Failed to send event to Google Analytics", e);
            }
        }

        /// <summary>
        /// Any failure, including one thrown by the command, is logged and swallowed.
        /// </summary>
        public void TrackGuideButton(GuideButtonType type)
        {
            try
            {
                if (!AppModel.IsActive) return;

                var cmd = new TrackGuideButtonClickCmd(type);
                cmd.Execute();
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        /// <summary>
        /// Unlike the other methods, this one does not catch. An exception from the command stops
        /// the method before the analytics event is logged.
        /// </summary>
        public void LogRateResult(RateType type, int mark, bool isGood)
        {
            new TrackRateResultCmd(type, mark, isGood).Execute();

            string actionIdentifier = RateTypeHelper.GetTypeName(type);
            LogEvent(EventCategory.Rate.ToString(), actionIdentifier);
        }
    }
}
