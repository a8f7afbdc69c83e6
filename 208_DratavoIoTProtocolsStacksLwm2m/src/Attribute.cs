using System;
using System.Runtime.InteropServices;

namespace Dratavo.IoT.Protocols.Stacks.Lwm2m
{
    public static class Attribute
    {
        public static byte[] GetAttribute(string attrib, out int dataLen)
        {
            dataLen = 0;
            var attribs = attrib.Split(';');
            if(attribs.Length == 0)
            {
                return null;
            }
            var att = new AttributeStruct();
            foreach(var at in attribs)
            {
                var values = at.Split('=');
                if(values.Length == 0)
                {
                    continue;
                }
                switch(values[0].ToUpper())
                {
                    case "GT":
                        att.GreaterThan = double.Parse(values[1]);
                        att.ToSet |= AttributeValueSet.HaveGt;
                        break;
                    case "LT":
                        att.LessThan = double.Parse(values[1]);
                        att.ToSet |= AttributeValueSet.HaveLt;
                        break;
                    case "STEP":
                        att.Step = double.Parse(values[1]);
                        att.ToSet |= AttributeValueSet.HaveStep;
                        break;
                    case "PMAX":
                        att.MaxPeriod = uint.Parse(values[1]);
                        att.ToSet |= AttributeValueSet.HaveMax;
                        break;
                    case "PMIN":
                        att.MinPeriod = uint.Parse(values[1]);
                        att.ToSet |= AttributeValueSet.HaveMin;
                        break;
                }
            }

            if(att.ToSet == AttributeValueSet.Nothing)
            {
                return null;
            }


            dataLen = Marshal.SizeOf(att);
            var result = new byte[dataLen];
            var ptrAttr = Marshal.AllocHGlobal(dataLen);
            Marshal.StructureToPtr(att, ptrAttr, true);
            Marshal.Copy(ptrAttr, result, 0, dataLen);
            Marshal.FreeHGlobal(ptrAttr);

            return result;
        }
    }
}
