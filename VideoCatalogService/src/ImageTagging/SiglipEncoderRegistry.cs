using System;
using System.Collections.Generic;
using System.IO;

namespace VideoCatalogService.ImageTagging
{
	/// <summary>
	/// Shares vision encoder sessions between holders and closes each one the moment its last holder
	/// releases it. Refcounting means a second acquire does not load the model twice, while the last
	/// release still disposes it.
	/// </summary>
	public static class SiglipEncoderRegistry
	{
		private sealed class Entry
		{
			public SiglipEncoder Encoder;
			public int RefCount;
		}

		private static readonly object Lock = new object();
		private static readonly Dictionary<string, Entry> Entries = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);

		/// <param name="poolSize">
		/// Which pool to create the encoder with if it does not already exist. The caller is the one thing
		/// that knows how many workers are going to use it.
		/// An acquire on an entry that already exists ignores this: the session is shared and it is built.
		/// </param>
		public static Lease Acquire(string visionModelPath, int inputSize, int poolSize = 1)
		{
			// The key is the full path plus the input size, so the same model at another size gets
			// its own session, and different spellings of one path share a session.
			string key = Path.GetFullPath(visionModelPath) + "|" + inputSize;
			lock (Lock)
			{
				if (!Entries.TryGetValue(key, out Entry entry))
				{
					// The encoder is built inside the lock, so concurrent acquires wait while it
					// loads, and a failed load leaves no entry behind.
					entry = new Entry { Encoder = new SiglipEncoder(visionModelPath, inputSize, poolSize) };
					Entries[key] = entry;
					AiDiagLog.Write($"SiglipEncoderRegistry: loaded {key} pool={poolSize} DML={entry.Encoder.UsingDirectML}");
				}

				entry.RefCount++;
				AiDiagLog.Write($"SiglipEncoderRegistry: acquire {key} refs={entry.RefCount}");
				return new Lease(key, entry.Encoder);
			}
		}

		private static void Release(string key)
		{
			// Disposal happens outside the lock so a slow teardown does not block other acquires.
			SiglipEncoder doomed = null;
			lock (Lock)
			{
				if (Entries.TryGetValue(key, out Entry entry))
				{
					entry.RefCount--;
					AiDiagLog.Write($"SiglipEncoderRegistry: release {key} refs={entry.RefCount}");

					// An entry is removed at zero. A later Acquire then builds a new encoder,
					// while this one is being disposed.
					if (entry.RefCount <= 0)
					{
						Entries.Remove(key);
						doomed = entry.Encoder;
					}
				}
			}

			if (doomed != null)
			{
				AiDiagLog.Write("SiglipEncoderRegistry: disposing " + key);
				doomed.Dispose();
			}
		}

		/// <summary>
		/// Number of live entries, i.e. model files held open right now. After acquiring and disposing a
		/// lease it is back at its value before the call.
		/// </summary>
		public static int LiveEncoderCount
		{
			get
			{
				lock (Lock) { return Entries.Count; }
			}
		}

		/// <summary>Ref-counted handle; the encoder is closed only when the last holder disposes.</summary>
		public sealed class Lease : IDisposable
		{
			private readonly string _key;
			private bool _disposed;

			internal Lease(string key, SiglipEncoder encoder)
			{
				_key = key;
				Encoder = encoder;
			}

			public SiglipEncoder Encoder { get; }

			public void Dispose()
			{
				// A repeated Dispose would otherwise lower another holder's count.
				if (_disposed) return;

				// The flag is set without a lock, so calling Dispose on one lease from two threads
				// at once is not guarded.
				_disposed = true;
				Release(_key);
			}
		}
	}
}
