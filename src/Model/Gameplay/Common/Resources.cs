/*
 * Keeps seven resource amounts as doubles and offers the arithmetic, comparison, rounding,
 * clamping, validation and display helpers the game model uses on them. Addition and subtraction
 * all run through one private Change that adds sign × each field, and the static overloads clone
 * their first argument before calling the instance method. Several members cover only six fields
 * and leave ConstructionItems out: the constructor, ToString, ToShortString, GreaterOrEquals,
 * LessOrEquals, Accelerate, ThresholdMin, ThresholdMax and IsHuge. Equality uses exact field
 * values, and the hash code follows the same fields.
 */
namespace Assets.Model.Gameplay.Common
{
    using System;
    using System.Globalization;

    using Serialization;

    using UnityEngine;

    /// <summary>
    /// A mutable bundle of seven resource amounts. Instance methods change the object in place, while
    /// the static overloads work on a clone.
    /// </summary>
    public class Resources
    {
        /// <summary>
        /// A single shared instance; calling an in-place method such as Add on it changes the value
        /// that every holder of Zero sees.
        /// </summary>
        public static readonly Resources Zero = new Resources();

        /// <summary>
        /// Gold, money, uranium, titanite and biochips are set to double.MaxValue, while black
        /// crystals and construction items stay 0, because the sixth argument is blackCrystals.
        /// </summary>
        public static readonly Resources MaxValue = new Resources(
            double.MaxValue, double.MaxValue, double.MaxValue, double.MaxValue, double.MaxValue, 0);

        [Json("g")]
        public double GoldMoney;

        [Json("m")]
        public double Money;

        [Json("u")]
        public double Uranium;

        [Json("t")]
        public double Titanite;

        [Json("c")]
        public double Biochips;

        [Json("b")]
        public double BlackCrystals;

        // The key "ci" is this build's choice (no copy holds it).
        [Json("ci")]
        public double ConstructionItems;

        public Resources()
        {
        }

        /// <summary>
        /// ConstructionItems is not a parameter and stays 0; set it with an object initializer, as
        /// FromType and Clone do.
        /// </summary>
        public Resources(double goldMoney, double money, double uranium, double titanite, double biochips = 0, double blackCrystals = 0)
        {
            this.GoldMoney = goldMoney;
            this.Money = money;
            this.Uranium = uranium;
            this.Titanite = titanite;
            this.Biochips = biochips;
            this.BlackCrystals = blackCrystals;
        }

        public static Resources FromGoldMoney(double goldMoney)
        {
            return new Resources(goldMoney, 0, 0, 0, 0, 0);
        }

        public static Resources FromMoney(double money)
        {
            return new Resources(0, money, 0, 0, 0, 0);
        }

        public static Resources FromUranium(double uranium)
        {
            return new Resources(0, 0, uranium, 0, 0, 0);
        }

        public static Resources FromTitanite(double titanite)
        {
            return new Resources(0, 0, 0, titanite, 0, 0);
        }

        public static Resources FromBiochips(double biochips)
        {
            return new Resources(0, 0, 0, 0, biochips, 0);
        }

        public static Resources FromBlackCrystals(double blackCrystals)
        {
            return new Resources(0, 0, 0, 0, 0, blackCrystals);
        }

        /// <summary>
        /// Builds a bundle holding only the given type's amount; an unknown type throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static Resources FromType(ResourceTypeId typeId, double amount)
        {
            switch (typeId)
            {
                case ResourceTypeId.GoldMoney:
                    return FromGoldMoney(amount);
                case ResourceTypeId.Money:
                    return FromMoney(amount);
                case ResourceTypeId.Uranium:
                    return FromUranium(amount);
                case ResourceTypeId.Titanite:
                    return FromTitanite(amount);
                case ResourceTypeId.Biochips:
                    return FromBiochips(amount);
                case ResourceTypeId.BlackCrystals:
                    return FromBlackCrystals(amount);
                case ResourceTypeId.ConstructionItems:
                    return new Resources { ConstructionItems = amount };
                default:
                    throw new ArgumentOutOfRangeException("typeId");
            }
        }
        
