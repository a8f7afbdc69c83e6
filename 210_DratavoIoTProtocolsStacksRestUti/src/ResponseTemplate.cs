/*
 * Holds five string properties describing a response: a result token, error and success entries,
 * and their expected values.
 */
namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities
{
    public class ResponseTemplate
    {
        #region | PRoperties | 
        public string ResultToken { get; set; }
        public string Error { get; set; }
        public string Success { get; set; }
        public string SuccessValue { get; set; }
        public string ErrorValues { get; set; }
        #endregion
    }
}
