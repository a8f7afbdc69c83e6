using Dratavo.Identity.Resources.Enums;

namespace Dratavo.Identity.Resources.Model
{
    public class UserRequest
    {

        /// <summary>
        /// Instantiates a new instance of <see cref="UserRequest"/> Class.
        /// </summary>
        public UserRequest(string firstName, string lastName, string email, UserTypes userType)
        {
            // Checks run in this order: firstName, email, lastName. The exception message is only
            // the parameter name, not an ErrorMessages text.
            if (string.IsNullOrEmpty(firstName))
            {
                throw new ArgumentNullException(nameof(firstName));
            }
            else if (string.IsNullOrEmpty(email))
            {
                throw new ArgumentNullException(nameof(email));
            }
            else if (string.IsNullOrEmpty(lastName))
            {
                throw new ArgumentNullException(nameof(lastName));
            }

            UserType = userType;
            FirstName = firstName;
            Email = email;
            LastName = lastName;
        }
        /// <summary>
        /// The constructor always overwrites this ApplicationUser initializer with its userType
        /// argument.
        /// </summary>
        public UserTypes UserType { get; private set; } = UserTypes.ApplicationUser;
        /// <summary>
        /// <exception cref="ArgumentNullException">First Name is null it is mandatory.</exception>
        /// </summary>
        public string FirstName { get; private set; }

        /// <summary>
        /// <exception cref="ArgumentNullException">Last Name is null it is mandatory.</exception>
        /// </summary>
        public string LastName { get; private set; }

        /// <summary>
        /// <exception cref="ArgumentNullException">Email is null it is mandatory.</exception>
        /// </summary>
        public string Email { get; private set; }
        /// <summary>
        /// PhoneNumber is optional and can be set after construction.
        /// </summary>
        public string PhoneNumber { get; set; }
    }
}
