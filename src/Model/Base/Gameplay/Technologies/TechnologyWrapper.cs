/*
 * Edits a user's researched technologies in Data and queues each touched object on OnChanged.
 */
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Gameplay.Users;

namespace Assets.Model.Base.Gameplay.Technologies
{
	public class TechnologyWrapper : TechnologyWrapperReadOnly
	{
		public TechnologyWrapper(User user, UserWrapper wrapper) : base(user, wrapper)
		{
		}

		public void Add(SceneObject technology)
		{
			Data.ReasearchedTechnologies.Add(technology);
			OnChanged.Enqueue(technology);
		}

		public void Remove(SceneObject technology)
		{
			// Removal matches by TypeId, so every entry of that type is dropped, not only this
			// instance.
			Data.ReasearchedTechnologies.RemoveAll(t => t.TypeId == technology.TypeId);
			OnChanged.Enqueue(technology);
		}
	}
}
