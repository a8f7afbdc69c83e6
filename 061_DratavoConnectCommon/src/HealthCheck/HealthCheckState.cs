using System.Reflection;
using System.Text.Json.Serialization;
using Serilog;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Json;
using Convert = System.Convert;
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;
using NullValueHandling = Newtonsoft.Json.NullValueHandling;

namespace Dratavo.Connect.Common.HealthCheck
{
    /// <summary>
    /// Represents the health state of a component, possibly containing child health states.
    /// </summary>
    public class HealthCheckState
    {
       /// <summary>
       /// The logger is bound to the declaring type through reflection.
       /// </summary>
       private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType!);

        /// <summary>
        /// Gets or sets the component type.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("componentType")]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [System.Text.Json.Serialization.JsonPropertyName("componentType")]
        [System.Text.Json.Serialization.JsonConverter(typeof(JsonStringEnumConverter))]
        public ComponentType ComponentType { get; set; }

        /// <summary>
        /// Gets or sets the component id.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("componentId", NullValueHandling = NullValueHandling.Ignore)]
        [System.Text.Json.Serialization.JsonPropertyName("componentId")]
        public string? ComponentId { get; set; }

        /// <summary>
        /// Gets or sets the name of the component.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
        [System.Text.Json.Serialization.JsonPropertyName("name")]
        public string? Name { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the component is healthy.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("status")]
        [System.Text.Json.Serialization.JsonPropertyName("status")]
        public bool Status { get; set; }

        /// <summary>
        /// Gets or sets the address of the component.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("address", NullValueHandling = NullValueHandling.Ignore)]
        [System.Text.Json.Serialization.JsonPropertyName("address")]
        public string? Address { get; set; }

