using System.Linq;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Common.SceneObjects.Info
{
    /// <summary>
    /// Each entry counts copies of one part. A part counts as collected while its entry is above
    /// zero.
    /// </summary>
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

                // DrawingParts must not be null.
                for (int i = 0; i < DrawingParts.Length; i++)
                {
                    if (DrawingParts[i] > 0)
                    {
                        result++;
                    }
                }

                return result;
            }
            // Values above the part count fill every part. Zero or below clears all of them.
            set
            {
                // Raising the count collects the first missing parts; lowering it drops the last
                // collected ones.
                for (int i = 0; i < DrawingParts.Length && PartsCollected < value; i++)
                {
                    if (DrawingParts[i] <= 0)
                    {
                        DrawingParts[i] = 1;
                    }
                }

                for (int i = DrawingParts.Length - 1; i >= 0 && PartsCollected > value; i--)
                {
                    if (DrawingParts[i] > 0)
                    {
                        DrawingParts[i] = 0;
                    }
                }
            }
        }

        public bool IsCollected
        {
            get
            {
                // An empty parts array counts as collected.
                return DrawingParts.All(t => t != 0);
            }
        }

        /// <summary>
        /// Spends one of every part, so a missing part goes negative. UndoUtilize reverses exactly
        /// one call.
        /// </summary>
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
