using System;

namespace Dratavo.HelpDesk.Service.Contracts.Email
{
    /// <summary>
    /// A custom atribute to mark template variables in the objects that could be use in the notofication email.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class TemplateVariableAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TemplateVariableAttribute"/> class.
        /// </summary>
        /// <param name="name">The name of the estmplate variable.</param>
        public TemplateVariableAttribute(string name)
        {
            // The name is stored as given, with no check for null, empty or duplicate names; two
            // properties given the same name are not told apart here.
            Name = name;
        }

        /// <summary>
        /// Gets the name of the estmplate variable.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; private set; }
    }
}
