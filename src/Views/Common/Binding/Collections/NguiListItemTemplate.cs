/*
 * Clones Template as a child of this object and sets it up as a list item with the given context
 * and index. It returns null when no template is set. Inside the init callback, nested templates
 * are fixed and drag cameras are filled in. The item data context is then set while the clone is
 * parented here, and the clone is detached before its index is set.
 */
using System;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Views.Common.Binding.Core;
using Assets.Views.Common.Utils;
using UnityEngine;

namespace Assets.Views.Common.Binding.Collections
{
	[AddComponentMenu("NGUI/NData/List Item Template")]
	[Serializable]
	public class NguiListItemTemplate : MonoBehaviour
	{
		public GameObject Template;
		public UIDraggableCamera DraggableCamera;

		public GameObject Instantiate(Context itemContext, int index)
		{
			if (Template == null)
				return null;

			var itemView = gameObject.AddChildWithInit(Template, (instance) =>
				{
					var views = instance.GetComponentsInChildren<NguiListItemTemplate>();
					foreach(var view in views)
					{
						// A nested template that refers to the clone itself is pointed back at the
						// source Template, so later clones copy the prefab.
						if (view.Template == instance)
							view.Template = Template;
					}

					if (DraggableCamera != null)
					{
						var dragCameras = instance.GetComponentsInChildren<UIDragCamera>();
						foreach (UIDragCamera drag in dragCameras)
							if (drag.draggableCamera == null)
								drag.draggableCamera = DraggableCamera;
					}

					var itemDataContext = instance.AddComponent<NguiItemDataContext>();
					instance.transform.parent = transform;
					itemDataContext.SetContext(itemContext);
					instance.transform.parent = null;
					itemDataContext.SetIndex(index);
				});
			return itemView;
		}
	}
}