        /// <summary>
        /// The amount of one resource; 0 for a type this bundle does not hold.
        /// </summary>
        public double FromType(ResourceTypeId typeId)
        {
            switch (typeId)
            {
                case ResourceTypeId.GoldMoney:
                    return this.GoldMoney;
                case ResourceTypeId.Money:
                    return this.Money;
                case ResourceTypeId.Uranium:
                    return this.Uranium;
                case ResourceTypeId.Titanite:
                    return this.Titanite;
                case ResourceTypeId.Biochips:
                    return this.Biochips;
                case ResourceTypeId.BlackCrystals:
                    return this.BlackCrystals;
                case ResourceTypeId.ConstructionItems:
                    return this.ConstructionItems;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// True when more than one field is positive.
        /// </summary>
        public bool MoreThenOneResource()
        {
            var count = 0;
            foreach (var value in new[] { this.GoldMoney, this.Money, this.Uranium, this.Titanite, this.Biochips, this.BlackCrystals, this.ConstructionItems })
            {
                if (value > 0)
                    count++;
            }
            return count > 1;
        }

        /// <summary>
        /// Returns the first positive field in the order gold, money, uranium, titanite, biochips,
        /// black crystals, construction items, so {Money 5, Uranium 3} gives Money. When no field
        /// is positive, it throws.
        /// </summary>
        public ResourceTypeId ToResourcesType()
        {
            if (this.GoldMoney > 0)
            {
                return ResourceTypeId.GoldMoney;
            }

            if (this.Money > 0)
            {
                return ResourceTypeId.Money;
            }

            if (this.Uranium > 0)
            {
                return ResourceTypeId.Uranium;
            }

            if (this.Titanite > 0)
            {
                return ResourceTypeId.Titanite;
            }

            if (this.Biochips > 0)
            {
                return ResourceTypeId.Biochips;
            }

            if (this.BlackCrystals > 0)
            {
                return ResourceTypeId.BlackCrystals;
            }

            if (this.ConstructionItems > 0)
            {
                return ResourceTypeId.ConstructionItems;
            }

            throw new ArgumentOutOfRangeException("typeId");
        }

        /// <summary>
        /// Arguments come in titanite, uranium, money order, the reverse of the constructor, so
        /// FromTUM(1, 2, 3) holds titanite 1, uranium 2 and money 3. The TUMB and TUMBC variants
        /// below follow the same order.
        /// </summary>
        public static Resources FromTUM(double titanite, double uranium, double money)
        {
            return new Resources(0, money, uranium, titanite, 0);
        }

        public static Resources FromTUMB(double titanite, double uranium, double money, double biochips)
        {
            return new Resources(0, money, uranium, titanite, biochips);
        }

        public static Resources FromTUMBC(
            double titanite, double uranium, double money, double biochips, double blackCrystals)
        {
            return new Resources(0, money, uranium, titanite, biochips, blackCrystals);
        }

        /// <summary>
        /// ConstructionItems is copied through the initializer because the constructor has no
        /// parameter for it.
        /// </summary>
        public Resources Clone()
        {
            return new Resources(
                this.GoldMoney, 
                this.Money, 
                this.Uranium, 
                this.Titanite, 
                this.Biochips, 
                this.BlackCrystals) { ConstructionItems = this.ConstructionItems };
        }

        /// <summary>
        /// The letters are display labels only: here B is biochips and C is black crystals, unlike
        /// the JSON keys.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                "[ G {0}, M {1}, U {2}, T {3}, B{4}, C {5} ]", 
                this.GoldMoney, 
                this.Money, 
                this.Uranium, 
                this.Titanite, 
                this.Biochips, 
                this.BlackCrystals);
        }

        public string ToShortString()
        {
            return string.Format(
                "[ G {0}, M {1}, U {2}, T {3}, B {4}, C {5} ]",
                ToShortValueStr(this.GoldMoney),
                ToShortValueStr(this.Money),
                ToShortValueStr(this.Uranium), 
                ToShortValueStr(this.Titanite), 
                ToShortValueStr(this.Biochips),
                ToShortValueStr(this.BlackCrystals));
        }

