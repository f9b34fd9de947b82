/*
 * Loads and saves one configuration file, using a ".bak" sibling as the fallback copy. Load tries
 * the primary file, then the backup; each candidate must parse as a JSON object and deserialize to
 * a non-null value. If only the backup loads, its text is queued back to the primary, and the
 * existing backup is kept until that write succeeds. SaveAsync chains writes one after another on
 * pendingWrite, and FlushPendingWrites blocks until the chain queued so far finishes. Each write
 * goes to a unique temporary file, is flushed to disk, and is then swapped in with File.Replace or
 * File.Move.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SuperDesktop.Helpers
{
    internal sealed class AtomicConfigWriter
    {
        private readonly string filePath;
        private readonly Encoding encoding;
        private readonly object syncRoot = new object();
        /// <summary>
        /// Starts as a completed task, so the first queued save runs at once. Every later save
        /// continues from the previous one, so writes never overlap.
        /// </summary>
        private Task<bool> pendingWrite = Task.FromResult(true);
        /// <summary>
        /// Set when the configuration came from the backup. The next replacement then keeps the
        /// existing ".bak" file instead of overwriting it with the damaged primary.
        /// </summary>
        private bool preserveExistingBackup;

        /// <summary>
        /// False while loading, and false after a load where a file exists but no candidate could
        /// be read. SaveAsync then returns false without touching the disk.
        /// </summary>
        internal bool CanSave { get; private set; } = true;

        internal AtomicConfigWriter(string filePath, Encoding encoding)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentException(
                    "A configuration path is required.", nameof(filePath));
            }

            if (encoding == null)
            {
                throw new ArgumentNullException(nameof(encoding));
            }

            // The path is made absolute once, so the temporary file and ".bak" always sit beside
            // it.
            this.filePath = Path.GetFullPath(filePath);
            this.encoding = encoding;
        }

        internal T Load<T>(Func<string, T> deserialize, out bool isNew) where T : class
        {
            if (deserialize == null)
            {
                throw new ArgumentNullException(nameof(deserialize));
            }

            // Saving stays blocked until one candidate loads or both files turn out to be missing.
            CanSave = false;
            isNew = false;

            T loaded = ReadCandidate(filePath, deserialize, out bool primaryMissing, out _);
            if (loaded != null)
            {
                CanSave = true;
                return loaded;
            }

            string backupPath = filePath + ".bak";
            var backup = ReadCandidate(backupPath, deserialize, out bool backupMissing, out var json);
            if (backup != null)
            {
                // A corrupt primary may be repaired with the valid backup. Keep
                // the proven backup until one verified write succeeds; replacing
                // it immediately could destroy the only recoverable snapshot.
                preserveExistingBackup = true;
                CanSave = true;
                // Writes the backup's text back over the damaged primary without waiting; the
                // returned task is not observed here.
                SaveAsync(json);
                Netpower.Common.NetpowerDev.Logger.Debug(
                    $"Loaded configuration backup path={backupPath}",
                    "Configuration");
                return backup;
            }

            // Only when both files are missing is this a first run that may save. For example, if
            // the primary is corrupt and the backup is missing, isNew and CanSave are both false,
            // so the corrupt file is not overwritten.
            isNew = primaryMissing && backupMissing;
            CanSave = isNew;
            return null;
        }

        private T ReadCandidate<T>(string path, Func<string, T> deserialize,
            out bool missing, out string json) where T : class
        {
            missing = false;
            json = null;
            try
            {
                json = File.ReadAllText(path, encoding);
            }
            catch (FileNotFoundException)
            {
                missing = true;
                return null;
            }
            catch (DirectoryNotFoundException)
            {
                missing = true;
                return null;
            }
            catch (Exception ex)
            {
                Netpower.Common.NetpowerDev.Logger.Debug(
                    $"Read configuration failed path={path}, error={ex.GetType().Name}",
                    "Configuration");
                return null;
            }

            try
            {
                // Newtonsoft accepts an empty stream as a null value. A present
                // configuration candidate must be a single valid JSON object;
                // otherwise validation would accidentally choose default values.
                JObject.Parse(json);
                // A null result becomes an exception caught below, so the caller receives null
                // rather than a default-filled object.
                return deserialize(json) ??
                    throw new InvalidDataException(
                        "Configuration deserialization returned null.");
            }
            catch (Exception ex)
            {
                Netpower.Common.NetpowerDev.Logger.Debug(
                    $"Read configuration failed path={path}, error={ex.GetType().Name}",
                    "Configuration");
                return null;
            }
        }

        internal Task<bool> SaveAsync(string content,
            CancellationToken cancellationToken = default)
        {
            if (content == null)
            {
                throw new ArgumentNullException(nameof(content));
            }

            lock (syncRoot)
            {
                if (!CanSave)
                {
                    return Task.FromResult(false);
                }

                // The continuation runs whatever the previous write returned, and the token is not
                // given to ContinueWith. Cancellation is checked inside SaveSnapshot, which then
                // returns false.
                pendingWrite = pendingWrite.ContinueWith(
                    _ => SaveSnapshot(content, cancellationToken),
                    CancellationToken.None,
                    TaskContinuationOptions.None,
                    TaskScheduler.Default);
                return pendingWrite;
            }
        }

        internal void FlushPendingWrites()
        {
            Task<bool> flush;
            lock (syncRoot)
            {
                // The task is read under the lock, so the wait covers only writes queued before
                // this point.
                flush = pendingWrite;
            }

            // Do not surface a recoverable write failure as a shutdown crash.
            // SaveSnapshot already logs the failure and retains the previous
            // verified file, which is the safe fallback during shutdown.
            flush.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Returns true only after the new content has replaced the file; any failure is logged and
        /// returns false, leaving the current file in place.
        /// </summary>
        private bool SaveSnapshot(string content, CancellationToken cancellationToken)
        {
            string temporaryPath = null;
            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                string directory = Path.GetDirectoryName(filePath);
                Directory.CreateDirectory(directory);
                // The GUID-based name keeps concurrent or leftover temporary files from colliding,
                // and the same directory lets Replace and Move work without crossing volumes.
                temporaryPath = Path.Combine(
                    directory,
                    Path.GetFileName(filePath) + "." + Guid.NewGuid().ToString("N") +
                    ".tmp");

                using (var stream = new FileStream(temporaryPath, FileMode.CreateNew,
                    FileAccess.Write, FileShare.None))
                using (var writer = new StreamWriter(stream, encoding, 4096, true))
                {
                    writer.Write(content);
                    writer.Flush();
                    cancellationToken.ThrowIfCancellationRequested();
                    // Flush(true) forces the bytes to disk before the swap, so the swapped-in file
                    // is complete.
                    stream.Flush(true);
                }

                cancellationToken.ThrowIfCancellationRequested();
                if (File.Exists(filePath))
                {
                    // With a backup name, Replace moves the old primary into ".bak"; with null,
                    // the recovered ".bak" is left as it is.
                    File.Replace(temporaryPath, filePath,
                        preserveExistingBackup ? null : filePath + ".bak");
                }
                else
                {
                    // The first save, when no primary exists yet, has no old file to back up.
                    File.Move(temporaryPath, filePath);
                }

                // A successful replacement makes the current file the new
                // last-known-good backup. Never overwrite the recovered backup
                // before that point, otherwise a primary corruption repaired at
                // startup could destroy the only good recovery snapshot.
                preserveExistingBackup = false;
                return true;
            }
            catch (Exception ex)
            {
                Netpower.Common.NetpowerDev.Logger.Debug(
                    $"Save configuration failed path={filePath}: {ex}",
                    "Configuration");
                return false;
            }
            finally
            {
                // Removes the temporary file if the write or swap failed before it was moved into
                // place.
                if (temporaryPath != null)
                {
                    try
                    {
                        if (File.Exists(temporaryPath))
                        {
                            File.Delete(temporaryPath);
                        }
                    }
                    catch (Exception cleanupEx)
                    {
                        Netpower.Common.NetpowerDev.Logger.Debug(
                            $"Clean configuration temporary file failed path={temporaryPath}: {cleanupEx}",
                            "Configuration");
                    }
                }
            }
        }
    }
}
