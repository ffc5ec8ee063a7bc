/*
 * Renames the dragon; the first rename is free and later ones cost gold. Validate rejects a null
 * or empty name and, when a price applies, stores it and checks that the user can pay. PreEdit
 * sets the name, increments the rename count and spends any price, and Undo reverses these steps.
 */
using Assets.Model.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Network.GameServer;
using Assets.Serialization;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay;

namespace Assets.Model.Base.Gameplay.Dragon.Commands
{
    public class DragonRenameCmd : UserEditCmd<DragonRenameCmd.Input, Void>
    {
        private Resources _price;

        /// <summary>
        /// Name before PreEdit, restored by Undo.
        /// </summary>
        private string _oldName;

        public DragonRenameCmd(string newName)
        {
            Input input = new Input();
            input.Name = newName;
            this.Init("RenameDragon", input);
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            if (string.IsNullOrEmpty(input.Name))
            {
                throw new ClientLogicException(ErrorCode.Dragon_InvalidName, "Invalid dragon name");
            }
            // With a rename count of zero no price is set, so _price stays null and PreEdit and
            // Undo skip the payment.
            if (user.Dragon.RenameCount > 0)
            {
                this._price = Resources.FromGoldMoney(AppModel.Settings.Features.Dragon.RenamePrice);
                if (!user.Resources.IsEnough(this._price))
                {
                    throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough money to rename dragon");
                }
            }
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            this._oldName = user.Dragon.Name;
            user.Dragon.Name = input.Name;
            user.Dragon.RenameCount++;
            if (this._price != null)
            {
                user.Resources.Substract(this._price);
            }
            user.Dragon.OnChanged.Enqueue();
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            user.Dragon.Name = this._oldName;
            // Decrementing returns the count to its earlier value, so a free first rename is still
            // free after an undo.
            user.Dragon.RenameCount--;
            if (this._price != null)
            {
                user.Resources.Add(this._price);
            }
            user.Dragon.OnChanged.Enqueue();
            return;
        }

        public class Input
        {
            [JsonAttribute("n")]
            public string Name;
        }
    }
}
