using UnityEngine;

namespace Assets.Views.Controls
{
    /// <summary>
    /// Модификатор для зависимого от состояний виджетов.
    /// Подстраивает виджет по размеру контейнера и сохраняет пропорции.
    /// </summary>
    [RequireComponent(typeof(UIWidget))]
    public class ScaleModifier : MonoBehaviour
    {
        /// <summary>
        /// Направления вычислений.
        /// </summary>
        public enum Directions
        {
            /// <summary>
            /// Вычисление для вертикли.
            /// </summary>
            Vertical,

            /// <summary>
            /// Вычисляется для горизонтали.
            /// </summary>
            Horizontal
        }

        /// <summary>
        /// Обновлять значения масштабирования при запуске.
        /// </summary>
        public bool RefreshOnStart;

        /// <summary>
        /// Отредактированный виджет.
        /// </summary>
        public UIWidget Target;

        /// <summary>
        /// Направление отслеживаемых измемений.
        /// </summary>
        public Directions Direction;

        private UIWidget _container;

        /// <summary>
        /// Значение масштаба.
        /// </summary>
        public float ScaleValue { get; private set; }

        /// <summary>
        /// The container is the UIWidget that RequireComponent guarantees on this object.
        /// </summary>
        private UIWidget Container { get { return _container ?? (_container = GetComponent<UIWidget>()); } }

        public void Start()
        {
            if (Target == null)
                return;

            // Without a Target nothing subscribes, and Refresh does nothing.
            Subscribe();
            if (RefreshOnStart)
                Refresh();
        }

        public void OnEnable()
        {
            Refresh();
        }

        /// <summary>
        /// Подписка на слушатели. 
        /// </summary>
        protected virtual void Subscribe()
        {
            Target.onChange += Refresh;
            if (Container != null)
                Container.OnSizeChanged += Refresh;
        }

        /// <summary>
        /// Обновление значения.
        /// </summary>
        protected virtual void Refresh()
        {
            if (Container != null && Target != null)
            {
                float containerSize = Direction == Directions.Vertical ? Container.height : Container.width;
                float targetSize = Direction == Directions.Vertical ? Target.height : Target.width;
                // A target with zero size on the tracked axis gives infinity here, which the cap
                // below reduces to 1.
                ScaleValue = containerSize / targetSize;
            }

            if (Target != null)
            {
                // Only shrinks; a widget smaller than its container keeps scale 1. A container 300
                // wide with a target 600 wide gives 0.5.
                if (ScaleValue > 1)
                    ScaleValue = 1;

                Target.transform.localScale = new Vector3(ScaleValue, ScaleValue, 0);
                Target.Invalidate(true);
            }
        }
    }
}
