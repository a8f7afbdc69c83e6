/*
 * Keeps one object per file as JSON, optionally encrypted, for subclasses to expose through typed
 * accessors. The constructor maps the path through a file container and creates its folder. Every
 * read and write then holds one single-slot semaphore, so file access within an instance runs one
 * at a time. Writes overwrite the file and widen its permissions. Reads decrypt when possible and
 * return default(T) on failure, deleting files that cannot be parsed.
 */
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.HostAccess;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.Logging;

using System;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Connect.Common.LocalSettings
{
	public abstract class ObjectPersister
	{
		private static readonly JsonSerializerOptions JsonSerializerOptions = JsonSerializerUtilities.DefaultOptions;

		private const int BUFFER_SIZE = 4096;

		protected readonly ILogWrapper Log;
		private BaseDataProtector DataProtector { get; set; }
		private bool UseEncryption {get;}
		/// <summary>
		/// One slot makes this a mutex per instance; Delete does not take it, which lets the read
		/// methods call Delete while still holding it.
		/// </summary>
		private readonly SemaphoreSlim semaphore = new SemaphoreSlim(1);

		private string fileName;
		private string dirPath;
		private string filePath;

		public ObjectPersister(string filePath, BaseDataProtector dataProtector, ILogWrapper log, FileContainer container = null)
		{
			container ??= PassthroughFileContainer.Instance;

			Log = log;

			this.filePath = container.ResolvePath(filePath);

			this.fileName = Path.GetFileName(this.filePath);
			this.dirPath = Path.GetDirectoryName(this.filePath);

			// CreateDirectory does nothing when the folder already exists; a failure here is only
			// logged and construction carries on.
			if (!Directory.CreateDirectory(dirPath).Exists)
			{
				Log.Error($"Could not create folder {this.filePath}");
			}

			// Encryption is on only when a protector is given, so DataProtector is never used
			// while it is null.
			if (dataProtector != null)
			{
				UseEncryption = true;
				DataProtector = dataProtector;
			}
		}

		/// <summary>
		/// Overwrites the whole file. With throwException false a failure is only logged, so the
		/// caller cannot tell it from success.
		/// </summary>
		protected void Write<T>(T dataObject, bool throwException = false)
		{
			semaphore.Lock();
			try
			{
				string dataToWrite = Serialize(dataObject);

				File.WriteAllText(filePath, dataToWrite);
				FileSystem.GiveEveryonePermission(filePath);
			}
			catch (Exception ex)
			{
				Log.Error($"Could not serialize, encrypt and store data to {dirPath}", ex);

				if (throwException) throw;
			}
			finally
			{
				semaphore.Release();
			}
		}

		/// <summary>
		/// FileMode.Create truncates an existing file; unlike Write, failures here are never
		/// rethrown to the caller.
		/// </summary>
		protected async Task WriteAsync<T>(T dataObject)
		{
			await semaphore.LockAsync().ConfigureAwait(false);
			try
			{
				var bytesToWrite = Encoding.UTF8.GetBytes(Serialize(dataObject));
				using (var stream = new FileStream(filePath, FileMode.Create))
				{
					await stream.WriteAsync(bytesToWrite, 0, bytesToWrite.Length);
				}
				FileSystem.GiveEveryonePermission(filePath);
			}
			catch (Exception ex)
			{
				Log.Error($"Could not serialize, encrypt and store data to {dirPath}", ex);
			}
			finally
			{
				semaphore.Release();
			}
		}

		protected async Task WriteJsonAsync<T>(T dataObject)
		{
			await semaphore.LockAsync().ConfigureAwait(false);
			try
			{
				var bytesToWrite = Encoding.UTF8.GetBytes(SerializeJson(dataObject));
				using (var stream = new FileStream(filePath, FileMode.Create))
				{
					await stream.WriteAsync(bytesToWrite, 0, bytesToWrite.Length);
				}
				FileSystem.GiveEveryonePermission(filePath);
			}
			catch (Exception ex)
			{
				Log.Error($"Could not serialize, encrypt and store data to {dirPath}", ex);
			}
			finally
			{
				semaphore.Release();
			}
		}

		protected T Read<T>()
		{
			return this.Read<T>(filePath);
		}

		/// <summary>
		/// A missing file or another IO error returns default(T) and keeps the file, while any
		/// other failure, such as invalid JSON, deletes the instance's file. FileNotFoundException
		/// derives from IOException, so its catch must come first.
		/// </summary>
		protected T Read<T>(string filePath)
		{
			var result = default(T);
			semaphore.Lock();
			try
			{
				string content = File.ReadAllText(filePath);
				result = JsonSerializer.Deserialize<T>(Decrypt(content), JsonSerializerOptions);
			}
			catch (FileNotFoundException)
			{
				var folderName = Path.GetDirectoryName(filePath);
				Log.Warn($"Data file not found: {folderName}");
			}
			catch (IOException ex)
			{
				Log.Warn($"Cannot open file {filePath}: {ex.Message}");
			}
			catch (Exception ex)
			{
				Log.Error($"Could not read, decrypt and deserialize data from file. Will delete it: {dirPath}", ex);
				Delete();
			}
			finally
			{
				semaphore.Release();
			}

			return result;
		}

		/// <summary>
		/// Unlike Read, an IO error other than a missing file also lands in the general catch and
		/// deletes the file.
		/// </summary>
		protected async Task<T> ReadAsync<T>()
		{
			var data = default(T);
			await semaphore.LockAsync().ConfigureAwait(false);
			try
			{
				// This throw is caught below, so it also leads to Delete, which logs the same
				// condition.
				if (fileName == null)
				{
					throw new Exception("No filename has been assigned.");
				}
				var content = await File.ReadAllTextAsync(filePath).ConfigureAwait(false);
				var s = Decrypt(content);
				data = JsonSerializer.Deserialize<T>(s, JsonSerializerOptions);

			}
			catch (FileNotFoundException)
			{
				Log.Warn($"Data file not found: {dirPath}");
			}
			catch (Exception e)
			{
				Log.Error($"Could not read, decrypt and deserialize data from file. Will delete it: {dirPath}", e);
				Delete();
			}
			finally
			{
				semaphore.Release();
			}
			return data;
		}

		protected async Task<T> ReadJsonAsync<T>()
		{
			var data = default(T);
			await semaphore.LockAsync().ConfigureAwait(false);
			try
			{
				if (fileName == null)
				{
					throw new Exception("No filename has been assigned.");
				}
				var content = File.ReadAllText(filePath);
				data = JsonSerializer.Deserialize<T>(Decrypt(content), JsonSerializerOptions);

			}
			catch (FileNotFoundException)
			{
				Log.Warn($"Data file not found: {dirPath}");
			}
			catch (Exception e)
			{
				Log.Error($"Could not read, decrypt and deserialize data from file. Will delete it: {dirPath}", e);
				Delete();
			}
			finally
			{
				semaphore.Release();
			}
			return data;
		}

		/// <summary>
		/// Takes no semaphore and only logs failures; File.Delete does not throw for a missing file
		/// in an existing folder.
		/// </summary>
		public virtual void Delete()
		{
			try
			{
				if (fileName == null)
				{
					throw new Exception("No filename has been assigned.");
				}
				Log.Debug($"Deleting persistent storage file at: {filePath}");
				File.Delete(filePath);
			}
			catch (Exception ex)
			{
				Log.Error($"Failed to delete file: {filePath}", ex);
			}
		}

		private string Serialize(object dataObject)
		{
			if (fileName == null)
			{
				throw new Exception("No filename has been assigned.");
			}
			// With encryption on, the JSON text is replaced by the protector's output before it is
			// written.
			var result = JsonSerializer.Serialize(dataObject, JsonSerializerOptions);
			if (UseEncryption)
			{
				result = DataProtector.Encrypt(result);
			}

			return result;
		}

		private string SerializeJson(object dataObject)
		{
			if (fileName == null)
			{
				throw new Exception("No filename has been assigned.");
			}
			var result = JsonSerializer.Serialize(dataObject, JsonSerializerOptions);
			if (UseEncryption)
			{
				result = DataProtector.Encrypt(result);
			}

			return result;
		}

		/// <summary>
		/// Returns the input unchanged when encryption is off or TryDecrypt fails, so content the
		/// protector rejects is deserialized as written.
		/// </summary>
		private string Decrypt(string stringData)
		{
			if (UseEncryption && DataProtector.TryDecrypt(stringData, out var text))
			{
				return text;
			}
			return stringData;
		}
	}
}
