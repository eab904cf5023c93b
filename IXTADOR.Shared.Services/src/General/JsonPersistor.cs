using IXTADOR.Shared.Services.General.Parsing;
using IXTADOR.Shared.Services.General.PlatformSpecific;
using Mitatix.App.Wpf.Telemetries;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.General
{
    public class JsonPersistor
    {
        private readonly IDataStore _dataStore;
        private readonly IExternalAnalytics _analytics;

        private JsonSerializerSettings _settings =
            JsonSerializerSettingOptions.JsonPersistorSettings;

        /// <summary>
        /// There is one semaphore per file key, so saves and deletes on different keys never block
        /// each other.
        /// </summary>
        private readonly ConcurrentDictionary<string, SemaphoreSlim> _semaphores = new();

        /// <summary>
        /// While this is set, every Save returns without writing anything.
        /// </summary>
        public static bool ClearingCacheDoNotSave = false;

        /// <summary>
        /// Instances of object are injected in the constructor.
        /// </summary>
        /// <param name="dataStore"></param>
        /// <param name="analytics"></param>
        public JsonPersistor(IDataStore dataStore, IExternalAnalytics analytics)
        {
            _dataStore = dataStore;
            _analytics = analytics;
        }

        /// <summary>
        /// Files are read in this order: the main file, then the working backup, then the stable
        /// backup. The key defaults to the type name.
        /// </summary>
        public T Get<T>(string id = null)
        {
            string key = id ?? typeof(T).Name;
            string fileContent = null;
            bool usingSecondaryBackup = false;
            bool usingWorkingBackup = false;
            
            // Try reading the main file with retries
            try
            {
                fileContent = ReadFileWithRetries(key, maxRetries: 3, delay: 1000);
            }
            catch (Exception)
            {
                // File might be corrupted or missing, continue to backup
                // No analytics call here - main file failure is expected fallback behavior
            }
            
            // If main file failed to read, try working backup (created during save)
            if (string.IsNullOrEmpty(fileContent))
            {
                try
                {
                    fileContent = ReadFileWithRetries(key + "_working_backup", maxRetries: 3, delay: 1000);
                    usingWorkingBackup = true;
                }
                catch (Exception)
                {
                    // Working backup failed, continue to stable backup
                    // No analytics call here - this is expected fallback behavior
                }
            }
            
            // If working backup failed, try stable backup
            if (string.IsNullOrEmpty(fileContent))
            {
                try
                {
                    fileContent = ReadFileWithRetries(key + "_backup", maxRetries: 3, delay: 1000);
                    usingSecondaryBackup = true;
                }
                catch (Exception)
                {
                    // Backup file might not exist or is also corrupted
                    // If no file content is available, return default value
                }
            }
            
            // If all reads failed, return default value
            if (string.IsNullOrEmpty(fileContent))
            {
                // When no file could be read, the result is default(T), which is null for
                // reference types, and no exception is thrown.
                return default;
            }
            
            // Attempt to deserialize the JSON content
            try
            {
                var result = JsonConvert.DeserializeObject<T>(fileContent, _settings);
                
                // Only attempt backup operations if we successfully loaded from main file
                if (!usingSecondaryBackup && !usingWorkingBackup)
                {
                    try
                    {
                        // Main file loaded successfully, update the secondary backup
                        _dataStore.Copy(key, key + "_backup");
                        
                        // Clean up working backup after successful load
                        // If no file exist with the specified key, an exceptions will be thrown and the delete operation will be silently ignored.
                        _dataStore.Delete(key + "_working_backup");
                    }
                    catch (Exception)
                    {
                        // Backup operation failed, but we have the data we need
                        // Don't fail the entire read operation
                    }
                }

                return result;
            }
            catch (Exception deserializationEx)
            {
                // JSON deserialization failed - file content is corrupted
                _analytics.TrackException(deserializationEx, $"[JsonPersistor.Get] Failed to deserialize data from file {key}.");

                // Try to read from the other backup file if we haven't tried both backups yet
                try
                {
                    // If the first content fails to parse, each backup not already tried is
                    // attempted once more. Backup data is returned as is, with no promotion.
                    try
                    {
                        // Try working backup second (most recent)
                        if (!usingWorkingBackup)
                        {
                            fileContent = ReadFileWithRetries(key + "_working_backup", maxRetries: 2, delay: 500);
                            if (!string.IsNullOrEmpty(fileContent))
                            {
                                var result = JsonConvert.DeserializeObject<T>(fileContent, _settings);
                                // Don't update backups since we're using backup data
                                return result;
                            }
                        }
                    }
                    catch (Exception workingBackupEx)
                    {
                        _analytics.TrackException(workingBackupEx, $"[JsonPersistor.Get] Failed to deserialize data from working backup file for {key}.");
                    }
                    
                    // Try stable backup as last resort
                    if (!usingSecondaryBackup)
                    {
                        fileContent = ReadFileWithRetries(key + "_backup", maxRetries: 3, delay: 1000);
                        if (!string.IsNullOrEmpty(fileContent))
                        {
                            var result = JsonConvert.DeserializeObject<T>(fileContent, _settings);
                            // Don't update backups since we're already using backup data
                            return result;
                        }
                    }

                    // This is reached only when neither backup produced content. It rethrows the
                    // original deserialization error to the outer handler.
                    throw;
                }
                catch (Exception backupEx)
                {
                    _analytics.TrackException(backupEx, $"[JsonPersistor.Get] Failed to deserialize data from backup files for {key}.");
                    throw; // Re-throw if both files are corrupted
                }
            }
        }

        /// <summary>
        /// Attempts to read the file with retry logic for shared violations.
        /// </summary>
        /// <param name="key">The file key to read</param>
        /// <param name="maxRetries">Maximum number of retry attempts</param>
        /// <param name="delay">Delay between retries in milliseconds</param>
        /// <returns>File content as string, or null if not found</returns>
        /// <exception cref="Exception">Rethrows the last exception if all retries fail</exception>
        private string ReadFileWithRetries(string key, int maxRetries, int delay)
        {
            int attempts = 0;
            Exception lastException = null;

            // Only an IOException is retried. Any other exception reaches the caller at once.
            while (attempts < maxRetries)
            {
                try
                {
                    // Try to read the file
                    return _dataStore.Get(key);
                }
                catch (IOException ioEx)
                {
                    // Increment attempts and apply exponential backoff delay
                    attempts++;
                    // The wait doubles each time. With delay 1000 and 3 retries, the waits are 1
                    // s, 2 s and 4 s, which blocks the calling thread for up to about 7 s.
                    Task.Delay(delay).Wait(); // Synchronous delay with exponential backoff
                    delay *= 2; // Exponential backoff
                    lastException = ioEx;
                }
            }
            
            // If we've exhausted all retries, rethrow the last exception
            if (lastException != null)
            {
                throw lastException;
            }
            
            // No attempt was made, return null as fallback
            return null;
        }

        public void Save<T>(T value, string id = null)
        {
            if (ClearingCacheDoNotSave)
                return;

            string key = id ?? typeof(T).Name;
            var semaphore = _semaphores.GetOrAdd(key, k => new SemaphoreSlim(1, 1));

            // A zero timeout means a Save that overlaps another operation on the same key is
            // dropped, not queued.
            if (semaphore.Wait(TimeSpan.Zero))
            {
                try
                {
                    // The file is opened with replace, so it is overwritten. The settings below
                    // drop nulls and default values to keep the file small.
                    using (var deviceStream = _dataStore.GetWriteStream(key, clearFileContents: true))
                    using (var writer = new StreamWriter(deviceStream))
                    using (var jsonWriter = new JsonTextWriter(writer)) 
                    {
                        var serializer = JsonSerializer.Create(_settings);
                        serializer.Formatting = Formatting.None;
                        serializer.DefaultValueHandling = DefaultValueHandling.Ignore;
                        serializer.NullValueHandling = NullValueHandling.Ignore;
                        serializer.Serialize(jsonWriter, value);
                        jsonWriter.Flush();
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged and not rethrown, so a caller cannot tell that the save
                    // failed.
                    _analytics.TrackException(ex, $"[JsonPersistor.Save] Failed to save data to file {key}.");
                }
                finally
                {
                    semaphore.Release();
                }
            }
        }

        public void Delete<T>(T state, string id = null)
        {
            var key = id ?? typeof(T).Name;
            var semaphore = _semaphores.GetOrAdd(key, k => new SemaphoreSlim(1, 1));

            // As with Save, a Delete that arrives while the key is busy does nothing.
            if (semaphore.Wait(TimeSpan.Zero))
            {
                try
                {
                    _dataStore.Delete(key);
                    // A missing stable backup must not hide a successful delete of the main file.
                    // The working backup is removed as well.
                    try
                    {
                        _dataStore.Delete(key + "_backup");
                    }
                    catch (Exception)
                    {
                        // Ignored.
                    }
                    try
                    {
                        _dataStore.Delete(key + "_working_backup");
                    }
                    catch (Exception)
                    {
                        // Ignored.
                    }
                }
                catch (Exception ex)
                {
                    _analytics.TrackException(ex, $"[JsonPersistor.Delete] Failed to delete file {key}.");
                }
                finally
                {
                    semaphore.Release();
                }
            }
        }

        /// <summary>
        /// Creates a working backup copy of the specified data file.
        /// This working backup will be used as a fallback if the next save operation fails,
        /// ensuring data safety by maintaining a recent copy of the data.
        /// </summary>
        /// <typeparam name="T">The type of object to create backup for</typeparam>
        /// <param name="state">The current state object (used for type inference if id is null)</param>
        /// <param name="id">Optional custom identifier for the file. If null, uses typeof(T).Name</param>
        /// <returns>True if working backup was created successfully, false otherwise</returns>
        public bool SaveWorkingBackup<T>(T state, string id = null)
        {
            var key = id ?? typeof(T).Name;
            var semaphore = _semaphores.GetOrAdd(key, k => new SemaphoreSlim(1, 1));

            // Unlike Save, this waits up to one second for the key before it gives up and returns
            // false.
            if (semaphore.Wait(TimeSpan.FromSeconds(1)))
            {
                try
                {
                    // Create working backup by copying the current file
                    // The working backup will be used if the next save operation fails
                    if (_dataStore.Copy(key, key + "_working_backup"))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    _analytics.TrackException(ex, $"[JsonPersistor.CreateWorkingBackup] Failed to create working backup for {key}.");
                }
                finally
                {
                    semaphore.Release();
                }
            }

            return false;
        }
    }
}
