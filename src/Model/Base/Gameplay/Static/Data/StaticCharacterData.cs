/*
 * Holds the character list and offers lookup by id.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class StaticCharacterData
    {
        #region serialization

        [Json("c")]
        public List<CharacterInfo> Characters;

        #endregion

        /// <summary>
        /// Linear scan that returns null when Characters is null or no id matches, and the first
        /// entry when ids repeat.
        /// </summary>
        public CharacterInfo Get(int id)
        {
            if (Characters == null)
                return null;

            return Characters.FirstOrDefault(x => x.Id == id);
        }
    }
}
