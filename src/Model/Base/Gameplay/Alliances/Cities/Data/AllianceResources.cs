/*
 * Holds an alliance city's two amounts, cash and tech points, with helpers to combine them. The +
 * operator, Sign and Clone build new instances and leave their inputs alone, whereas Add,
 * Substract and Scale mutate the instance itself. Amounts may go below zero; IsNegative is the
 * check for that.
 */
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Alliances.Cities.Data
{
    /// <summary>
    /// The alliance city's own resources: cash and technology points. Add, Substract and Scale
    /// change this instance and return it.
    /// </summary>
    public class AllianceResources
    {
        [Json("c")] public double Cash;
        [Json("t")] public double TechPoints;

        public AllianceResources()
        {
        }

        public AllianceResources(double cash, double techPoints)
        {
            Cash = cash;
            TechPoints = techPoints;
        }

        public static AllianceResources FromCash(double cash)
        {
            return new AllianceResources(cash, 0);
        }

        public static AllianceResources FromTechPoints(double techPoints)
        {
            return new AllianceResources(0, techPoints);
        }

        /// <summary>
        /// Neither operand may be null. For example, (10, 2) + (5, 1) gives a new (15, 3) and
        /// leaves both inputs unchanged.
        /// </summary>
        public static AllianceResources operator +(AllianceResources a, AllianceResources b)
        {
            return new AllianceResources(a.Cash + b.Cash, a.TechPoints + b.TechPoints);
        }

        public AllianceResources Add(AllianceResources r)
        {
            Cash += r.Cash;
            TechPoints += r.TechPoints;
            return this;
        }

        /// <summary>
        /// There is no floor at zero: (10, 2) less (15, 0) leaves (-5, 2), which IsNegative then
        /// reports.
        /// </summary>
        public AllianceResources Substract(AllianceResources r)
        {
            Cash -= r.Cash;
            TechPoints -= r.TechPoints;
            return this;
        }

        /// <summary>
        /// Unlike Add and Substract, it returns nothing, so it cannot be chained.
        /// </summary>
        public void Scale(double k)
        {
            Cash *= k;
            TechPoints *= k;
        }

        /// <summary>
        /// A copy with every amount multiplied by the sign, e.g. -1 for a spending.
        /// </summary>
        public AllianceResources Sign(int sign)
        {
            return new AllianceResources(Cash * sign, TechPoints * sign);
        }

        public AllianceResources Clone()
        {
            return new AllianceResources(Cash, TechPoints);
        }

        public bool IsNegative()
        {
            // True when either amount is below zero, even if the other is positive.
            return Cash < 0 || TechPoints < 0;
        }

        public bool IsEmpty()
        {
            // Exact comparison, so a tiny floating-point leftover from subtraction counts as not
            // empty.
            return Cash == 0 && TechPoints == 0;
        }
    }
}
