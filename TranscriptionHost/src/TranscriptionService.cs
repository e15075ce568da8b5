/*
 * Runs Whisper transcription of a WAV file and keeps a queue of progress and error updates that
 * clients poll. All state is static, so every session shares one cached WhisperFactory, guarded by
 * _whisperLock, and one update list, guarded by m_UpdateLock. TranscribeWav resets the queue and
 * checks its inputs. It then loads or reuses the model on a background task while posting
 * keep-alive updates, and holds _whisperLock for the whole run while progress callbacks append to
 * the queue. GetUpdates drains the queue, so each update reaches only one caller, and failures are
 * queued as Error updates alongside an empty result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using CoreWCF;
using Whisper.net;

namespace TranscriptionHost
{
    /// <summary>
    /// Creates one instance per session and lets calls overlap, so a client can poll GetUpdates
    /// while its own TranscribeWav call is still running.
    /// </summary>
    [ServiceBehavior(ConcurrencyMode=ConcurrencyMode.Multiple, InstanceContextMode=InstanceContextMode.PerSession)]
    public class TranscriptionService : ITranscriptionService
    {
        /// <summary>
        /// Guards the factory and its model path together. TranscribeWav holds it from its final
        /// recheck until processing ends.
        /// </summary>
        private static readonly object _whisperLock = new object();
        private static WhisperFactory _whisperFactory;
        /// <summary>
        /// Path the cached factory was built from; a call with a different modelPath forces a
        /// reload.
        /// </summary>
        private static string _loadedModelPath;
        private static readonly object m_UpdateLock = new object();
        /// <summary>
        /// Shared by all sessions. TranscribeWav clears it at the start, so updates not yet fetched
        /// from an earlier run are discarded.
        /// </summary>
        private static readonly List<TranscriptionUpdate> m_PendingUpdates = new List<TranscriptionUpdate>();

        public string GetVersion()
        {
            return "1.00";
        }

        public TranscriptionUpdate[] GetUpdates()
        {
            try
            {
                lock (m_UpdateLock)
                {
                    // Copying and clearing under one lock means an update added by a progress
                    // callback lands in either this batch or the next one, never both or neither.
                    var updates = m_PendingUpdates.ToArray();
                    m_PendingUpdates.Clear();
                    return updates;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR in GetUpdates: " + ex.ToString());
                // Logged and rethrown, so the failure reaches the client as a fault.
                throw;
            }
        }

        public TranscriptionSegment[] TranscribeWav(string wavPath, string modelPath, string language)
        {
            bool whisperLockTaken = false;
            var totalSw = Stopwatch.StartNew();
            try
            {
                Console.WriteLine("TranscribeWav: starting for " + wavPath);
                Console.WriteLine("TranscribeWav: model=" + modelPath + ", language=" + language);

                lock (m_UpdateLock)
                {
                    // Each run starts from a single 0/100 update, so a poller sees a fresh start
                    // rather than progress left over from an earlier run.
                    m_PendingUpdates.Clear();
                    m_PendingUpdates.Add(new TranscriptionUpdate
                    {
                        Type = TranscriptionUpdateType.Transcription,
                        Progress = 0,
                        MaxProgress = 100
                    });
                }

                // Each input check queues an Error and returns an empty array without throwing, so
                // the client has to read GetUpdates to learn why no segments came back.
                if (!File.Exists(wavPath))
                {
                    Console.WriteLine("TranscribeWav: WAV file not found: " + wavPath);
                    lock (m_UpdateLock)
                    {
                        m_PendingUpdates.Add(new TranscriptionUpdate
                        {
                            Type = TranscriptionUpdateType.Error,
                            ErrorMessage = "WAV file not found: " + wavPath
                        });
                    }
                    return Array.Empty<TranscriptionSegment>();
                }

                var wavInfo = new FileInfo(wavPath);
                Console.WriteLine($"TranscribeWav: WAV size={wavInfo.Length} bytes");
                // 44 bytes is the size of a canonical PCM WAV header, so a shorter file holds no
                // samples. A file of exactly 44 bytes passes this check and goes on to Whisper.
                if (wavInfo.Length < 44)
                {
                    Console.WriteLine("TranscribeWav: WAV file too small (no audio data)");
                    lock (m_UpdateLock)
                    {
                        m_PendingUpdates.Add(new TranscriptionUpdate
                        {
                            Type = TranscriptionUpdateType.Error,
                            ErrorMessage = "WAV file too small - no audio data"
                        });
                    }
                    return Array.Empty<TranscriptionSegment>();
                }

                if (!File.Exists(modelPath))
                {
                    Console.WriteLine("TranscribeWav: Model file not found: " + modelPath);
                    lock (m_UpdateLock)
                    {
                        m_PendingUpdates.Add(new TranscriptionUpdate
                        {
                            Type = TranscriptionUpdateType.Error,
                            ErrorMessage = "Whisper model file not found: " + modelPath
                        });
                    }
                    return Array.Empty<TranscriptionSegment>();
                }

                Console.WriteLine("TranscribeWav: checking Whisper model...");

                // Check for cached Whisper factory
                bool needsLoad;
                // This check only decides whether to start the background load; the same test is
                // repeated under the lock before the factory is used.
                lock (_whisperLock)
                {
                    needsLoad = _whisperFactory == null || _loadedModelPath != modelPath;
                }

                var modelSw = Stopwatch.StartNew();

                if (needsLoad)
                {
                    Console.WriteLine("TranscribeWav: loading Whisper model (first time or model changed)...");
                    // FromPath is synchronous blocking I/O, run on background thread
                    var loadTask = Task.Factory.StartNew(() =>
                    {
                        lock (_whisperLock)
                        {
                            // Rechecked inside the lock, because another job may have loaded this
                            // model after the first check.
                            if (_whisperFactory == null || _loadedModelPath != modelPath)
                            {
                                // Jobs hold this lock while using the factory, so disposing it
                                // here cannot cut off another job.
                                _whisperFactory?.Dispose();
                                _whisperFactory = WhisperFactory.FromPath(modelPath);
                                _loadedModelPath = modelPath;
                            }
                        }
                    }, TaskCreationOptions.LongRunning);

                    // Wait with periodic updates so the client doesn't see (0,0)
                    while (!loadTask.IsCompleted)
                    {
                        // Each half-second of loading queues another 0/100 update, so a load of 3
                        // seconds adds about six. The task may also be waiting for _whisperLock
                        // while another job's run holds it.
                        Thread.Sleep(500);
                        lock (m_UpdateLock)
                        {
                            m_PendingUpdates.Add(new TranscriptionUpdate
                            {
                                Type = TranscriptionUpdateType.Transcription,
                                Progress = 0,
                                MaxProgress = 100
                            });
                        }
                    }

                    // Rethrows any exception from FromPath, which sends it to the catch block as
                    // an Error update.
                    loadTask.GetAwaiter().GetResult();
                    modelSw.Stop();
                    Console.WriteLine($"TranscribeWav: Whisper model loaded in {modelSw.Elapsed.TotalSeconds:F1}s");
                }
                else
                {
                    modelSw.Stop();
                    Console.WriteLine($"TranscribeWav: Whisper model already cached, skipping load ({modelSw.ElapsedMilliseconds}ms)");
                }

                // Passing the ref flag sets whisperLockTaken only once the lock is held, so the
                // finally block releases the lock exactly when it was acquired, including after an
                // exception.
                Monitor.Enter(_whisperLock, ref whisperLockTaken);
                // Held until processing ends, so no other job can swap or dispose the factory
                // while this one uses it; rechecked because another job may have swapped it.
                if (_whisperFactory == null || _loadedModelPath != modelPath)
                {
                    _whisperFactory?.Dispose();
                    _whisperFactory = WhisperFactory.FromPath(modelPath);
                    _loadedModelPath = modelPath;
                }

                var processorSw = Stopwatch.StartNew();

                // Configure Whisper
                var builder = _whisperFactory.CreateBuilder();

                // Null, empty or "auto" selects language detection; any other value, such as "en",
                // is passed to Whisper unchanged.
                if (!string.IsNullOrEmpty(language) && language != "auto")
                {
                    builder.WithLanguage(language);
                }
                else
                {
                    // Auto-detect language
                    builder.WithLanguageDetection();
                }

                // The callback runs while _whisperLock is held and takes m_UpdateLock inside it.
                // No code path takes _whisperLock while holding m_UpdateLock, so the two locks are
                // always taken in that order.
                builder.WithProgressHandler(pct =>
                {
                    Console.WriteLine($"TranscribeWav: Whisper progress={pct}%");
                    lock (m_UpdateLock)
                    {
                        m_PendingUpdates.Add(new TranscriptionUpdate
                        {
                            Type = TranscriptionUpdateType.Transcription,
                            Progress = pct,
                            MaxProgress = 100
                        });
                    }
                });

                Console.WriteLine("TranscribeWav: building processor...");
                // using var disposes the processor at the end of the try block, before finally
                // releases _whisperLock.
                using var processor = builder.Build();
                processorSw.Stop();
                Console.WriteLine($"TranscribeWav: processor built in {processorSw.Elapsed.TotalSeconds:F1}s");

                var segments = new List<TranscriptionSegment>();
                var whisperSw = Stopwatch.StartNew();
                using (var fileStream = File.OpenRead(wavPath))
                {
                    // ToBlockingEnumerable waits for each segment of the async stream on this
                    // thread, so the call returns only after the whole file is processed.
                    foreach (var segmentData in processor.ProcessAsync(fileStream).ToBlockingEnumerable())
                    {
                        // Null or whitespace-only text is dropped. Times become seconds, so a
                        // start of 00:01:02.500 becomes 62.5.
                        string text = segmentData.Text?.Trim() ?? "";
                        if (!string.IsNullOrEmpty(text))
                        {
                            segments.Add(new TranscriptionSegment
                            {
                                Start = segmentData.Start.TotalSeconds,
                                End = segmentData.End.TotalSeconds,
                                Text = text
                            });
                        }
                    }
                }

                whisperSw.Stop();
                totalSw.Stop();
                Console.WriteLine($"TranscribeWav: Whisper processing took {whisperSw.Elapsed.TotalSeconds:F1}s");
                Console.WriteLine($"TranscribeWav: complete, {segments.Count} segments, total {totalSw.Elapsed.TotalSeconds:F1}s (model={modelSw.Elapsed.TotalSeconds:F1}s, processor={processorSw.Elapsed.TotalSeconds:F1}s, whisper={whisperSw.Elapsed.TotalSeconds:F1}s)");

                lock (m_UpdateLock)
                {
                    // The final 100/100 update is queued only on success; error paths end with an
                    // Error update instead.
                    m_PendingUpdates.Add(new TranscriptionUpdate
                    {
                        Type = TranscriptionUpdateType.Transcription,
                        Progress = 100,
                        MaxProgress = 100
                    });
                }

                return segments.ToArray();
            }
            catch (Exception ex)
            {
                totalSw.Stop();
                Console.WriteLine($"TranscribeWav ERROR after {totalSw.Elapsed.TotalSeconds:F1}s: {ex.GetType().Name}: {ex.Message}");
                Console.WriteLine("TranscribeWav stack: " + ex.StackTrace);
                if (ex.InnerException != null) Console.WriteLine("TranscribeWav inner: " + ex.InnerException.Message);
                // Only the exception message is queued for the client; the stack trace and inner
                // message go to the console.
                lock (m_UpdateLock)
                {
                    m_PendingUpdates.Add(new TranscriptionUpdate
                    {
                        Type = TranscriptionUpdateType.Error,
                        ErrorMessage = "Transcription error: " + ex.Message
                    });
                }
                // Returns an empty array rather than a fault, the same as the input checks.
                return Array.Empty<TranscriptionSegment>();
            }
            finally
            {
                // Runs on every exit path. Early returns leave whisperLockTaken false, because
                // they happen before Monitor.Enter.
                if (whisperLockTaken) Monitor.Exit(_whisperLock);
            }
        }
    }
}
