using System;
using Assets.Model.Common.Settings;
using Assets.Model.Base.Gameplay.Login;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Popups
{
	/// <summary>
	/// One server of the server selection popup: its name and population and whether this device
	/// has a user on it. Clicking it tells the popup through OnSelection.
	/// </summary>
	public class ServerSelectionItemContext : SimpleContext, ISettableContext<ServerSelectionItemContext.Params>
	{
		public class Params
		{
			public GameCluster ServerInfo;
			public DeviceUser DeviceUser;
		}

		public event Action<ServerSelectionItemContext> OnSelection;

		public readonly StringProperty Name = new StringProperty();
		public readonly StringProperty Population = new StringProperty();
		public readonly BoolProperty HasUser = new BoolProperty();
		public readonly BoolProperty IsSelected = new BoolProperty();

		public Params ClusterInfo { get; private set; }

		public void Set(Params value)
		{
			ClusterInfo = value;
			var details = value.ServerInfo != null ? value.ServerInfo.Details : null;
			Name.Set(details != null ? details.Name : string.Empty);
			Population.Set(details.GetLocalizedPopulation());
			HasUser.Set(value.DeviceUser != null);
			IsSelected.Set(false);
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
