/*
 * One result entry holding either an ErrorContent or a string map of successes; each one-argument
 * constructor sets one and leaves the other null.
 */
using System.Collections.Generic;

namespace Dratavo.IoT.Simulators.Hue.Models
{
    public class TResult
    {
        public TResult() { }

        public TResult(ErrorContent error)
        {
            Error = error;
        }

        public TResult(Dictionary<string, string> success)
        {
            Success = success;
        }

        public ErrorContent Error { get; set; }
        public Dictionary<string, string> Success { get; set; }
    }
}
