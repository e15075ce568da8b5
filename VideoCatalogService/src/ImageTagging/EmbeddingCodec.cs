using System;
using System.Buffers.Binary;
using System.Numerics.Tensors;
using System.Runtime.InteropServices;

namespace VideoCatalogService.ImageTagging
{
	/// <summary>
	/// The stored image-embedding format.
	///
	/// Stored embeddings are float16 with no length prefix: the byte count determines the element count, so
	/// there is nothing to get out of step with, and the size is half that of float32.
	/// </summary>
	public static class EmbeddingCodec
	{
		/// <summary>
		/// Packs a float32 vector as little-endian float16.
		/// Returns null for a null/empty vector so callers can pass the result straight through.
		/// </summary>
		public static byte[] ToHalf(float[] vector)
		{
			if (vector == null || vector.Length == 0) return null;
			// Two bytes per element, e.g. 768 floats become 1536 bytes.
			byte[] bytes = new byte[vector.Length * 2];
			for (int i = 0; i < vector.Length; i++)
			{
				// Values beyond the float16 range become infinity; FromHalf later rejects them.
				BinaryPrimitives.WriteInt16LittleEndian(bytes.AsSpan(i * 2, 2), BitConverter.HalfToInt16Bits((Half)vector[i]));
			}
			return bytes;
		}

		/// <summary>
		/// Cosine between a stored vector and a caller's unit-normalised query, decoded from float16 on the
		/// fly. The decoded side is divided by its own norm; an unusable vector yields double.NaN.
		/// </summary>
		public static double CosineHalf(byte[] bytes, float[] unitQuery)
		{
			if (bytes == null) return double.NaN;
			// This overload allocates scratch on each call; loops should use the span overload.
			return CosineHalf(bytes.AsSpan(), unitQuery, new float[unitQuery?.Length ?? 0]);
		}

		/// <summary>
		/// Allocation-free scoring: the bytes stay a view into the caller's buffer and the half-to-float
		/// conversion lands in a caller-provided scratch of at least the query's length.
		/// Returns double.NaN when the lengths do not match, the stored vector is near zero or the dot
		/// product is not finite.
		/// </summary>
		public static double CosineHalf(ReadOnlySpan<byte> bytes, float[] unitQuery, float[] scratch)
		{
			// The byte count must be exactly twice the query length, because there is no length
			// prefix.
			if (unitQuery == null || scratch == null || scratch.Length < unitQuery.Length || bytes.Length != unitQuery.Length * 2)
			{
				return double.NaN;
			}

			// The bytes are reinterpreted in machine byte order, which matches the little-endian
			// storage only on little-endian hosts.
			ReadOnlySpan<Half> halves = MemoryMarshal.Cast<byte, Half>(bytes);

			Span<float> floats = scratch.AsSpan(0, unitQuery.Length);
			TensorPrimitives.ConvertToSingle(halves, floats);

			float dot = TensorPrimitives.Dot(floats, unitQuery);
			float norm = TensorPrimitives.Norm(floats);

			if (norm < 1e-6f || float.IsNaN(dot) || float.IsInfinity(dot)) return double.NaN;

			// Only the stored side is divided by its norm; the query is taken to be unit length.
			return dot / norm;
		}

		/// <summary>
		/// Decodes a stored float16 embedding back to a unit float32 vector. Renormalised defensively so every
		/// consumer gets a unit vector despite float16 quantisation.
		/// </summary>
		public static float[] FromHalf(byte[] bytes)
		{
			// An odd length is treated as corrupt, because every element takes two bytes.
			if (bytes == null || bytes.Length < 2 || bytes.Length % 2 != 0) return null;

			float[] vector = new float[bytes.Length / 2];
			double norm = 0.0;
			for (int i = 0; i < vector.Length; i++)
			{
				float value = (float)BitConverter.Int16BitsToHalf(BinaryPrimitives.ReadInt16LittleEndian(bytes.AsSpan(i * 2, 2)));
				// One bad element rejects the whole vector rather than scoring it wrongly.
				if (float.IsNaN(value) || float.IsInfinity(value)) return null;
				vector[i] = value;
				norm += (double)value * value;
			}
			if (norm < 1e-12) return null;

			norm = System.Math.Sqrt(norm);
			for (int i = 0; i < vector.Length; i++) vector[i] = (float)(vector[i] / norm);
			return vector;
		}
	}
}
