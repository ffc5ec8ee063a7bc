using System.Collections.Generic;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Common.SceneObjectTypes.Info
{
    /// <summary>
    /// Unit type settings, with LevelInfos indexed from level 1 through GetLevelInfo.
    /// </summary>
    public class TroopsTypeInfo : ILeveledTypeInfo<TroopsLevelInfo>
    {
        [Json("g")]
        public TroopsGroupId GroupId;

        [Json("k")]
        public TroopsKindId KindId;

        [Json("s")]
        public SupportParameters SupportParameters;

        [Json("lc")]
        public TroopsLevelInfo[] LevelInfos { get; set; }

        // Чем выше, тем раньше юнит умрет во время атаки
        // в порядке убывания приоритета:
        // 1. броня
        // 2. армия солдат (+броня)
        // 3. пехота
        // 4. вертолеты
        // 5. остальная техника 
        // 6. юниты на эвакуаторе
        // 7. инженерные юниты 
        // 8. дрона
        [Json("p")]
        public int DiePriority;
    }

    public class TroopsLevelInfo
    {
        /// <summary>
        /// Стоимость юнита
        /// </summary>
        [Json("r")]
        public Resources Resources;

        /// <summary>
        /// Основные параметры боя
        /// </summary>
        [Json("b")]
        public BattleParameters BattleParameters;

        /// <summary>
        /// Параментры боевого поведения
        /// </summary>
        [Json("h")]
        public BattleBehaviour BattleBehaviour;

        // Скорость юнита без учета дополнительных бонусов
        [Json("s")]
        public double Speed;
        
        // Грузоподъемность юнита без учета дополнительных бонусов
        [Json("c")]
        public double ResourcesCapacity;
        
        // Стоимость производства антигена юнитом
        [Json("a")]
        public double Antigen;
        
        [Json("z")]
        public double DefensePoints;
        
        [Json("n")]
        public double AttackPoints;
    }

    public class BattleParameters
    {
        /// <summary>
        /// Урон за атаку в секунду для используется в бою для дуэли юнитов (повреждения атаки атакующего должны быть равно повреждениям защиты защищающегося)
        /// </summary>
        [Json("a")]
        public double Attack;

        /// <summary>
        /// Защита от урона в секунду см описание <see cref="Attack"/>
        /// </summary>
        [Json("d")]
        public List<DefenseItem> Defense;

        /// <summary>
        /// Returns the defence against one enemy group. If no entry matches, it returns 0, the same
        /// as an explicit zero. The first matching entry wins if a group appears twice. Defense
        /// must not be null.
        /// </summary>
        public double GetDefence(TroopsGroupId groupId)
        {
            foreach (var item in Defense)
            {
                if (item.TroopsGroupId == groupId)
                {
                    return item.Defense;
                }     
            }
            return 0;
        }
        
        /// <summary>
        /// Plain mean over all entries. For example, 10, 20 and 30 give 20. An empty list returns 0
        /// and avoids dividing by zero.
        /// </summary>
        public double GetAverageDefence()
        {
            if (Defense.Count == 0)
            {
                return 0;
            }

            var result = 0.0;
            foreach (var item in Defense)
            {
                result += item.Defense;
            }
            return result / Defense.Count;
        }
        /// <summary>
        /// Starting from 0, an empty list or one with only negative values returns 0.
        /// </summary>
        public double GetTopDefence()
        {
            var result = 0.0;
            foreach (var item in Defense)
            {
                if (item.Defense > result)
                {
                    result = item.Defense;
                }
            }
            return result;
        }
    }

    public class DefenseItem
    {
        /// <summary>
        /// Защита относительно группы юнитов противника
        /// </summary>
        [Json("g")]
        public TroopsGroupId TroopsGroupId;

        /// <summary>
        /// Повреждения в секунду, нанесенные юниту
        /// </summary>
        [Json("d")]
        public double Defense;
    }
}
