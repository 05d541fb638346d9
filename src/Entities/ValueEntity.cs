using System.Linq;

namespace Now.Entities
{
    /// <summary>
    /// An entity that equals another of its type whose public properties hold the same values, so
    /// that the tickers can withhold figures that did not change.
    /// </summary>
    public abstract class ValueEntity
    {
        public override bool Equals(object obj)
        {
            return obj != null && obj.GetType() == GetType()
                   && GetType().GetProperties().All(p => Equals(p.GetValue(this), p.GetValue(obj)));
        }

        public override int GetHashCode()
        {
            return GetType().GetProperties().Aggregate(17, (hash, p) => hash * 31 + (p.GetValue(this) ?? 0).GetHashCode());
        }

        public static bool operator ==(ValueEntity left, ValueEntity right)
        {
            return ReferenceEquals(left, right) || (!ReferenceEquals(left, null) && left.Equals(right));
        }

        public static bool operator !=(ValueEntity left, ValueEntity right)
        {
            return !(left == right);
        }
    }
}
