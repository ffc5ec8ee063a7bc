using System;
using Assets.Serialization;

// ReSharper disable NonReadonlyMemberInGetHashCode

namespace Assets.Model.Base.Gameplay.Dragon
{
    /// <summary> Dragon resource amounts: jade, ruby and opal. </summary>
    public class DragonResources
    {
        /// <summary> Jade amount. </summary>
        [Json("j")]
        public double Jade;

        /// <summary> Ruby amount. </summary>
        [Json("r")]
        public double Ruby;

        /// <summary> Opal amount. </summary>
        [Json("o")]
        public double Opal;

        /// <summary> Create Sorceress resources.</summary>
        /// <param name="jade"> Jade points. </param>
        /// <param name="ruby"> Ruby points. </param>
        /// <param name="opal"> Opal points. </param>
        public DragonResources(double jade, double ruby, double opal)
        {
            Jade = jade;
            Ruby = ruby;
            Opal = opal;
        }

        public DragonResources()
        {
        }

        /// <summary>
        /// A shared mutable instance; calling Add or Substract on it would change it for every
        /// user.
        /// </summary>
        public static readonly DragonResources Zero = new DragonResources();

        public static readonly DragonResources MaxValue = new DragonResources(double.MaxValue, double.MaxValue, double.MaxValue);


        /// <summary> Create Sorceress resources instance. </summary>
        /// <param name="jade"> How many Jade points. </param>
        /// <returns> The instance. </returns>
        public static DragonResources FromJade(double jade)
        {
            return new DragonResources(jade, 0, 0);
        }

        /// <summary> Create Sorceress resources instance. </summary>
        /// <param name="ruby"> How many Ruby points. </param>
        /// <returns> The instance. </returns>
        public static DragonResources FromRuby(double ruby)
        {
            return new DragonResources(0, ruby, 0);
        }

        /// <summary> Create Sorceress resources instance. </summary>
        /// <param name="opal"> How many Opal points. </param>
        /// <returns> The instance. </returns>
        public static DragonResources FromOpal(double opal)
        {
            return new DragonResources(0, 0, opal);
        }

        /// <summary> Create Sorceress resources instance. </summary>
        /// <param name="jade"> How many Jade points. </param>
        /// <param name="ruby"> How many Ruby points. </param>
        /// <param name="opal"> How many Opal points. </param>
        /// <returns> The instance. </returns>
        public static DragonResources FromJro(double jade, double ruby, double opal)
        {
            return new DragonResources(jade, ruby, opal);
        }

        public static DragonResources FromType(DragonResourceTypeId typeId, double amount)
        {
            switch (typeId)
            {
                case DragonResourceTypeId.Jade:
                    return FromJade(amount);
                case DragonResourceTypeId.Ruby:
                    return FromRuby(amount);
                case DragonResourceTypeId.Opal:
                    return FromOpal(amount);
                default:
                    // Only the three gem types are accepted.
                    throw new ArgumentOutOfRangeException("typeId");
            }
        }

        public DragonResourceTypeId ToDragonResourcesType()
        {
            // The first positive amount wins in the order jade, ruby, opal; with all zero or
            // negative amounts this throws.
            if (Jade > 0)
            {
                return DragonResourceTypeId.Jade;
            }
            if (Ruby > 0)
            {
                return DragonResourceTypeId.Ruby;
            }
            if (Opal > 0)
            {
                return DragonResourceTypeId.Opal;
            }

            throw new ArgumentOutOfRangeException("typeId");
        }

        public DragonResources Clone()
        {
            return new DragonResources(Jade, Ruby, Opal);
        }

        /// <summary> Write resources content into string. </summary>
        /// <returns> Resources content in string form in this form: [ J amount, R amount, O amount ]. </returns>
        public override string ToString()
        {
            return string.Format("[ J {0}, R {1}, O {2} ]", Jade, Ruby, Opal);
        }

        /// <summary> Add resources. </summary>
        /// <param name="r"> The resources. </param>
        /// <returns> Self instance for nested calls. </returns>
        public DragonResources Add(DragonResources r)
        {
            return Change(r, 1);
        }

        /// <summary> Substract resources. </summary>
        /// <param name="r"> The resources. </param>
        /// <returns> Self instance for nested calls. </returns>
        public DragonResources Substract(DragonResources r)
        {
            return Change(r, -1);
        }

        /// <summary> Add/Substract resources. </summary>
        /// <param name="r"> The resources. </param>
        /// <param name="sign"> -1 to subtract, 1 to add resources. </param>
        /// <returns> Self instance for nested calls. </returns>
        private DragonResources Change(DragonResources r, int sign)
        {
            // Changes this object in place and returns it, so a shared instance must be cloned
            // before this is called.
            Jade += sign * r.Jade;
            Ruby += sign * r.Ruby;
            Opal += sign * r.Opal;
            return this;
        }

        /// <summary> Scales resources by multiplying each resource type by scalar. </summary>
        /// <param name="coef"> Scalar coefficient. </param>
        /// <returns> Self instance for nested calls. </returns>
        public DragonResources Scale(double coef)
        {
            Jade *= coef;
            Ruby *= coef;
            Opal *= coef;
            return this;
        }

        /// <summary> Check if current resources can be substracted by incoming resources. </summary>
        /// <param name="r"> Resources to check. </param>
        /// <returns> True, if current resources can be substracted by incoming resources. </returns>
        public bool CanSubstract(DragonResources r)
        {
            // A non-positive requested amount always passes, so a negative or zero part never
            // blocks the subtraction.
            return (r.Jade <= 0 || Jade >= r.Jade) &&
                   (r.Ruby <= 0 || Ruby >= r.Ruby) &&
                   (r.Opal <= 0 || Opal >= r.Opal);
        }

        /// <summary> Determines whether current resources are negative. </summary>
        /// <returns> <see langword="true"/> if at least one of JRO are negative. </returns>
        public bool IsNegative()
        {
            return Jade < 0 || Ruby < 0 || Opal < 0;
        }

        /// <summary> Gets any non-zero resource.. </summary>
        /// <returns> The any. </returns>
        public double GetAny()
        {
            // Returns the first positive amount in jade, ruby, opal order, or 0 if none is
            // positive.
            return Jade > 0 ? Jade : Ruby > 0 ? Ruby : Opal > 0 ? Opal : 0;
        }
    }
}
