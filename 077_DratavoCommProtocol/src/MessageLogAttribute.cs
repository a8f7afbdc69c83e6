using System;

namespace Dratavo.Comm.Protocol
{
   /// <summary>
   /// Use this attribute for fields or properties that should be logged
   /// </summary>
   [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
   public sealed class MessageLogAttribute : Attribute
   {
      /// <summary>
      /// The key written to the log. When this is null, the member's own name is used.
      /// </summary>
      public string Name
      {
         get;
         set;
      }

      /// <summary>
      /// When set, the value is logged as one text value rather than broken into its members.
      /// </summary>
      public bool LogAsString
      {
         get;
         set;
      }

      /// <summary>
      /// When set, the value is converted to this type before it is logged.
      /// </summary>
      public Type LogAs
      {
         get;
         set;
      }
   }
}
