namespace Dratavo.IoT.ManagementServer.DataStructures.SqViews
{
    using SqExpress;

    /// <summary>
    /// Contains method of all the views
    /// </summary>
    public static class AllViews
    {
        /// <summary>
        /// Gets <see cref="ViewRuleDeviceIds"/> instance.
        /// </summary>
        /// <returns><see cref="ViewRuleDeviceIds"/> instance</returns>
        public static ViewRuleDeviceIds GetRuleDeviceIds() => new(Alias.Auto);

        /// <summary>
        /// Gets <see cref="ViewRuleDeviceIds"/> instance with given <see cref="alias"/>.
        /// </summary>
        /// <returns><see cref="ViewRuleDeviceIds"/> instance</returns>
        public static ViewRuleDeviceIds GetRuleDeviceIds(Alias alias) => new(alias);

        /// <summary>
        /// Gets <see cref="ViewRuleDeviceTypeIds"/> instance.
        /// </summary>
        /// <returns><see cref="ViewRuleDeviceTypeIds"/> instance</returns>
        public static ViewRuleDeviceTypeIds GetRuleDeviceTypeIds() => new(Alias.Auto);

        /// <summary>
        /// Gets <see cref="ViewRuleDeviceTypeIds"/> instance with given <see cref="alias"/>.
        /// </summary>
        /// <returns><see cref="ViewRuleDeviceTypeIds"/> instance</returns>
        public static ViewRuleDeviceTypeIds GetRuleDeviceTypeIds(Alias alias) => new(alias);

        /// <summary>
        /// Gets <see cref="ViewRuleGroupIds"/> instance.
        /// </summary>
        /// <returns><see cref="ViewRuleGroupIds"/> instance</returns>
        public static ViewRuleGroupIds GetRuleGroupIds() => new(Alias.Auto);

        /// <summary>
        /// Gets <see cref="ViewRuleGroupIds"/> instance with given <see cref="alias"/>.
        /// </summary>
        /// <returns><see cref="ViewRuleGroupIds"/> instance</returns>
        public static ViewRuleGroupIds GetRuleGroupIds(Alias alias) => new(alias);
    }
}
