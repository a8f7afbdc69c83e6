using System;
using System.Collections.Generic;

namespace Dratavo.IoT.Protocols.Stacks.Lwm2m
{
    internal class FourTupleList<T1, T2, T3, T4> : List<Tuple<T1, T2, T3, T4>>
    {
        public void Add(T1 item1, T2 item2, T3 item3, T4 item4)
        {
            Add(new Tuple<T1, T2, T3, T4>(item1, item2, item3, item4));
        }
    }
}
