using System;

namespace Assets.Views.Common.Animations
{
    /// <summary>
    /// Pairs a state with the name of the animation that shows it.
    /// </summary>
    [Serializable]
    public class StateKey<TState>
    {
        public TState State;
        public string Animation;
    }
}
