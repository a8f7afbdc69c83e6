using Newtonsoft.Json.Linq;
using Dratavo.XTSocket.Iam.Interfaces;
using Dratavo.XTSocket.Iam.Model;
using Dratavo.XTSocket.Ipc.Models;
using Dratavo.XTSocket.Transform.Interfaces;

namespace Dratavo.XTSocket.Iam.Core
{
    /// <summary>
    /// IFeature wrapper that integrates IAM feature handling into the standard IFeature interface.
    /// Allows IAM features (events and polling) to be treated like regular transform features.
    /// </summary>
    internal class IFeatureWrapper : IFeature
    {
        private IFeature _feature;
        private IIamController _iamController;

        /// <summary>
        /// Constructor that wraps an existing IFeature with IAM capability.
        /// </summary>
        /// <param name="feature">The feature to wrap</param>
        /// <param name="iamController">The IAM controller for handling IAM features</param>
        public IFeatureWrapper(IFeature feature, IIamController iamController)
        {
            _feature = feature;
            _iamController = iamController;
        }

        /// <summary>
        /// Start event monitoring for IAM features and delegate others to wrapped feature.
        /// </summary>
        public override void StartEvent(List<string> features)
        {
            var regularFeatures = new List<string>();
            
            foreach (var feature in features)
            {
                if (_iamController.IsValidIamType(feature))
                {
                    // Start is async void, so this returns before the collector has started and
                    // failures are not seen here.
                    _iamController.Start(_iamController.GetIamTypeByKey(feature));
                }
                else
                {
                    regularFeatures.Add(feature);
                }
            }
            
            // The wrapped feature is not called when the list held only IAM keys or was empty.
            if (regularFeatures.Count > 0)
            {
                _feature.StartEvent(regularFeatures);
            }
        }

        /// <summary>
        /// Stop event monitoring for IAM features and delegate others to wrapped feature.
        /// </summary>
        public override void StopEvent(List<string> features)
        {
            var regularFeatures = new List<string>();
            
            foreach (var feature in features)
            {
                if (_iamController.IsValidIamType(feature))
                {
                    _iamController.Stop(_iamController.GetIamTypeByKey(feature));
                }
                else
                {
                    regularFeatures.Add(feature);
                }
            }
            
            if (regularFeatures.Count > 0)
            {
                _feature.StopEvent(regularFeatures);
            }
        }

        /// <summary>
        /// Called before retrieving data - delegates to wrapped feature.
        /// </summary>
        public override void OnPreGetData()
        {
            // IAM features don't require special pre-operations
            _feature.OnPreGetData();
        }

        /// <summary>
        /// Get feature data for a request key.
        /// Routes IAM type keys to IAM controller, others to wrapped feature.
        /// </summary>
        public override object? GetData(Request request)
        {
            // IAM keys never reach the wrapped feature's GetData.
            if (_iamController.IsValidIamType(request.key))
            {
                return ProcessIamKeyRequest(request);
            }
            return _feature.GetData(request);
        }

        /// <summary>
        /// Called after retrieving data - delegates to wrapped feature.
        /// </summary>
        public override void OnPostGetData()
        {
            // IAM features don't require special post-operations
            _feature.OnPostGetData();
        }
        
        private object? ProcessIamKeyRequest(Request request)
        {
            var iamType = _iamController.GetIamTypeByKey(request.key);
            // Returns null when Collect reports a failure or a non-Data result, and the raw
            // payload otherwise.
            return (_iamController.Collect(iamType) as CollectorResult.Data)?.payload;
        }

        /// <summary>
        /// Handle incoming messages - delegates to wrapped feature.
        /// </summary>
        public override void OnMessageReceived(string from, string message)
        {
            _feature.OnMessageReceived(from, message);
        }

        /// <summary>
        /// Initialize wrapped feature.
        /// </summary>
        public override bool Init(JObject parameters)
        {
            return _feature.Init(parameters);
        }

        /// <summary>
        /// Get feature info and return all supported features from wrapped feature.
        /// </summary>
        public override JObject GetInfo(List<Request>? attributes)
        {
            // IAM types are not added to the info returned here.
            return _feature.GetInfo(attributes);
        }

        /// <summary>
        /// Called after initialization - delegates to wrapped feature.
        /// </summary>
        public override void OnConnected(string name)
        {
            _feature.OnConnected(name);
        }

        /// <summary>
        /// Called on disconnection - delegates to wrapped feature.
        /// </summary>
        public override void OnDisconnected(string name)
        {
            _feature.OnDisconnected(name);
        }
    }
}
