/*
 * Reads inventory options from sign-in parameters. The on switch is an exact entry, and three
 * numeric values are found by key prefix in "key:value" entries. Each builder writes its field
 * only when the entry exists and its value parses. Otherwise the field keeps its zero default: a
 * zero TimeSpan or 0.
 */
using Assets.Model.Gameplay.Login;
namespace Assets.Model.Base.Common.Settings
{
    using System;
    using Assets.Model.Base.Gameplay.Login;

    public class InventorySettings
    {
        public bool Enabled;
        public TimeSpan StorageTime;
        public int PurchaseStorageSlotCount;
        public long FirstPowderSec;

        public InventorySettings(SignInResultDto dto)
        {
            this.Enabled = dto.SignInParameters.Contains("inventory_settings_enabled");
            BuildStorageTime(dto);
            BuildPurchaseStorageSlotCount(dto);
            BuildFirstPowderSec(dto);
        }

        private void BuildStorageTime(SignInResultDto dto)
        {
            // This uses a prefix match, unlike the exact match for Enabled. A bare key without a
            // value is found, but it leaves the field unchanged because the split yields only one
            // part.
            var parameter = dto.SignInParameters.Find(p => p != null && p.StartsWith("inventory_keep_dropped_item_sec"));
            if (parameter == null)
            {
                return;
            }

            var args = parameter.Split(new[] { ':' });
            double value;
            // For example, "inventory_keep_dropped_item_sec:3600" gives a StorageTime of one hour,
            // and fractional seconds are kept because the value is parsed as a double.
            if (args.Length > 1 && Double.TryParse(args[1], out value))
            {
                this.StorageTime = TimeSpan.FromSeconds(value);
            }
        }

        private void BuildPurchaseStorageSlotCount(SignInResultDto dto)
        {
            var parameter = dto.SignInParameters.Find(p => p != null && p.StartsWith("inventory_purchase_storage_slot_count"));
            if (parameter == null)
            {
                return;
            }

            var args = parameter.Split(new[] { ':' });
            int value;
            if (args.Length > 1 && Int32.TryParse(args[1], out value))
            {
                this.PurchaseStorageSlotCount = value;
            }
        }

        private void BuildFirstPowderSec(SignInResultDto dto)
        {
            var parameter = dto.SignInParameters.Find(p => p != null && p.StartsWith("inventory_first_powder_sec"));
            if (parameter == null)
            {
                return;
            }

            var args = parameter.Split(new[] { ':' });
            int value;
            if (args.Length > 1 && Int32.TryParse(args[1], out value))
            {
                this.FirstPowderSec = value;
            }
        }
    }
}