        /// <summary>
        /// Gets or sets the error message, if any.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("errorMessage", NullValueHandling = NullValueHandling.Ignore)]
        [System.Text.Json.Serialization.JsonPropertyName("errorMessage")]
        public string? ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets the timestamp of when the state was recorded.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("timestamp")]
        [System.Text.Json.Serialization.JsonPropertyName("timestamp")]
        public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.UtcNow;

        /// <summary>
        /// Gets or sets the child health states (e.g. for PA with child instances).
        /// </summary>
        [Newtonsoft.Json.JsonProperty("subComponentHealthStates", NullValueHandling = NullValueHandling.Ignore)]
        [System.Text.Json.Serialization.JsonPropertyName("subComponentHealthStates")]
        public List<HealthCheckState>? SubComponentHealthStates { get; set; }

        /// <summary>
        /// Gets or sets the list of certificates relevant for this component.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("certificateList", NullValueHandling = NullValueHandling.Ignore)]
        [System.Text.Json.Serialization.JsonPropertyName("certificateList")]
        public List<CertificateData>? CertificateList { get; set; }

        /// <summary>
        /// Gets or sets the memory usage in Megabytes of the component.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("memoryUsageInMb", NullValueHandling = NullValueHandling.Ignore)]
        [System.Text.Json.Serialization.JsonPropertyName("memoryUsageInMb")]
        public double MemoryUsageInMb { get; set; }
        
        /// <summary>
        /// Gets or sets the version of the component.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("version", NullValueHandling = NullValueHandling.Ignore)]
        [System.Text.Json.Serialization.JsonPropertyName("version")]
        public string? Version { get; set; }
        
        /// <summary>
        /// Stores current update status of the PA.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("updateStatus", NullValueHandling = NullValueHandling.Ignore)]
        [System.Text.Json.Serialization.JsonPropertyName("updateStatus")]
        public ProtocolAdapterUpdateStatus? UpdateStatus { get; set; }

        /// <summary>
        /// Stores current disabled state of the PA.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("disabled")]
        [System.Text.Json.Serialization.JsonPropertyName("disabled")]
        public bool Disabled { get; set; } = false;
        
        /// <summary>
        /// Stores current cluster role of the PA.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("clusterRole")]
        [System.Text.Json.Serialization.JsonPropertyName("clusterRole")]
        public ProtocolAdapterClusterRole? ClusterRole { get; set; }
                
        /// <summary>
        /// Stores current cluster id of the PA.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("clusterId", NullValueHandling = NullValueHandling.Ignore)]
        [System.Text.Json.Serialization.JsonPropertyName("clusterId")]
        public int? ClusterProtocolAdapterId { get; set; }

        /// <summary>
        /// Stores the latest state of the PA.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("paState", NullValueHandling = NullValueHandling.Ignore)]
        [System.Text.Json.Serialization.JsonPropertyName("paState")]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [System.Text.Json.Serialization.JsonConverter(typeof(JsonStringEnumConverter))]
        public ProtocolStatus? PaState { get; set; }

        /// <summary>
        /// Gets or sets the alive status of the instances of the component.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("instanceState", NullValueHandling = NullValueHandling.Ignore)]
        [System.Text.Json.Serialization.JsonPropertyName("instanceState")]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [System.Text.Json.Serialization.JsonConverter(typeof(JsonStringEnumConverter))]
        public ProtocolInstanceState? InstanceState { get; set; }
        
        /// <summary>
        /// Indicates if current instance of Health Check is being executed.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("checkingInProgress")]
        [System.Text.Json.Serialization.JsonPropertyName("checkingInProgress")]
        public bool CheckingInProgress { get; set; }

        /// <summary>
        /// Creates an artificial component id for the component based on the component type and the address.
        /// </summary>
        /// <returns>Id of the component.</returns>
        public string CreateArtificialComponentId()
        {
            // This is used when no real id exists. A null Address gives a trailing "-", for
            // example "MqttPA-".
            return ComponentType + "-" + Address;
        }

        /// <summary>
        /// Gets the current memory usage of the DratavoConnect Component in MB.
        /// </summary>
        /// <returns>The memory usage in MB.</returns>
        public static double GetMemoryUsageInMb()
        {
            var process = System.Diagnostics.Process.GetCurrentProcess();
            // The working set is the physical memory in use now, not the managed heap size, so it
            // includes native memory.
            var memoryUsageInMb = process.WorkingSet64.BytesToMegabytes();

            Log.Debug("Memory usage of {CurrentProcessProcessName} = {D} MB", process.ProcessName, memoryUsageInMb);

            return memoryUsageInMb;
        }

        /// <summary>
        /// This is the raw working set in bytes, with no rounding from the megabyte conversion.
        /// </summary>
        public static long GetMemoryUsageInBytes()
        {
            var process = System.Diagnostics.Process.GetCurrentProcess();
            var memoryUsageInBytes = process.WorkingSet64;

            Log.Debug("Memory usage of {CurrentProcessProcessName} = {MemoryUsageInBytes} Bytes", process.ProcessName, memoryUsageInBytes);

            return memoryUsageInBytes;
        }

        /// <summary>
        /// A derived type can pass its own instance so the base fields are filled into it. Version,
        /// UpdateStatus, ClusterRole and ClusterProtocolAdapterId are not copied.
        /// </summary>
        protected HealthCheckState Clone(HealthCheckState? clone = null)
        {
            if (clone is null)
            {
                clone = new HealthCheckState();
            }

            clone.ComponentType = ComponentType;
            clone.ComponentId = ComponentId;
            clone.Name = Name;
            clone.Status = Status;
            clone.Address = Address;
            clone.ErrorMessage = ErrorMessage;
            clone.Timestamp = Timestamp;
            clone.MemoryUsageInMb = MemoryUsageInMb;
            clone.Disabled = Disabled;
            clone.PaState = PaState;
            clone.InstanceState = InstanceState;
            clone.CheckingInProgress = CheckingInProgress;
            // Child states are cloned deeply by recursion, so edits to the clone's children do not
            // reach the original.
            clone.SubComponentHealthStates = SubComponentHealthStates?.Select(x => x.Clone()).ToList();
            // The certificate list is a new list, but the CertificateData items are shared with
            // the original.
            clone.CertificateList = CertificateList?.ToList();
            return clone;
        }

        public override string ToString()
        {
            return $"{ComponentType} {Name} {Status}";
        }
    }
}
