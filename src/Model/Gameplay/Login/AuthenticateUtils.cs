/*
 * Stores and restores auth credentials and client data in both local and cloud settings, reading
 * local first and falling back to cloud. InitCredentials fills
 * AppModel.Settings.AuthServer.Credentials once, preferring an authorized account over a guest
 * one. It and both Get methods read through LoadCredential. Both save methods write the same
 * string to local and cloud inside a delegate handed to AppModel.MainThread.DispatchOrEnqueue.
 * When stored data cannot be loaded it is wiped by saving null, and the load returns null. The
 * static Option field is shared state that LoginCmd sets after failed logins.
 */
using System;
using System.Collections.Generic;
using Assets.Build;
using Assets.Model.Common;
using Assets.Model.Common.Events;
using Assets.Model.Common.Settings;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Login
{
    public static class AuthenticateUtils
    {
        private static readonly Assets.Dependencies.Logging.ILog Log = Assets.Model.Common.Logging.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Each member's integer value is put into CredentialsSettingsKeyFormat, so Guest is stored
        /// under AuthenticateCmd_0 and Authorized under AuthenticateCmd_1; reordering the members
        /// would point them at other keys.
        /// </summary>
        public enum AccountType
        {
            Guest,
            Authorized,
            Empty
        }

        public enum AuthOption
        {
            Default,
            ClearLogin,
            InteractionRequired,
            ForceLogin,
            Normal,
            StrictInteractionRequired
        }

        /// <summary>
        /// LoginCmd sets this to InteractionRequired after a partial authentication or a failed
        /// login, before restarting the app view model.
        /// </summary>
        public static AuthOption Option;

        private const string CredentialsSettingsKeyFormat = "AuthenticateCmd_{0}";
        private const string ClientDataKey = "AuthenticateCmd_ClientDataKey";

        /// <summary>
        /// Does nothing when credentials are already set. Otherwise the authorized account wins
        /// over the guest one. Empty credentials are installed and the CheckCredentials progress
        /// event is dispatched only when neither account loads.
        /// </summary>
        public static void InitCredentials() 
        {
            if (AppModel.Settings.AuthServer.Credentials != null) {
                return;
            }
            var credential = LoadCredential(AccountType.Authorized);
            if(credential != null)
            {
                AppModel.Settings.AuthServer.Credentials = credential;
                return;
            }
            
            credential = LoadCredential(AccountType.Guest);
            if(credential != null)
            {
                AppModel.Settings.AuthServer.Credentials = credential;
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

        /// <summary>
        /// Null credentials are written as an empty string, which LoadCredential reads as no
        /// credential, so SaveCredentials(account, null) erases that account in both stores. The
        /// log line says only empty or set, not the data itself.
        /// </summary>
        public static void SaveCredentials(AccountType account, AuthServerUserCredentials credentials) 
        {
            AppModel.MainThread.DispatchOrEnqueue("Save credentials", () => {
                var data = credentials != null ? credentials.ToJsonStr() : String.Empty;
                Log.InfoFormat("Save AuthUserCredentials for {0}: {1}", account.ToString(), String.IsNullOrEmpty(data) ? "empty" : "set");
                AppModel.Settings.Local.SetString(String.Format(CredentialsSettingsKeyFormat, (int)account), data);
                AppModel.Settings.Local.Save();

                AppModel.Settings.Cloud.SetString(String.Format(CredentialsSettingsKeyFormat, (int)account), data);
                AppModel.Settings.Cloud.Save();
      
            });
        }

        /// <summary>
        /// The cloud copy is read only when the local one is empty. A failure in either store logs
        /// an error, clears that account in both stores and returns null; a local failure skips the
        /// cloud read. Returns null when both stores are empty.
        /// </summary>
        private static AuthServerUserCredentials LoadCredential(AccountType account)
        {
            AuthServerUserCredentials result = null;
            try
            {
                var data = AppModel.Settings.Local.GetString(String.Format(CredentialsSettingsKeyFormat, (int)account));
                if (!String.IsNullOrEmpty(data))
                {
                    result = data.FromJsonStr<AuthServerUserCredentials>();
                }
                Log.InfoFormat("AuthUserCredentials for {0} from local storage: {1}", account.ToString(), String.IsNullOrEmpty(data) ? "empty" : "found");
            }
            catch
            {
                Log.ErrorFormat(
                    "Failed to load local saved user auth credentials! Saved data will be reseted!\nAccount: '{0}'",
                    account.ToString());
                SaveCredentials(account, null);
                return null;
            }
            try
            {
                if(result == null) {
                    var data = AppModel.Settings.Cloud.GetString(String.Format(CredentialsSettingsKeyFormat, (int)account));
                    if (!String.IsNullOrEmpty(data))
                    {
                        result = data.FromJsonStr<AuthServerUserCredentials>();
                    }
                    Log.InfoFormat("AuthUserCredentials for {0} from cloud storage: {1}", account.ToString(), String.IsNullOrEmpty(data) ? "empty" : "found");
                }
            }
            catch
            {
                Log.ErrorFormat(
                    "Failed to load cloud saved user auth credentials! Saved data will be reseted!\nAccount: '{0}'",
                    account.ToString());
                SaveCredentials(account, null);
                return null;

            }

            return result;
        }

        /// <summary>
        /// Keeps a most-recent-first list of at most 10 accounts, keyed by AuthSecurityKey. An
        /// entry with the same key is removed before the new one goes to the front. For example, 10
        /// stored accounts plus a new key give 11, and GetRange keeps the first 10, dropping the
        /// last. A null data object or Accounts list is replaced by a new one, and null credentials
        /// leave the list as it is. The object passed in is changed in place and returned.
        /// </summary>
        public static ClientData PushCredentialsToClientData(ClientData data, AuthServerUserCredentials credentials) 
        {
            data = data ?? new ClientData();
            data.Accounts = data.Accounts ?? new List<AuthServerUserCredentials>();
            if(credentials != null) 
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

        /// <summary>
        /// Null data is saved as an empty string, which LoadClientData treats as nothing stored.
        /// </summary>
        public static void SaveClientData(ClientData data)
        {
            AppModel.MainThread.DispatchOrEnqueue("Save ClientData", () => {
                var clientData = data != null ? data.ToJsonStr() : String.Empty;

                AppModel.Settings.Local.SetString(ClientDataKey, clientData);
                AppModel.Settings.Local.Save();

                AppModel.Settings.Cloud.SetString(ClientDataKey, clientData);
                AppModel.Settings.Cloud.Save();
                Log.InfoFormat("Save ClientData: {0}", data != null ? data.ClientGUID : String.Empty);
            });
        }

        /// <summary>
        /// With nothing stored this returns a new ClientData with a new GUID. Only a failure
        /// returns null, after the stored data is wiped in both stores.
        /// </summary>
        public static ClientData LoadClientData()
        {
            try
            {
                // Set when the local value is empty, whatever the cloud holds. It later forces a
                // new ClientGUID, so data recovered from cloud gets a fresh GUID.
                bool cloudWasEmpty = false;
                var clientData = AppModel.Settings.Local.GetString(ClientDataKey);
                if (String.IsNullOrEmpty(clientData))
                {
                    cloudWasEmpty = true;
                    clientData = AppModel.Settings.Cloud.GetString(ClientDataKey);
                }
                Log.InfoFormat("Load ClientData: {0}", String.IsNullOrEmpty(clientData) ? "empty" : "found");
                ClientData data = null;
                if (!String.IsNullOrEmpty(clientData))
                {
                    data = clientData.FromJsonStr<ClientData>();
                }
                data = data ?? new ClientData();
                // A new GUID is also assigned when the stored data has no ClientGUID.
                if (String.IsNullOrEmpty(data.ClientGUID) || cloudWasEmpty)
                {
                    data.ClientGUID = System.Guid.NewGuid().ToString();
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
