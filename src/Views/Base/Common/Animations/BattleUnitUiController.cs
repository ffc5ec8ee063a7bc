/*
 * Shows a unit's count, loss count, progress bar and mutant and red markers. ResetUi calls
 * SetStaticParams to set the icons and the bar colour. SetParams runs on every count change and
 * treats a non-positive initial count as unknown: it shows "??/??" and the unknown-count overlay
 * and leaves the bar at its last value. ShowLoses only reveals the loss group.
 */
using UnityEngine;

using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;

namespace Assets.Views.Base.Common.Animations
{
    public class BattleUnitUiController : MonoBehaviour
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public TextMeshMultiText Count;
        public TextMeshMultiText Loses;

        public NativeSpriteProgressBar ProgressBar;

        public SpriteRenderer UnknowCountForeground;
        public SpriteRenderer MutantIcon;
        public SpriteRenderer RedIcon;

        public GameObject LosesGameObject;

        public Color OurColor;
        public Color EnemyColor;


        public void SetStaticParams(bool isMutant, bool isRed, bool isEnemy)
        {
            if (MutantIcon)
            {
                MutantIcon.gameObject.SetActive(isMutant);
            }
            else
            {
                Log.Error( "MutantIcon is null" );
            }


            if (RedIcon)
            {
                RedIcon.gameObject.SetActive(isRed);
            }
            else
            {
                Log.Error( "RedIcon is null" );
            }

            // isEnemy picks EnemyColor; units on the right side pass true.
            ProgressBar.Foreground.color = isEnemy ? EnemyColor : OurColor;
        }


        /// <summary>
        /// Обновляет состояние прогресс-бара и глаза, если достаточно данных.
        /// </summary>
        /// <param name="current">Текущее состояние.</param>
        /// <param name="init">Начальное состояние.</param>
        public void SetParams(long current, long init)
        {
            // Example: current 30 and init 120 give the text "30/120", losses 90 and progress
            // 0.25.
            var loses = init - current;

            // Even when this is false, the loss text is still set to init minus current.
            var hasValue = init > 0;

            if (UnknowCountForeground)
            {
                UnknowCountForeground.gameObject.SetActive(!hasValue);
            }

            if (Count)
            {
                Count.SetText(hasValue ? string.Format("{0}/{1}", current, init) : "??/??");
            }

            if (Loses)
            {
                Loses.SetText(loses.ToString());
            }

            // Skipping the bar when init is not positive also keeps the division away from zero.
            if (ProgressBar && hasValue)
            {
                ProgressBar.SetProgress(current / (float)init);
            }
        }

        public void ShowLoses()
        {
            LosesGameObject.SetActive(true);
        }
    }
}
