using System;
using Assets.Model.Common.Settings;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.Settings
{
    /// <summary>
    /// One server in the server selection list; a click reports the item to the list, which
    /// marks the selection.
    /// </summary>
    public class ServerSelectionItemContext : SimpleContext, ISettableContext<ServerSelectionItemContext.Params>
    {
        public class Params
        {
            public GameCluster ServerInfo;
            public DeviceUser DeviceUser;
        }

        public event Action<ServerSelectionItemContext> OnSelection;

        public readonly ServerInfoContext Server = new ServerInfoContext();
        public readonly BoolProperty IsSelected = new BoolProperty();
        public readonly BoolProperty HasUser = new BoolProperty();

        public Params ClusterInfo { get; private set; }

        public void Set(Params data)
        {
            ClusterInfo = data;
            Server.Set(data.ServerInfo, null);
            HasUser.Set(data.DeviceUser != null);
        }

        public void SetIsSelected(bool isSelected)
        {
            IsSelected.Set(isSelected);
        }

        public void OnClick()
        {
            if (OnSelection != null)
                OnSelection(this);
        }
    }
}
