using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.HelpDesk.Service.Activity.Database.Interface
{
    [System.CodeDom.Compiler.GeneratedCode("NG Code Generator", "1.0")]
    [SuppressMessage("Microsoft.Design", "CA1040: Avoid empty interfaces.", Justification = "Generated code.")]
    [SuppressMessage("Microsoft.Maintainability", "CA1502: Maximum cyclomatic complexity is 10.", Justification = "Generated code.")]
    [SuppressMessage("Microsoft.Maintainability", "CA1506: Avoid excessive class coupling.", Justification = "Generated code.")]
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Null", Justification = "Generated code.")]
    [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "long", Justification = "Generated code.")]
    [SuppressMessage("Dratavo.Framework", "FX1005: NamedParamsFirstRule", Justification = "Generated code.")]
    public interface IDeviceCaptureActivityDataProvider : IActivityTypeDataProvider
    {
        ICollection<DeviceCaptureActivityData> GetAll();
        Task<IEnumerable<DeviceCaptureActivityData>> GetAllAsync(CancellationToken cancellationToken);
        ICollection<DeviceCaptureActivityData> GetSpecific(params int[] filter);
        Task<IEnumerable<DeviceCaptureActivityData>> GetSpecificAsync(CancellationToken cancellationToken, params int[] filter);
        DeviceCaptureActivityData Get(int? activityId);
        Task<DeviceCaptureActivityData> GetAsync(int? activityId, CancellationToken cancellationToken);
        void Insert(DeviceCaptureActivityData value);
        Task<int> InsertAsync(DeviceCaptureActivityData value, CancellationToken cancellationToken);
        void Update(DeviceCaptureActivityData value, DeviceCaptureActivityDataColumns ignoreColumns);
        Task<int> UpdateAsync(DeviceCaptureActivityData value, DeviceCaptureActivityDataColumns ignoreColumns, CancellationToken cancellationToken);
        void Delete(int? activityId);
        Task<int> DeleteAsync(int? activityId, CancellationToken cancellationToken);
    }
}
