/*
 * Holds three values of any types in public, settable fields, marked Serializable for serializers
 * that need the attribute.
 */
using System;

namespace Utils
{
    [Serializable]
    public class Triplet<F, S, T>
    {
        public F first;
        public S second;
        public T third;

        public Triplet(F first, S second, T third)
        {
            this.first = first;
            this.second = second;
            this.third = third;
        }
    }
}
