/*
 * Asks the server to set the user's locale and, after an OK reply, copies it into the stored
 * game-server credentials. A null or empty locale is checked only in OnOk, which throws instead of
 * storing it.
 */
using System;
using Assets.Model.Common.Analytics;
using Assets.Model.Network.GameServer;
using Void = Assets.Model.Network.GameServer.Void;

namespace Assets.Model.Gameplay.Misc
{
    public class SetUserLocaleCmd : GameCmd<string, Void>
    {
        private readonly string _locale;

        public SetUserLocaleCmd(string locale)
        {
            EventCategory = EventCategory.Settings;

            _locale = locale;
            Init("SetUserLocale", locale);
        }

        protected override void OnOk(Void result)
        {
            if (String.IsNullOrEmpty(_locale))
            {
                throw new NullReferenceException("SetUserLocaleCmd: _locale is null or empty.");
            }
            AppModel.Settings.GameServer.Credentials.Locale = _locale;
        }
    }
}
