/*
 * A mutable, serializable two-value holder with value equality. Equals matches only another Pair
 * with the same type arguments, treating two null members as equal. GetHashCode XORs the member
 * hashes, so a pair and its swap of the same type hash alike.
 */
using System;

namespace Utils
{
    [Serializable]
    public class Pair<F, S>
    {
        public F first;
        public S second;

        public Pair(F first, S second)
        {
            this.first = first;
            this.second = second;
        }

        public Pair(Pair<F, S> pair)
        {
            first = pair.first;
            second = pair.second;
        }

        public Pair()
        {
        }
        
        public override bool Equals(object o)
        {
            if (!(o is Pair<F, S>))
                return false;
            var p = (Pair<F, S>) o;
            return ((p.first == null && first == null) || (p.first != null && p.first.Equals(first))) &&
                   ((p.second == null && second == null) || (p.second != null && p.second.Equals(second)));
        }

        /// <summary>
        /// Equal pairs give equal hashes because each null member contributes 0 and non-null
        /// members contribute their own hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return (first == null ? 0 : first.GetHashCode()) ^ (second == null ? 0 : second.GetHashCode());
        }

        public static Pair<A, B> Create<A, B>(A a, B b)
        {
            return new Pair<A, B>(a, b);
        }
    }
}
