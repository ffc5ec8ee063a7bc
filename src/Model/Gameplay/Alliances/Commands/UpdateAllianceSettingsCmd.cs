/*
 * Sends new alliance settings to the server and mirrors them into the local alliance after
 * success. The constructor fills Input, may overwrite NewMembersEnabled from the current user
 * data, and then calls Init. OnOkPartial copies each non-null field to the alliance and always
 * writes NewMembersEnabled.
 */
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Commands {
    public class UpdateAllianceSettingsCmd : AllianceCmd<UpdateAllianceSettingsCmd.Input> {
        private readonly Input _input;


        public UpdateAllianceSettingsCmd(string description, string extentedDescription, int requiredMemberLevel = -1, bool newMembersEnabled = true, AllianceLanguage language = AllianceLanguage.English, AllianceAcademyData academyData = null) {
            _input = new Input {
                Description = description,
                ExtendedDescription = extentedDescription,
                RequiredMemberLevel = requiredMemberLevel,
                NewMembersEnabled = newMembersEnabled,
                Language = language,
                AcademyData = academyData
            };
            // When a description is given, the newMembersEnabled argument is replaced by the value
            // already stored, so an edit of the description keeps the current setting. For
            // example, passing false with description "x" while the alliance has true sends true.
            using (var user = AppModel.ReadUser()) {
                if (_input.Description != null) {
                    _input.NewMembersEnabled = user.Alliance.Membership.NewMembersEnabled;
                }
            }
            Init("Alliance.UpdateSettings", _input);
        }


        protected override void OnOkPartial() {
            using (var user = AppModel.EditUser()) {
                if (_input.Description != null) { user.Alliance.Appearance.Description = _input.Description; }
                if (_input.ExtendedDescription != null) { user.Alliance.Appearance.ExtendedDescription = _input.ExtendedDescription; }
                // RequiredMemberLevel and Language are filled from non-nullable parameters in the
                // constructor, so these two checks pass for every command built here. Omitting
                // requiredMemberLevel writes -1.
                if (_input.RequiredMemberLevel != null) { user.Alliance.Membership.RequiredMemberLevel = _input.RequiredMemberLevel; }
                if (_input.Language != null) { user.Alliance.Membership.Language = _input.Language.Value; }
                if (_input.AcademyData != null) { user.Alliance.SetAcademyData(_input.AcademyData); }
                // This write is unconditional, unlike the field writes above it.
                user.Alliance.Membership.NewMembersEnabled = _input.NewMembersEnabled;
            }
        }


        public class Input {
            [Json("d")] public string Description;
            [Json("e")] public string ExtendedDescription;
            [Json("r")] public int? RequiredMemberLevel;
            [Json("n")] public bool NewMembersEnabled;
            [Json("l")] public AllianceLanguage? Language;
            [Json("a")] public AllianceAcademyData AcademyData;
        }
    }
}
