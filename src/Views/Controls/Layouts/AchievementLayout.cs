using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace Assets.Views.Controls.Layouts
{
    /// <summary>
    /// Lays children out in centred rows whose count shrinks by one per row past a peak, with at
    /// least three per row.
    /// </summary>
    public class AchievementLayout : BaseLayout2
    {
        public int MaxPerLine;
        public UIScrollView ScrollView;
        private int _maxPerLine;
        private int _initPerLine;
        #region Class override
        protected void Awake()
        {
            // Values below three are raised to three.
            if(MaxPerLine < 3) MaxPerLine = 3;
            _maxPerLine = MaxPerLine;
            _initPerLine = MaxPerLine;
        }

        protected override void RepositionChildren()
        {
            var children = GetChildren().ToList();

            // если дочерних нету, то выходим, чтобы не рассчитывать лишнее
            if (children.Count == 0)
            {
                return;
            }

            var childStack = new List<int>();
            var currentCount = 0;
            var stepsBefore = 0;
            var stepSize = 1;
            // считаем количество шагов до пика
            do
            {
                // Sums 1 to MaxPerLine-1; with 4 per line stepsBefore is 1+2+3 = 6.
                stepsBefore += stepSize;
                stepSize++;
            } while (stepSize < _maxPerLine);

            //считаем количество шагов от пика
            var stepCounter = (children.Count - stepsBefore)/_maxPerLine;

            if (stepCounter == 1 && stepCounter*_maxPerLine > stepsBefore)
            {
                //если виджетов не кратно некратно количеству в ряде, то сбрасываем счетчик до
                //нуля, чтобы на первом шаге не было уменьшения количества в ряде
                stepCounter = 0;
            }
            else if (children.Count%_maxPerLine != 0)
            {
                //добавляем первый шаг, если есть остаток
                stepCounter++;
            }

            // For 4 per line and 10 children: rows of 4 and 4, then 2 for the remainder, so
            // childStack is [4,4,2].
            while (_maxPerLine >= 1)
            {
                //добавляем к заполняющему счетчику максимальное число в ряд 
                currentCount += _maxPerLine;
                //если заполняющий счетчик больше чем количество виджетов
                if (currentCount > children.Count)
                {
                    //то достаточно сохранить оставшееся количество и все 
                    childStack.Add(_maxPerLine++ - (currentCount - children.Count));
                    break;
                }
                //сохраняем текущее значение в ряд и если еще есть место для виджетов, продолжаем цикл
                childStack.Add(_maxPerLine);
                if (currentCount == children.Count)
                {
                    break;
                }
                stepCounter--;
                if (stepCounter <= 0)
                    _maxPerLine--;
            }

            // Reset before sizing so the container width uses the configured row count, not the
            // shrunk one.
            _maxPerLine = _initPerLine;
            // All cell sizes come from the first child, so children are assumed to be the same
            // size.
            var curWidth = children[0].width;
            var curHeight = children[0].height;
            //считаем высоту и ширину для контейнера
            //начальная управляющая переменная для дочерней ширины
            float curChildWidth = _maxPerLine*curWidth + Gap.x*(_maxPerLine - 1);
            // Height counts a gap for every row, including the last.
            var curContainerHeight = childStack.Count*curHeight + Gap.y*childStack.Count;
            //проверка на выставленность контейнера по сторонам
            if (LayoutWidget.leftAnchor.target == null || LayoutWidget.rightAnchor.target == null)
            {
                //если не управляется ресайзом, то установка напрямую
                LayoutWidget.SetDimensions((int)curChildWidth, LayoutWidget.height);
            }
            if (LayoutWidget.topAnchor.target == null || LayoutWidget.bottomAnchor.target == null)
            {
                LayoutWidget.SetDimensions(LayoutWidget.width, (int)curContainerHeight);
            }

            //тут считаем смещение позиции для виджетов
            float heightNumber = 0;
            var fixStart = true;
            var wantIndex = 0;
            foreach (var wantItemCount in childStack)
            {
                //подготавливаем расчеты к текущему ряду и корректируем в байнде curChildWidth
                curChildWidth = curWidth*wantItemCount + (wantItemCount - 1)*(int)Gap.x;
                // Each row starts half its own width left of centre, so rows are centred
                // horizontally.
                var curchildDelta = -curChildWidth * 0.5f;
                // Rows go downward from the top, each one cell height plus gap below the last.
                heightNumber += curHeight + (int)Gap.y;
                for (var index = 0; index < wantItemCount; index++)
                {
                    if (!fixStart)
                    {
                        curchildDelta += (int)Gap.x;
                    }
                    fixStart = false;

                    if (wantIndex + index >= children.Count)
                    {
                        //при расчетах может быть, что вышли за пределы списка
                        break;
                    }
                    var child = children[wantIndex + index];
                    var cp = NGUIMath.GetPivotOffset(child.pivot);
                    // The pivot offset places each child's pivot so that its box starts at the
                    // running x.
                    SetPosition(child, child.localSize.x * cp.x + curchildDelta, child.localSize.y * cp.y - heightNumber);
                    curchildDelta += child.localSize.x;
                }
                fixStart = true;
                wantIndex += wantItemCount;
            }
           
            _maxPerLine = _initPerLine;
            if (ScrollView != null)
                ScrollView.ResetPosition();
            CallOnRepostion();
        }
        #endregion
    }
}
