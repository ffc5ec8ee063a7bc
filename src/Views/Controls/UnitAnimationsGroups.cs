using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.Controls
{
    /// <summary>
    /// A static registry of animation groups keyed by unit type, one live instance per type.
    /// </summary>
    public class UnitAnimationsGroups : MonoBehaviour
    {

        public static readonly Dictionary<int, UnitAnimationsGroups> Groups = new Dictionary<int, UnitAnimationsGroups>();

        protected void Awake()
        {
            // A later instance of the same type replaces the earlier entry.
            Groups[(int) Type] = this;
        }

        protected void OnDestroy()
        {
            // Removes by type, so it also drops an entry that another instance of the same type
            // has since registered.
            Groups.Remove((int) Type);
        }

        public enum AnimationTypeList
        {
            Recon = 0,
            Pikeman = 1,
            Cavalry = 2,
            Lich = 3,
            Dragon = 4,
            TradeCar = 5
        }


        public AnimationTypeList Type;

        public List<int> Ids = new List<int>(1);
    }
}
