using System.Linq;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Common.SceneObjects.Info
{
    public class DrawingObjInfo : IUpdatable<DrawingObjInfo>
    {
        [Json("p")]
        public int[] DrawingParts;

        public void Update(UserEditContext user, DrawingObjInfo other)
        {
            DrawingParts = other.DrawingParts;
        }

        public int CalcHash()
        {
            return UpdatableUtils.CalcHash(DrawingParts, null);
        }

        public int PartsCollected
        {
            get
            {
                int result = 0;

                for (int i = 0; i < DrawingParts.Length; i++)
                {
                    if (DrawingParts[i] > 0)
                    {
                        result++;
                    }
                }

                return result;
            }
        }

        public bool IsCollected
        {
            get
            {
                return DrawingParts.All(t => t != 0);
            }
        }

        public void Utilize()
        {
            for (int i = 0; i < DrawingParts.Length; i++)
            {
                DrawingParts[i]--;
            }
        }

        public void UndoUtilize()
        {
            for (int i = 0; i < DrawingParts.Length; i++)
            {
                DrawingParts[i]++;
            }
        }
    }
}