        public string ToGoldMoneyString()
        {
            return ToShortValueStr(this.GoldMoney);
        }

        /// <summary>
        /// Values from a thousand up are divided down and given a k, m or b suffix with at most one
        /// decimal: 2500 gives "2.5k", 1,234,000 gives "1.2m" and 999 gives "999". Negative values
        /// always use the plain form, so -5000 gives "-5000".
        /// </summary>
        public static string ToShortValueStr(double v)
        {
            if (v >= 1e9)
            {
                return (v / 1e9).ToString("#0.#b", NumberFormatInfo.InvariantInfo);
            }

            if (v >= 1e6)
            {
                return (v / 1e6).ToString("#0.#m", NumberFormatInfo.InvariantInfo);
            }

            if (v >= 1000)
            {
                return (v / 1e3).ToString("#0.#k", NumberFormatInfo.InvariantInfo);
            }

            return v.ToString("0.#", NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Checks money, uranium and titanite before gold, an order that differs from
        /// ToResourcesType, and returns 0 when nothing is positive.
        /// </summary>
        public double GetAny()
        {
            if (this.Money > 0)
            {
                return this.Money;
            }

            if (this.Uranium > 0)
            {
                return this.Uranium;
            }

            if (this.Titanite > 0)
            {
                return this.Titanite;
            }

            if (this.GoldMoney > 0)
            {
                return this.GoldMoney;
            }

            if (this.Biochips > 0)
            {
                return this.Biochips;
            }

            if (this.BlackCrystals > 0)
            {
                return this.BlackCrystals;
            }

            if (this.ConstructionItems > 0)
            {
                return this.ConstructionItems;
            }

            return 0;
        }

        /// <summary>
        /// Compares all seven fields exactly with no tolerance, so 0.1 + 0.2 and 0.3 differ;
        /// double.Equals counts NaN as equal to NaN.
        /// </summary>
        protected bool Equals(Resources other)
        {
            return this.GoldMoney.Equals(other.GoldMoney)
                   && this.Money.Equals(other.Money)
                   && this.Uranium.Equals(other.Uranium) && this.Titanite.Equals(other.Titanite) 
                   && this.Biochips.Equals(other.Biochips) && this.BlackCrystals.Equals(other.BlackCrystals)
                   && this.ConstructionItems.Equals(other.ConstructionItems);
        }

        /// <summary>
        /// This resolves to the protected Equals(Resources), so other must not be null.
        /// </summary>
        public bool NotEquals(Resources other)
        {
            return !this.Equals(other);
        }

        /// <summary>
        /// Each of the six compared fields must be at least r's; ConstructionItems is not compared,
        /// and r must not be null.
        /// </summary>
        public bool GreaterOrEquals(Resources r)
        {
            return this.GoldMoney >= r.GoldMoney && this.Money >= r.Money && this.Uranium >= r.Uranium
                   && this.Titanite >= r.Titanite && this.Biochips >= r.Biochips && this.BlackCrystals >= r.BlackCrystals;
        }

        public bool LessOrEquals(Resources r)
        {
            return this.GoldMoney <= r.GoldMoney && this.Money <= r.Money && this.Uranium <= r.Uranium
                   && this.Titanite <= r.Titanite && this.Biochips <= r.Biochips && this.BlackCrystals <= r.BlackCrystals;
        }

        /// <summary>
        /// Fields that are zero in r are skipped rather than compared, so a bundle with Money -3
        /// can still subtract an r with Money 0, where GreaterOrEquals would say false. Unlike
        /// GreaterOrEquals, it also checks ConstructionItems. With this {Money 10}, r {Money 5}
        /// gives true and r {Uranium 1} gives false.
        /// </summary>
        public bool CanSubstract(Resources r)
        {
            if (r == null)
            {
                return false;
            }

            return (Math.Abs(r.GoldMoney) < double.Epsilon || this.GoldMoney >= r.GoldMoney)
                   && (Math.Abs(r.Uranium) < double.Epsilon || this.Uranium >= r.Uranium)
                   && (Math.Abs(r.Titanite) < double.Epsilon || this.Titanite >= r.Titanite)
                   && (Math.Abs(r.Money) < double.Epsilon || this.Money >= r.Money)
                   && (Math.Abs(r.Biochips) < double.Epsilon || this.Biochips >= r.Biochips) 
                   && (Math.Abs(r.BlackCrystals) < double.Epsilon || this.BlackCrystals >= r.BlackCrystals)
                   && (Math.Abs(r.ConstructionItems) < double.Epsilon || this.ConstructionItems >= r.ConstructionItems);
        }
        
        /// <summary>
        ///     Add given resources to self.
        /// </summary>
        /// <param name="rc"> Multiple resources map, nulls will be skipped. </param>
        /// <returns> Changed resources map (self modified). </returns>
        public Resources Add(params Resources[] rc)
        {
            return this.Change(1, rc);
        }

        /// <summary>
        ///     Substract given resources from self.
        /// </summary>
        /// <param name="rc"> Multiple resources map, nulls will be skipped. </param>
        /// <returns> Changed resources map (self modified). </returns>
        public Resources Substract(params Resources[] rc)
        {
            return this.Change(-1, rc);
        }

        /// <summary>
        /// Applies the bundles in array order and returns this, so calls can be chained.
        /// </summary>
        private Resources Change(int sign, params Resources[] rc)
        {
            // Null entries are skipped, as the doc comment says.
            foreach (var resources in rc)
            {
                if (resources == null)
                {
                    continue;
                }

                this.Change(resources, sign);
            }

            return this;
        }

        /// <summary>
        ///     Add given resources to self.
        /// </summary>
        /// <param name="r"> Resources map. </param>
        /// <returns> Changed resources map (self modified). </returns>
        public Resources Add(Resources r)
        {
            // Unlike the params overload, this one does not skip null; a null r throws when its
            // fields are read.
            return this.Change(r, 1);
        }

        /// <summary>
        ///     Substract given resources from self.
        /// </summary>
        /// <param name="r"> Resources map. </param>
        /// <returns> Changed resources map (self modified). </returns>
        public Resources Substract(Resources r)
        {
            return this.Change(r, -1);
        }

        /// <summary>
        ///     Substract two resources.
        /// </summary>
        /// <param name="r"> Resources to substract from. </param>
        /// <param name="sr"> Resources to substract. </param>
        /// <returns> Difference of given resources map (self not modified, new resources will be returned). </returns>
        public static Resources Substract(Resources r, Resources sr)
        {
            // The clone keeps the caller's r unchanged; sr must not be null.
            r = r.Clone();
            r.Substract(sr);
            return r;
        }

        /// <summary>
        /// Adds sign × each of the seven fields of r to this; sign 1 adds and -1 subtracts.
        /// </summary>
        private Resources Change(Resources r, int sign)
        {
            this.GoldMoney += sign * r.GoldMoney;
            this.Money += sign * r.Money;
            this.Uranium += sign * r.Uranium;
            this.Titanite += sign * r.Titanite;
            this.Biochips += sign * r.Biochips;
            this.BlackCrystals += sign * r.BlackCrystals;
            this.ConstructionItems += sign * r.ConstructionItems;

            return this;
        }

        /// <summary>
        ///     Apply accelerator to self.
        /// </summary>
        /// <param name="k">
        ///     Accelerator in percents where 100% equals to 1.0 (factual value).
        ///     All resources are calibrated to million.
        /// </param>
        public void Accelerate(Resources k)
        {
            // Only fields that are already positive are multiplied, so zeros and negatives stay as
            // they are, and ConstructionItems is never touched. With this {Money 100, Uranium 0}
            // and k {Money 1.5, Uranium 2}, the result is Money 150, Uranium 0.
            if (this.GoldMoney > 0)
            {
                this.GoldMoney *= k.GoldMoney;
            }

            if (this.Money > 0)
            {
                this.Money *= k.Money;
            }

            if (this.Uranium > 0)
            {
                this.Uranium *= k.Uranium;
            }

            if (this.Titanite > 0)
            {
                this.Titanite *= k.Titanite;
            }

            if (this.Biochips > 0)
            {
                this.Biochips *= k.Biochips;
            }

            if (this.BlackCrystals > 0)
            {
                this.BlackCrystals *= k.BlackCrystals;
            }
        }

        /// <summary>
        ///     Apply accelerator to resources.
        /// </summary>
        /// <param name="r"> Resources. </param>
        /// <param name="k">
        ///     Accelerator in percents where 100% = 1.0.
        ///     All resources are calibrated to million.
        /// </param>
        /// <returns>
        ///     Accelerated resources map with all values non-round to million.
        /// </returns>
        public static Resources Accelerate(Resources r, Resources k)
        {
            // Works on a clone, leaving r unchanged.
            r = r.Clone();
            r.Accelerate(k);
            return r;
        }

        /// <summary>
        ///     Scale resources.
        /// </summary>
        /// <param name="k">
        ///     Accelerator in percents where 100% = 1.0.
        ///     All resources are calibrated to million.
        /// </param>
        public void Scale(double k)
        {
            // Unlike Accelerate, every field is multiplied whatever its sign, ConstructionItems
            // included; scaling {Money 10, Uranium -4} by 0.5 gives 5 and -2.
            this.GoldMoney *= k;
            this.Money *= k;
            this.Uranium *= k;
            this.Titanite *= k;
            this.Biochips *= k;
            this.BlackCrystals *= k;
            this.ConstructionItems *= k;
        }

        /// <summary>
        ///     Scale resources.
        /// </summary>
        /// <param name="r">
        ///     Resources.
        /// </param>
        /// <param name="k">
        ///     Accelerator in percents where 100% = 1.0.
        ///     All resources are calibrated to million.
        /// </param>
        public static Resources Scale(Resources r, double k)
        {
            r = r.Clone();
            r.Scale(k);
            return r;
        }

        /// <summary>
        ///     Round all values except gold money to nearest integer.
        /// </summary>
        public void Floor()
        {
            // Math.Floor is applied to every field, GoldMoney included, and rounds toward negative
            // infinity, so 2.7 becomes 2 and -1.5 becomes -2.
            this.GoldMoney = Math.Floor(this.GoldMoney);
            this.Money = Math.Floor(this.Money);
            this.Uranium = Math.Floor(this.Uranium);
            this.Titanite = Math.Floor(this.Titanite);
            this.Biochips = Math.Floor(this.Biochips);
            this.BlackCrystals = Math.Floor(this.BlackCrystals);
            this.ConstructionItems = Math.Floor(this.ConstructionItems);
        }

        /// <summary>
        /// GoldMoney is left as it is. Math.Round with no mode rounds halves to the even neighbour,
        /// so 2.5 becomes 2 and 3.5 becomes 4.
        /// </summary>
        public void Round()
        {
            this.Money = Math.Round(this.Money);
            this.Uranium = Math.Round(this.Uranium);
            this.Titanite = Math.Round(this.Titanite);
            this.Biochips = Math.Round(this.Biochips);
            this.BlackCrystals = Math.Round(this.BlackCrystals);
            this.ConstructionItems = Math.Round(this.ConstructionItems);
        }

        /// <summary>
        ///     Round all non-round values to nearest integer.
        /// </summary>
        /// <param name="r">
        ///     Resources.
        /// </param>
        /// <returns>
        ///     Rounded resources map.
        /// </returns>
        public static Resources Round(Resources r)
        {
            // Clones first, so r itself is not rounded.
            r = r.Clone();
            r.Round();
            return r;
        }

        /// <summary>
        ///     Limit from below.
        /// </summary>
        /// <param name="min">
        ///     Limit.
        /// </param>
        public void ThresholdMin(Resources min)
        {
            // Raises each of six fields to at least min's value; ConstructionItems is left alone.
            this.GoldMoney = Math.Max(this.GoldMoney, min.GoldMoney);
            this.Money = Math.Max(this.Money, min.Money);
            this.Uranium = Math.Max(this.Uranium, min.Uranium);
            this.Titanite = Math.Max(this.Titanite, min.Titanite);
            this.Biochips = Math.Max(this.Biochips, min.Biochips);
            this.BlackCrystals = Math.Max(this.BlackCrystals, min.BlackCrystals);
        }

        /// <summary>
        ///     Limit from above.
        /// </summary>
        /// <param name="max">
        ///     Limit.
        /// </param>
        public void ThresholdMax(Resources max)
        {
            // Lowers each of six fields to at most max's value; ConstructionItems is left alone.
            this.GoldMoney = Math.Min(this.GoldMoney, max.GoldMoney);
            this.Money = Math.Min(this.Money, max.Money);
            this.Uranium = Math.Min(this.Uranium, max.Uranium);
            this.Titanite = Math.Min(this.Titanite, max.Titanite);
            this.Biochips = Math.Min(this.Biochips, max.Biochips);
            this.BlackCrystals = Math.Min(this.BlackCrystals, max.BlackCrystals);
        }

        /// <summary>
        ///     Limit from below and above.
        /// </summary>
        /// <param name="min">
        ///     The min.
        /// </param>
        /// <param name="max">
        ///     The max.
        /// </param>
        public void Threshold(Resources min, Resources max)
        {
            // Min is applied before max, so where min exceeds max the max wins: with min 10 and
            // max 5, a value of 7 ends as 5.
            this.ThresholdMin(min);
            this.ThresholdMax(max);
        }

        public double Capacity()
        {
            // Sums all seven fields, gold included; negative amounts reduce the total.
            return this.GoldMoney + this.Money + this.Uranium + this.Titanite + this.Biochips + this.BlackCrystals + this.ConstructionItems;
        }

        public bool IsInvalid()
        {
            // A bundle is invalid when any of the three checks below holds.
            return this.IsNaN() || this.IsHuge() || this.IsNegative();
        }

        public bool IsNaN()
        {
            return double.IsNaN(this.GoldMoney) || double.IsNaN(this.Money) || double.IsNaN(this.Titanite)
                   || double.IsNaN(this.Uranium) || double.IsNaN(this.Biochips) || double.IsNaN(this.BlackCrystals)
                   || double.IsNaN(this.ConstructionItems);
        }

        /// <summary>
        /// Upper bound used by IsHuge; a field must exceed it, so exactly 999,999,999 is allowed
        /// and 1e9 is huge.
        /// </summary>
        const double Infinitesimal = 999999999.0;

        public bool IsHuge()
        {

            // ConstructionItems is not checked here.
            return this.GoldMoney > Infinitesimal || this.Money > Infinitesimal
                   || this.Titanite > Infinitesimal || this.Uranium > Infinitesimal ||
                   this.Biochips > Infinitesimal || this.BlackCrystals > Infinitesimal;
        }

        public bool IsNegative()
        {
            // GoldMoney and Money are not checked, so a negative money amount alone does not make
            // the bundle invalid.
            return this.Uranium < 0 || this.Titanite < 0 || this.Biochips < 0 || this.BlackCrystals < 0 || this.ConstructionItems < 0;
        }

        public bool IsEmpty()
        {
            // Works on the sum, so fields of mixed sign can cancel: {Money 5, Uranium -5} counts
            // as empty. A NaN field makes the sum NaN and the result false.
            return this.Capacity() <= 0;
        }
        
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // An exact type match is required, so an instance of a subclass never equals a plain
            // Resources.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return this.Equals((Resources)obj);
        }

        public override int GetHashCode()
        {
            // Combines the same seven fields as Equals, so equal bundles hash equally. The objects
            // are mutable, so don't change one while it is a dictionary key.
            int hashCode = this.GoldMoney.GetHashCode();
            hashCode = (hashCode * 397) ^ this.Money.GetHashCode();
            hashCode = (hashCode * 397) ^ this.Uranium.GetHashCode();
            hashCode = (hashCode * 397) ^ this.Titanite.GetHashCode();
            hashCode = (hashCode * 397) ^ this.Biochips.GetHashCode();
            hashCode = (hashCode * 397) ^ this.BlackCrystals.GetHashCode();
            hashCode = (hashCode * 397) ^ this.ConstructionItems.GetHashCode();
            return hashCode;
        }
    }
}
