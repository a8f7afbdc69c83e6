namespace Dratavo.HelpDesk.Framework.Core
{
    using System;
    using System.Collections.Generic;

    public static class ExceptionExtensions
    {
        /// <summary>
        /// The messages of the exception and of its inner exceptions, outermost first, joined by " ".
        /// </summary>
        public static string CombineMessages(this Exception exception)
        {
            var messages = new List<string>();
            for (var current = exception; current != null; current = current.InnerException)
            {
                messages.Add(current.Message);
            }

            return string.Join(" ", messages);
        }
    }
}
