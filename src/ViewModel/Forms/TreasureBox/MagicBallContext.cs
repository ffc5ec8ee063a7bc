/*
 * Represents one clickable ball. Set stores its id and callback, and a click passes that id back
 * to the callback, so Set must run before any click.
 */
using System;
using Assets.Model;
using Assets.ViewModel.Common.Contextes;

namespace Assets.ViewModel.Forms.TreasureBox
{
	public class MagicBallContext : SimpleContext, ISettableContext<MagicBallContext.Paparms>
	{
		private Action<int> _callbackHandler;
		int _ballID;
		
		public void Set(Paparms data)
		{
			_ballID = data.BallID;
			_callbackHandler = data.CallbackHanlerl;
		}
		
		public void OnMagicBallClickHandler()
		{
			_callbackHandler(_ballID);
		}

		public class Paparms
		{
		    public int BallID;
		    public Action<int> CallbackHanlerl;
		}
	}
}
