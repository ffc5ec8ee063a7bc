/*
 * Holds one troop kind filter button. Set stores the kind and the two callbacks and turns the
 * button off, SetSelection records on or off, and OnClick chooses a callback by that state.
 */
using System;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.TroopsSending
{
    /// <summary>
    /// One troop kind button of the sending form; a click asks the form to select the kind's
    /// troops, or to unselect them when they are selected.
    /// </summary>
    public class TroopsSendingFilterItemContext : SimpleContext
    {
        public readonly IntProperty KindIdIndex = new IntProperty();
        public readonly IntProperty SelectionStateid = new IntProperty();

        public TroopsKindId KindId { get; private set; }

        private Action<TroopsKindId> _onSelect;
        private Action<TroopsKindId> _onUnselect;

        public TroopsSendingFilterItemContext Set(TroopsKindId kindId, Action<TroopsKindId> onSelect, Action<TroopsKindId> onUnselect)
        {
            KindId = kindId;
            // The view gets the kind as its enum number.
            KindIdIndex.Set((int)kindId);
            _onSelect = onSelect;
            _onUnselect = onUnselect;
            // A new or reused item always starts off, whatever its state was before.
            SetSelection(false);
            return this;
        }

        public void SetSelection(bool isOn)
        {
            SelectionStateid.Set((int)(isOn ? TroopsSendingFilterItemState.OnState : TroopsSendingFilterItemState.OffState));
        }

        public void OnClick()
        {
            // OnState sends the click to the unselect callback and any other state to select. The
            // click never changes SelectionStateid itself, so the button's state changes only when
            // SetSelection is called.
            var handler = SelectionStateid == (int)TroopsSendingFilterItemState.OnState ? _onUnselect : _onSelect;
            // With no callback for that direction, the click does nothing.
            if (handler != null)
                handler(KindId);
        }
    }
}
