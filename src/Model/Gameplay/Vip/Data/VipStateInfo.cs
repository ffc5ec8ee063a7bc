using System;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Vip.Data
{
    /// <summary>
    /// Эта версия класса для пользователей, где утекает вся остальная информация
    /// </summary>
    public class VipStateInfo
    {
        [Json("l")]
        public int Level;
        [Json("e")]
        public DateTime EndTime;
    }
}
