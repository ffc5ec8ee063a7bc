/*
 * JSON model of the welcome-screen response: a group type, optional text fields and a user count.
 * GetTestingGroup reduces it to one int group id.
 */
using Assets.Serialization;
using UnityEngine;

namespace Assets.Model.Base.Gameplay.ABTesting
{
    public class IntroTestingData
    {
        [Json("gi")]
        public ABIntroTestingGroup GroupType;

        [Json("nd")]
        public NewIntroData Data;

        // The "uc" key is this build's choice (no copy holds it).
        [Json("uc")]
        public long UsersCount;

        /// <summary>
        /// Null data, or a non-Default group with no Data, gives -1. The Default group gives 0
        /// whatever Data holds. Otherwise the result is Data.GroupId, so a non-Default group whose
        /// Data.GroupId is 2 gives 2.
        /// </summary>
        public static int GetTestingGroup(IntroTestingData data)
        {
            if (data == null)
            {
                return -1;
            }
            
            if (data.GroupType == ABIntroTestingGroup.Default)
            {
                return 0;
            }

            if (data.Data == null)
            {
                return -1;
            }
            
            return data.Data.GroupId;
        }

        public class NewIntroData
        {
            [Json("id")]
            public int GroupId;

            [Json("fmt")]
            public string FirstMainText;

            [Json("smt")]
            public string SecondMainText;

            [Json("tmt")]
            public string ThirdMainText;

            [Json("pt")]
            public string ProgressText;

            [Json("ft")]
            public string FacebookButtonText;

            [Json("nt")]
            public string NewGameButtonText;

            [Json("it")]
            public string BraredexIdText;

            [Json("gn")]
            public string GiftText;

            /// <summary>
            /// GiftType is read as an int, while GiftCount arrives as a string.
            /// </summary>
            [Json("gt")]
            public int GiftType;

            [Json("gc")]
            public string GiftCount;
        }
    }
}
