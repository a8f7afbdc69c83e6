using System.Dynamic;
using System.Reflection;

namespace Dratavo.Cryptography
{
    /// <summary>
    /// Forwards dynamic member calls by name to a wrapped, typically late-bound COM, object. An exception thrown by
    /// the wrapped object goes to the exception action instead of the caller, and the call then yields null.
    /// </summary>
    public class DynamicObjectWrapper : DynamicObject
    {
        private readonly object _target;
        private readonly Action<Exception> _exceptionAction;

        public DynamicObjectWrapper(object target, Action<Exception> exceptionAction)
        {
            _target = target ?? throw new ArgumentNullException(nameof(target));
            _exceptionAction = exceptionAction ?? throw new ArgumentNullException(nameof(exceptionAction));
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = Forward(binder.Name, BindingFlags.GetProperty, Array.Empty<object>());
            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            Forward(binder.Name, BindingFlags.SetProperty, new[] { value });
            return true;
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            result = Forward(binder.Name, BindingFlags.InvokeMethod, args);
            return true;
        }

        private object Forward(string name, BindingFlags flags, object[] args)
        {
            try
            {
                return _target.GetType().InvokeMember(name, flags | BindingFlags.Public | BindingFlags.Instance, null, _target, args);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                _exceptionAction(e.InnerException);
            }
            catch (Exception e)
            {
                _exceptionAction(e);
            }

            return null;
        }
    }
}
