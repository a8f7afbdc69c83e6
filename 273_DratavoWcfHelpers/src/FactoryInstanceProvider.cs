/*
 * An IInstanceProvider that gets service objects from a caller-supplied factory and passes
 * finished objects to an optional release callback. The factory receives the host's service type
 * and, when there is one, the incoming message.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System;

namespace Dratavo.WcfHelpers
{
    public class FactoryInstanceProvider : IInstanceProvider
    {
        Func<Type, System.ServiceModel.Channels.Message, object> _getInstance;
        Action<object> _releaseInstance;

        public FactoryInstanceProvider(Func<Type, System.ServiceModel.Channels.Message, object> getInstance, Action<object> releaseInstance)
        {
            if (getInstance == null)
            {
                throw new ArgumentNullException("getInstance");
            }
            _getInstance = getInstance;
            _releaseInstance = releaseInstance;
        }

        public object GetInstance(InstanceContext instanceContext)
        {
            // This overload has no message and passes null, so the factory must accept a null
            // message.
            return GetInstance(instanceContext, null /* message */);
        }

        public object GetInstance(InstanceContext instanceContext, System.ServiceModel.Channels.Message message)
        {
            if (instanceContext == null)
            {
                throw new ArgumentNullException("instanceContext");
            }

            // The type is read from the host's service description, so every request on the same
            // host asks the factory for the same type.
            return _getInstance(instanceContext.Host.Description.ServiceType, message);
        }

        public void ReleaseInstance(InstanceContext instanceContext, object instance)
        {
            // Without a release delegate, releasing the instance does nothing.
            if (_releaseInstance != null)
            {
                _releaseInstance(instance);
            }
        }
    }
}
