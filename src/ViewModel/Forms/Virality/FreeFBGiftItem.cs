/*
 * A list item for a received free gift or for a friend entry in the virality form. One Set
 * overload takes a social id and name and marks the item selected. The other takes a gift: it
 * copies the gift's ids and resources, names the sender from Facebook notes, checks the bonus
 * window and subscribes to normalized refresh. While the bonus window is open, refresh updates a
 * countdown. Once it closes, the resources are recalculated through the user's stats and the
 * subscription stops.
 */
using System;
using System.Globalization;
using Assets.Model.Common.Localization;
using Assets.Model.Common.SocialInteraction.Facebook;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Misc.FreeGifts;
using Assets.Model.Gameplay.Stats;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.Model;

namespace Assets.ViewModel.Forms.Virality
{
	public class FreeFBGiftItem : RefreshableContext
	{
		private string _socialId;
		private string _fbId;
		private string _socialRequestId;

		private FreeGift _gift;
		
		public readonly BoolProperty IsDummy = new BoolProperty();
		public readonly BoolProperty Selected = new BoolProperty();
		public readonly BoolProperty HasBonus = new BoolProperty();
		public readonly StringProperty Name = new StringProperty();
		public readonly StringProperty BonusTime = new StringProperty();

		/// <summary>
		/// Starts at zero and is replaced by the gift's resources, or later by the recalculated
		/// value for an expired bonus.
		/// </summary>
		private Resources _giftResources = Assets.Model.Gameplay.Common.Resources.Zero;
		
		public readonly AvatarContext Avatar = new AvatarContext();

		public readonly ResourcesContext Resources = new ResourcesContext();

		public event Action SelectionChanged;

		public Resources GiftResources
		{
			get { return _giftResources; }
		}

		public string FacebookId
		{
			get { return _fbId; }
		}

		public string FromSocialId
		{
			get { return _socialId; }
		}

		public string SocialRequestId
		{
			get { return _socialRequestId; }
		}

		public FreeFBGiftItem Set(string userId, string userName)
		{
			_socialId = userId;
			FacebookNote note = AppModel.Social.Facebook.Notes.GetBySocialId(userId);

			// Stays null when no Facebook note exists for this social id.
			_fbId = note != null ? note.Id.ToString(CultureInfo.InvariantCulture) : null;
			
			Name.Set(userName);
			Avatar.Set(AppModel.UserNotes.GetBySocialId(userId));
			
			Selected.Set(true);
			
			return this;
		}

		/// <summary>
		/// A dummy item is unselected and keeps no gift, ids or resources, and it never subscribes
		/// to refresh.
		/// </summary>
		public FreeFBGiftItem Set(UserReadContext user, FreeGift gift, bool isDummy = false)
		{
			IsDummy.Set(isDummy);
			Selected.Set(!isDummy);
			
			if (!IsDummy)
			{
				_gift = gift;

				_socialId = gift.FromSocialId;
				_socialRequestId = gift.SocialRequestId;

				_giftResources = gift.Resources;
				
				Resources.Set(gift.Resources);
			
				FacebookNote note = AppModel.Social.Facebook.Notes.GetBySocialId(gift.FromSocialId);
				if (note != null)
				{
					_fbId = note.Id.ToString(CultureInfo.InvariantCulture);
					// The name is set only when a note is found; otherwise Name keeps its previous
					// value.
					Name.Set(string.Format(Localizer.Instance.Localize("forms-viralityForm-friendSentGift"), note.Name));
				}
			
				Avatar.Set(AppModel.UserNotes.GetBySocialId(gift.FromSocialId));
			
				CheckBonus(user);
				
				Subscriber.EnableOnNormalized(user);
			}
			
			return this;
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			CheckBonus(user);

			if (HasBonus.Value)
			{
				// The countdown is the gift's creation time plus BonusPeriod, minus the
				// normalization time.
				var bonusTime = (_gift.DateCreatedRaw.Add(StatsWrapperReadOnly.BonusPeriod) - user.Normalization.Time);
				BonusTime.Set(Model.Common.Misc.DateFormatHelper.GetDateTimeString(bonusTime, Model.Common.Misc.DateFormatModes.Full, false));
			}
			else
			{
				Subscriber.DisableOnNormalized();
			}
		}

		private void CheckBonus(UserReadContext user)
		{
			HasBonus.Set(_gift != null && user.Stats.IsBonusGiftRequest(_gift.DateCreated));

			// Outside the bonus window, the displayed resources come from RecalculateExpiredGift
			// instead of the gift's own values.
			if (!HasBonus)
			{
				_giftResources = user.Stats.RecalculateExpiredGift(_gift);
				Resources.Set(_giftResources);
			}
		}

		/// <summary>
		/// Dummy items ignore this, and unlike SelectItem it does not raise SelectionChanged.
		/// </summary>
		public void SetItemSelection(bool selected)
		{
			if (IsDummy.Value)
			{
				return;
			}
			
			Selected.Set(selected);
		}

		public void SelectItem()
		{
			Selected.Set(!Selected.Value);
			if (SelectionChanged != null)
				SelectionChanged();
		}

		public void OnSendInvites()
		{
			AppModel.Social.Facebook.SendInvites();
		}
	}
}
