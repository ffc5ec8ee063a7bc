using System;
using Assets.Model.Gameplay.Static.Data;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Controls
{
    /// <summary>
    /// One cell of a research tree (technologies, skills, dragon abilities): name, level, research
    /// state with its timer, and the route lines drawn from the cell.
    /// </summary>
    public class ThreeElementContext : RefreshableContext
    {
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty Level = new StringProperty();
        public readonly StringProperty Time = new StringProperty();
        public readonly BoolProperty ShowTime = new BoolProperty();
        public readonly BoolProperty IsInProgress = new BoolProperty();
        public readonly BoolProperty IsDataExists = new BoolProperty();
        public readonly BoolProperty IsDeveloped = new BoolProperty();
        public readonly IntProperty TextColorIndex = new IntProperty();
        public readonly BoolProperty IsAvailable = new BoolProperty();

        public readonly BoolProperty Left = new BoolProperty();
        public readonly BoolProperty Right = new BoolProperty();
        public readonly BoolProperty Top = new BoolProperty();
        public readonly BoolProperty Bottom = new BoolProperty();
        public readonly BoolProperty Square = new BoolProperty();
        public readonly BoolProperty ShortSimple = new BoolProperty();
        public readonly BoolProperty ShortExtended = new BoolProperty();
        public readonly BoolProperty Long = new BoolProperty();
        public readonly BoolProperty IsLongExtended = new BoolProperty();

        protected TreeElement DataElement;

        /// <summary>
        /// Shows the route parts the tree data gives for this cell.
        /// </summary>
        protected void RefreshRoutes()
        {
            Left.Set(DataElement.Elements.IsExists(Part.Left));
            Right.Set(DataElement.Elements.IsExists(Part.Right));
            Top.Set(DataElement.Elements.IsExists(Part.Top));
            Bottom.Set(DataElement.Elements.IsExists(Part.Bottom));
            Square.Set(DataElement.Elements.IsExists(Part.Square));
            ShortSimple.Set(DataElement.Elements.IsExists(Part.ShortSimple));
            ShortExtended.Set(DataElement.Elements.IsExists(Part.ShortExtended));
            Long.Set(DataElement.Elements.IsExists(Part.Long));
            IsLongExtended.Set(DataElement.Elements.IsExists(Part.IsLongExtended));
        }

        protected void SetTime(TimeSpan time)
        {
            Time.Set(string.Format("{0:00}:{1:00}:{2:00}", time.Hours, time.Minutes, time.Seconds));
        }

        /// <summary>
        /// Colour 1 at the top level, 2 before the first level, 0 in between; a cell whose top level
        /// is 0 gets 1.
        /// </summary>
        protected void SetTextColor(int level, int maxLevel)
        {
            if (level == maxLevel)
                TextColorIndex.Set(1);
            else if (level == 0)
                TextColorIndex.Set(2);
            else
                TextColorIndex.Set(0);
        }
    }
}
