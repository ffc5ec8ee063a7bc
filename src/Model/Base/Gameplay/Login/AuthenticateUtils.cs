namespace Assets.Model.Base.Gameplay.Login
{
    using System;
    using System.Reflection;
    using Common;
    using Common.Events;
    using Common.Logging;
    using Common.Settings;
    using Assets.Serialization;

    public static class AuthenticateUtils
    {
        public static AuthOption Option = AuthOption.Default;

        public enum AccountType
        {
            Guest           = 0,
            Authorized      = 1,
            Empty           = 2
        }

        public enum AuthOption
        {
            Default = 0,
            ClearLogin, 
            InteractionRequired, 
            ForceLogin, 
        }

        const string CredentialsSettingsKeyFormat = "AuthenticateCmd_{0}";
        const string ClientDataKey = "AuthenticateCmd_ClientDataKey";
        
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static void InitCredentials()
        {
            if (AppModel.Settings.AuthServer.Credentials != null) return;

            var credentials = LoadCredential(AccountType.Authorized);
            if (credentials != null)
            {
                AppModel.Settings.AuthServer.Credentials = credentials;
                return;
            }

            credentials = LoadCredential(AccountType.Guest);
            if (credentials != null)
            {
                AppModel.Settings.AuthServer.Credentials = credentials;
                return;
            }

            AppModel.Settings.AuthServer.Credentials = new AuthServerUserCredentials();
            StaticEvent.DispatchEnqueue(GlobalEventGameLoadingProgress.CheckCredentials);
        }

        public static AuthServerUserCredentials GetGuestCredentials()
        {
            return LoadCredential(AccountType.Guest);
        }

        public static AuthServerUserCredentials GetAuthorizedCredentials()
        {
            return LoadCredential(AccountType.Authorized);
        }

        public static void SaveCredentials(AccountType account, AuthServerUserCredentials credentials)
        {
            AppModel.MainThread.DispatchOrEnqueue("Save credentials", () =>
            {
                var s = (credentials != null) ? credentials.ToJsonStr() : string.Empty;

                Log.InfoFormat("Save AuthUserCredentials for {0}", account.ToString());
                AppModel.Settings.Local.SetString(string.Format(CredentialsSettingsKeyFormat, (int)account), s);
                AppModel.Settings.Local.Save();

                AppModel.Settings.Cloud.SetString(string.Format(CredentialsSettingsKeyFormat, (int)account), s);
                AppModel.Settings.Cloud.Save();
            });
        }

        static AuthServerUserCredentials LoadCredential(AccountType account)
        {
            AuthServerUserCredentials credentials = null;

            try
            {
                var s = AppModel.Settings.Local.GetString(string.Format(CredentialsSettingsKeyFormat, (int)account));
                if (!string.IsNullOrEmpty(s))
                {
                    credentials = s.FromJsonStr<AuthServerUserCredentials>();
                }
                Log.InfoFormat("AuthUserCredentials for {0} from local storage", account.ToString());
            }
            catch
            {
                Log.ErrorFormat("Failed to load local saved user auth credentials! Saved data will be reseted!\nAccount: '{0}'",
                                account.ToString());
                SaveCredentials(account, null);
                return null;
            }

            try
            {
                if (credentials == null)
                {
                    var s = AppModel.Settings.Cloud.GetString(string.Format(CredentialsSettingsKeyFormat, (int)account));
                    if (!string.IsNullOrEmpty(s))
                    {
                        credentials = s.FromJsonStr<AuthServerUserCredentials>();
                    }
                    Log.InfoFormat("AuthUserCredentials for {0} from cloud storage", account.ToString());
                }
            }
            catch
            {
                Log.ErrorFormat("Failed to load cloud saved user auth credentials! Saved data will be reseted!\nAccount: '{0}'",
                                account.ToString());
                SaveCredentials(account, null);
                return null;
            }

            return credentials;
        }

        public static ClientData PushCredentialsToClientData(ClientData data, AuthServerUserCredentials credentials)
        {
            data = data ?? new ClientData();
            data.Accounts = data.Accounts ?? new System.Collections.Generic.List<AuthServerUserCredentials>();

            if (credentials != null)
            {
                data.Accounts.RemoveAll(c => c.AuthSecurityKey == credentials.AuthSecurityKey);
                data.Accounts.Insert(0, credentials);

                if (data.Accounts.Count >= 10)
                {
                    data.Accounts = data.Accounts.GetRange(0, 10);
                }
            }

            return data;
        }

        public static void SaveClientData(ClientData data)
        {
            AppModel.MainThread.DispatchOrEnqueue("Save ClientData", () =>
            {
                var s = (data != null) ? data.ToJsonStr() : string.Empty;

                AppModel.Settings.Local.SetString(ClientDataKey, s);
                AppModel.Settings.Local.Save();

                AppModel.Settings.Cloud.SetString(ClientDataKey, s);
                AppModel.Settings.Cloud.Save();

                Log.InfoFormat("Save ClientData");
            });
        }

        public static ClientData LoadClientData()
        {
            try
            {
                bool needResetGUID = false;
                var s = AppModel.Settings.Local.GetString(ClientDataKey);
                if (string.IsNullOrEmpty(s))
                {
                    needResetGUID = true;
                    s = AppModel.Settings.Cloud.GetString(ClientDataKey);
                }
                Log.InfoFormat("Load ClientData");
                ClientData data = null;
                if (!string.IsNullOrEmpty(s))
                {
                    data = s.FromJsonStr<ClientData>();
                }
                data = data ?? new ClientData();

                if (string.IsNullOrEmpty(data.ClientGUID) || needResetGUID)
                {
					data.ClientGUID = Guid.NewGuid().ToString();
                    Log.InfoFormat("Generate GUID: {0}", data.ClientGUID);
                }

                return data;
            }
            catch
            {
                Log.Error("Failed to load ClientData! Saved data will be reseted!");
                SaveClientData(null);
                return null;
            }
        }
    }
}
