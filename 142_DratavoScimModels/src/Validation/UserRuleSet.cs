using Dratavo.Scim.Models.Schema;

namespace Dratavo.Scim.Models.Validation
{
    /// <summary>
    /// Validation rules for <see cref="User"/>.
    /// </summary>
    internal class UserRuleSet : ResourceRuleSet<User>
    {
        /// <summary>
        /// Configure the validation rules for user schema.
        /// </summary>
        /// <param name="core2User">SCIM2 user object.</param>
        public override void ConfigureRule(User core2User)
        {
        }
    }
}
