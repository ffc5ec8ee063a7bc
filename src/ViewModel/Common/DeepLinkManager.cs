using System;
using Assets.Model.Base.Gameplay.DeepLinking;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Controls.MainScene.AutoOpenQueries;

namespace Assets.ViewModel.Common
{
	/// <summary>
	/// The link the app was opened with; the main scene's auto-open queue reads it once and opens
	/// the form the link names (its f parameter) in place of the usual forms.
	/// </summary>
	public class DeepLinkManager
	{
		public string Data;

		public AutoOpenQuery TryParseQueryFromData()
		{
			if (string.IsNullOrEmpty(Data))
				return null;
			var data = DeepLinkData.CreateFromUrlData(Data);
			Data = null;
			if (!Enum.IsDefined(typeof(FormType), data.FormTarget))
				return null;
			return new AutoOpenFormQuery((FormType)data.FormTarget);
		}
	}
}
