using System;
using System.Linq;
using System.Collections.Generic;

namespace Dratavo.IoT.ManagementServer.Rules.Engine2.CustomDataTypes
{
    //This is a little hacky, but this is part of a POC.
    //This demonstrates that we should be able to handle different comparisions between datatypes, and become more of a universal calculator.

    internal class Soda : IComparable<Soda>
    {
        public string flavor;
        /// <summary>
        /// Ranks flavors for ordering. Keys match case-sensitively, so "Coke" is rejected.
        /// </summary>
        static Dictionary<string, int> goodnesses = new Dictionary<string, int>
        {
            { "coke", 1 },
            { "pepsi", 2 },
            { "orange", 3 },
        };
        public Soda(string flavor)
        {
            if (!goodnesses.ContainsKey(flavor))
            {
                throw new Exception("Soda does not exist: " + flavor + ". Valid types: " + string.Join(",", goodnesses.Keys.ToList()));
            }
            this.flavor = flavor;
        }
        /// <summary>
        /// Ordering follows rank, so orange &gt; coke because 3 &gt; 1. A flavor missing from the
        /// table ranks 0, which can only happen if flavor is changed after construction.
        /// </summary>
        public int CompareTo(Soda other)
        {
            int me = 0;
            if (goodnesses.ContainsKey(this.flavor))
                me = goodnesses[this.flavor];

            int you = 0;
            if (goodnesses.ContainsKey(other.flavor))
                you = goodnesses[other.flavor];

            return me.CompareTo(you);
        }
    }
}
