using Assets.Model.Gameplay.Common;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Troops
{
    /// <summary> Класс, описывающий набор юнитов из инвентаря с их количеством, типом и прочим. Используется в попапах выбора юнитов, а также при построении </summary>
    public class TroopsKit
    {
        /// <summary> ИД типа войск </summary>
        [Json("i")]
        public int Id;

        /// <summary> Уровень типа войск </summary>
        [Json("l")]
        public int Level;

        /// <summary> Стоимость набора войск </summary>
        [Json("p")]
        public Resources Price;

        /// <summary> Набор юнитов указанного типа с их количеством </summary>
        [Json("t")]
        public Troops Troops;
        
        /// <summary> Флаг, указывающий что данный юнит не простоит, а атакует </summary>
        [Json("a")]
        public bool Attacking;
    }
}
