/*
 * Contract for objects that expose a read-only scene object type and a settable construction info.
 */
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjects.Info;

namespace Assets.Model.Gameplay.Normalization
{
	public interface INConstructible
	{
		SceneObjectType Type
		{
			get;
		}

		ConstructionObjInfo ConstructionInfo
		{
			get;
			set;
		}
	}
}
