/*
 * Shows the user's current quest by loading a prefab chosen from that quest and its completion
 * count. On open the prefab is parented under QuestInfoContainer and placed once by anchoring it
 * to the container. On close it is destroyed. _prefabInstance holds the instance between the two
 * calls.
 */
using Assets.Model.Base;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Questinfo;
using UnityEngine;

namespace Assets.Views.Forms
{
    public class QuestInfoForm : Base.Common.Form<QuestInfoContext>
    {
        /// <summary>
        /// Parent of the loaded prefab, and also the target its widget is anchored to for
        /// placement.
        /// </summary>
        public GameObject QuestInfoContainer;

        /// <summary>
        /// Set in OnOpened and destroyed in OnClosed.
        /// </summary>
        private GameObject _prefabInstance;

        public override FormType Type
        {
            get { return FormType.QuestInfoForm; }
        }

        protected override void OnOpened()
        {
            string prefabName;
            // The read context is disposed once the prefab name is known, so user data is held
            // only while the name is derived.
            using (var readContext = AppModel.ReadUser())
            {
                var state = Context.CurrentState.QuestState.Get(readContext);
                var quest = readContext.Quests[state.QuestId];
                prefabName = QuestsUtils.GetPrefabName(state.Completions, quest);
            }
            var baseObject = Resources.Load<GameObject>(GetObjectPath(prefabName));
            _prefabInstance = NGUITools.AddChild(QuestInfoContainer, baseObject);
            var widget = _prefabInstance.GetComponent<UIWidget>();
            // Anchors to the container, then resets and updates the anchors so the widget is laid
            // out once against it before the targets are cleared below.
            widget.SetAnchor(QuestInfoContainer);
            widget.topAnchor.SetToNearest(1f, 0, 0);
            widget.ResetAnchors();
            widget.UpdateAnchors();
            // Detach the anchors after the initial placement.
            widget.topAnchor.target = null;
            widget.bottomAnchor.target = null;
        }

        protected override void OnClosed()
        {
            // Skips destruction when OnOpened never produced an instance.
            if (_prefabInstance != null)
            {
                Destroy(_prefabInstance);
            }
        }

        /// <summary>
        /// Underscores become folder separators: "A_B" maps to
        /// "Prefabs/Controls/QuestInfoControls/A/B", a path that Resources.Load resolves.
        /// </summary>
        private static string GetObjectPath(string type)
        {
            type = type.Replace("_", "/");
            return string.Format("Prefabs/Controls/QuestInfoControls/{0}", type);
        }
    }
}
