/*
 * Answers storage-related features on request. VIRTUAL_MEMORY is read from the current process's
 * virtual memory size, while APP_CACHE and INTERNAL_STORAGE come from the injected IStorageApi, in
 * whatever unit it returns. A non-null value is wrapped in CollectorResult.Data, and any other
 * feature yields null. Start and Stop complete at once.
 */
using Dratavo.XTSocket.Common.Iam.Interfaces;
using Dratavo.XTSocket.Iam.Interfaces;
using Dratavo.XTSocket.Iam.Model;
using System.Diagnostics; 
namespace Dratavo.XTSocket.Iam.Collectors
{ 
    internal class StorageCollector : ICollector 
    { 
        private IStorageApi _IStorageApi;
        public StorageCollector(IStorageApi iStorageApi) 
        { 
            _IStorageApi = iStorageApi;
        }
        public Task Start(IAM iam) => Task.CompletedTask;
        public CollectorResult? Collect(IAM iam)
        { 
            // Collect values based on IAM type
            object? value = iam switch 
            { 
                IAM.VIRTUAL_MEMORY => GetVirtualMemory(),
                IAM.APP_CACHE => _IStorageApi.FetchAppCacheSize(),
                IAM.INTERNAL_STORAGE => _IStorageApi.FetchInternalStorageSize(),
                _ => null }; 
                // Only return result if value is not null 
                return value != null ? new CollectorResult.Data(iam, value) : null; 
        } 
        public Task Stop(IAM iam) => Task.CompletedTask; 
        private static long GetVirtualMemory() 
        { 
            Process process = Process.GetCurrentProcess();

            // Virtual Memory: 
            // Linux: /proc/self/status – VmSize (KB)
            // Android: /proc/self/status – VmSize (KB)
            long virtualBytes = process.VirtualMemorySize64;
            // Bytes are converted to whole MiB with truncation, so 1,610,612,736 bytes gives 1536.
            return virtualBytes / (1024 * 1024);
        } 
    } 
}
