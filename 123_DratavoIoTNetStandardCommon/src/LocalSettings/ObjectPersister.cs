using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Dratavo.IoT.NetStandardCommon.Encryption;
using Dratavo.IoT.NetStandardCommon.HostAccess;
using Dratavo.IoT.NetStandardCommon.Logging;

namespace Dratavo.IoT.NetStandardCommon.LocalSettings
{
    /// <summary>
    ///   Serializes, encrypts and stores data objects Only usable for windows Implementation details: Concurrent read/write is allowed (implementation uses reader/writer master/slave pattern) -
    ///   no waiting if only reading, all writes will wait for each other, any reader wanting to write will wait for all readers Any write / read will always wait for a write to complete
    /// </summary>
    public abstract class ObjectPersister
    {
        private const int BUFFER_SIZE = 4096;

        private readonly SemaphoreSlim readLock = new SemaphoreSlim(1);
        private readonly SemaphoreSlim writeLock = new SemaphoreSlim(1);
        protected readonly ILogWrapper cz;
        private string fileName;
        private string dirPath;
        private string filePath;
        private bool UseEncryption { get; }
        private BaseDataProtector DataProtector { get; set; }
        private JsonSerializerSettings jsonSerializerSettings;
        private int readers;

        /// <summary>
        ///   Initializes a new instance of the <see cref="ObjectPersister" /> class.
        /// </summary>
        /// <param name="filePath"> The file name. </param>
        /// <param name="dataProtector"> Specify null to disable encryption. </param>
        /// <param name="log"></param>
        public ObjectPersister(string filePath, BaseDataProtector dataProtector, ILogWrapper log)
        {
            cz = log;

            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                throw new NotSupportedException("ObjectPersister only supports Windows OS.");
            }

            this.filePath = filePath;
            fileName = Path.GetFileName(this.filePath);

            dirPath = Path.GetDirectoryName(this.filePath);
            if (!Directory.CreateDirectory(dirPath).Exists)
            {
                cz.Error("Could not create folder " + this.filePath);
            }            

            jsonSerializerSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, Formatting = Formatting.None };

            if (dataProtector != null)
            {
                UseEncryption = true;
                DataProtector = dataProtector;
            }
        }
        /// <summary>
        ///   Serializes, encrypts and writes the data
        /// </summary>
        /// <param name="dataObject">The object to store</param>
        protected void Write<T>(T dataObject)
        {
            writeLock.Wait();
            try
            {
                if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    throw new NotSupportedException("ObjectPersister only supports Windows OS.");
                }                
                
                var encryptedString = Serialize(dataObject);

                File.WriteAllText(filePath, encryptedString);
                FileSystem.GiveEveryonePermission(filePath);
            }
            catch (Exception e)
            {
                cz.Error("Could not serialize, encrypt and store data to " + dirPath, e);
            }
            finally
            {
                writeLock.Release();
            }
        }
        
        protected async Task WriteAsync<T>(T dataObject)
        {
            await writeLock.WaitAsync();
            try
            {
                if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    throw new NotSupportedException("ObjectPersister only supports Windows OS.");
                }

                var encryptedString = Serialize(dataObject);
                var encoded = Encoding.UTF8.GetBytes(encryptedString);

                using (var stream = new FileStream(filePath, FileMode.Create))
                {
                    await stream.WriteAsync(encoded, 0, encoded.Length);
                }
                FileSystem.GiveEveryonePermission(filePath);
            }
            catch (Exception e)
            {
                cz.Error("Could not serialize, encrypt and store data to " + dirPath, e);
            }
            finally
            {
                writeLock.Release();
            }
        }

        protected T Read<T>() => Read<T>(filePath);

        protected T Read<T>(string filePath)
        {
            var obj = default(T);
            readLock.Wait();
            if (++readers == 1) writeLock.Wait();
            readLock.Release();

            try
            {
                var encryptedContent = File.ReadAllText(filePath);

                obj = JsonConvert.DeserializeObject<T>(Decrypt(encryptedContent), jsonSerializerSettings);
            }
            catch (FileNotFoundException)
            {
                var directoryName = Path.GetDirectoryName(filePath);
                cz.Warn("Data file not found: " + directoryName);
            }
            catch (Exception e)
            {
                cz.Error("Could not read, decrypt and deserialize data from file. Will delete it: " + dirPath, e);
                Delete();
            }
            finally
            {
                readLock.Wait();
                if (--readers == 0) writeLock.Release();
                readLock.Release();
            }
            return obj;
        }
        protected async Task<T> ReadAsync<T>()
        {
            var data = default(T);
            await readLock.WaitAsync();
            if (++readers == 1) await writeLock.WaitAsync();
            readLock.Release();

            try
            {
                if (fileName == null)
                {
                    throw new Exception("No filename has been assigned.");
                }

                var sb = new StringBuilder();

                using (var sourceStream = new FileStream(filePath, FileMode.Open))
                {
                    var buffer = new byte[BUFFER_SIZE];
                    var decoder = Encoding.UTF8.GetDecoder();
                    var chars = new char[Encoding.UTF8.GetMaxCharCount(BUFFER_SIZE)];

                    int numRead;
                    while ((numRead = await sourceStream.ReadAsync(buffer, 0, buffer.Length)) != 0)
                    {
                        var charCount = decoder.GetChars(buffer, 0, numRead, chars, 0);
                        sb.Append(chars, 0, charCount);
                    }
                }
                data = JsonConvert.DeserializeObject<T>(Decrypt(sb.ToString()), jsonSerializerSettings);
            }
            catch (FileNotFoundException)
            {
                cz.Warn("Data file not found: " + dirPath);
            }
            catch (Exception e)
            {
                cz.Error($"Could not read, decrypt and deserialize data from file. Will delete it: {dirPath}", e);
                Delete();
            }
            finally
            {
                await readLock.WaitAsync();
                if (--readers == 0) writeLock.Release();
                readLock.Release();
            }
            return data;
        }

        public virtual void Delete()
        {
            try
            {
                if (fileName == null)
                {
                    throw new Exception("No filename has been assigned.");
                }

                cz.Debug("Deleting persistent storage file at: " + filePath);
                File.Delete(filePath);
            }
            catch (Exception e)
            {
                cz.Error("Failed to delete file: " + filePath, e);
            }
        }
        
        private string Serialize(object dataObject)
        {
            if (fileName == null)
            {
                throw new Exception("No filename has been assigned.");
            }
            var jsonString = JsonConvert.SerializeObject(dataObject, jsonSerializerSettings);

            if (UseEncryption)
            {
                jsonString = DataProtector.Encrypt(jsonString);
            }

            return jsonString;
        }
        private string Decrypt(string stringData)
        {
            if (UseEncryption && DataProtector.TryDecrypt(stringData, out var unencryptedString))
            {
                return unencryptedString;
            }

            return stringData;
        }            
    }
}
