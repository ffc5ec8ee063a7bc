using System.Collections.Generic;
using System.Globalization;
using Assets.Model.Gameplay.Login;

namespace Assets.Model.Base.Common.AbTests
{
    /// <summary>
    /// The A/B test groups the signed-in user belongs to, from the sign-in parameters. A user in
    /// no listed group gets the default behaviour everywhere.
    /// </summary>
    public class AbTestManager
    {
        /// <summary>
        /// Parameter "ab_test_groups:3,21" names the groups; the key is this build's choice (no copy
        /// of the client holds it).
        /// </summary>
        private const string GroupsParameter = "ab_test_groups:";

        private HashSet<AbTestGroupId> _groups = new HashSet<AbTestGroupId>();

        public bool IsUserInGroup(AbTestGroupId groupId)
        {
            return _groups.Contains(groupId);
        }

        public void Update(SignInResultDto dto)
        {
            var groups = new HashSet<AbTestGroupId>();
            var parameter = dto.SignInParameters == null ? null : dto.SignInParameters.Find(p => p != null && p.StartsWith(GroupsParameter));
            if (parameter != null)
            {
                foreach (var item in parameter.Substring(GroupsParameter.Length).Split(','))
                {
                    int id;
                    if (int.TryParse(item.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                    {
                        groups.Add((AbTestGroupId) id);
                    }
                }
            }
            _groups = groups;
        }

        public void Clear()
        {
            _groups = new HashSet<AbTestGroupId>();
        }
    }
}
