using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Скрипт позволяет отображать объект внутри иерархии NGUI.
/// Нужно помещать компонент на самый верхний объект иерархии (родитель метки или клавиши)
/// Внимание - компонент привязывается к UIPanel, который есть на родителе. Если его нет - то на том же объекте, что и компонент.
/// Если не найдено, то ищется вверх по дереву гейм объектов
/// Depth - порядок отображения объекта (2D depth)
/// Renderers - ссылки на ренделер - компоненты (mesh renderer, etc), которым будет задаваться очердность отрисовки
/// DrawCallQueueOffset - сдвиг в очередности отрисовки объекта рендерера. Если DrawCallQueueOffset = 0, объект рендерера загорается на компоненте из списка Renderers,
/// и он увидит объекты с UI вёрсткой, в рамках очереди Depth (2D диапазон)
/// </summary>
namespace Assets.Views.Base.Common.Misc
{
    /// <summary>
    /// Puts a 3D renderer's draw order among the panel's draw calls by setting its material render
    /// queue to match the chosen 2D Depth.
    /// </summary>
    [AddComponentMenu("Effects/NGUIDepth")]

    public class NGUIDepth : MonoBehaviour {
        public Renderer[] Renderers;

        private UIPanel _panel;

        public int Depth = 1;

        /// <summary>
        /// With -1 the object draws just before the matching draw call.
        /// </summary>
        public int DrawCallQueueOffset = -1;

        // Use this for initialization
        public void Start()
        {
            // The panel is found once, so moving the object to another panel needs a restart.
            _panel = UIPanel.Find(gameObject.transform, true, gameObject.layer);
        }

        private void LateUpdate()
        {
            List<UIDrawCall> drawCalls = _panel.drawCalls;

            for (int i = 0; i < drawCalls.Count; i++)
            {
                // Each draw call owns the depth gap up to its neighbours; the first and last are
                // open-ended, so any Depth matches some call.
                int rangeMin = (i == 0) ? int.MinValue : drawCalls[i - 1].depthEnd + 1;
                // For example, calls spanning depths 0-4 and 10-12 give ranges up to 9 and from 5;
                // Depth 7 matches both, and the first match wins.
                int rangeMax = (i + 1 == drawCalls.Count) ? int.MaxValue : drawCalls[i + 1].depthStart - 1;

                if (rangeMin <= Depth && rangeMax >= Depth)
                {
                    foreach (Renderer rend in Renderers)
                    {
                        // Changing sharedMaterial affects every renderer that uses the same
                        // material.
                        rend.sharedMaterial.renderQueue = (_panel.startingRenderQueue + i) + DrawCallQueueOffset;
                    }

                    return;
                }
            }

            // Reached only when there are no draw calls; the panel's starting queue is used
            // instead.
            foreach (Renderer rend in Renderers)
            {
                rend.sharedMaterial.renderQueue = (_panel.startingRenderQueue) + DrawCallQueueOffset;
            }
        }
    }
}
