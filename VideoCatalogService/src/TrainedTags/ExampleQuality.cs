/*
 * Scores each positive training example against the rest of the pool. For each positive it
 * computes the cosine to the normalised sum of the other positives, the highest dot product with
 * another positive and that positive's index, and the highest dot product with any negative and
 * that negative's index. The sum of all positives is built once, so each leave-one-out vector is
 * that sum minus the current example. Signals that cannot be computed stay NaN, with index -1.
 */
using System;
using System.Collections.Generic;

namespace VideoCatalogService.TrainedTags
{
	/// <summary>
	/// Example-pool quality signals for trained tags: pairwise duplicates, leave-one-out outliers, and
	/// negatives sitting inside the positive cluster. Pure math so callers share one implementation.
	/// </summary>
	public sealed class ExampleQuality
	{
		public double LeaveOneOutCosine { get; set; } = double.NaN;

		public double Redundancy { get; set; } = double.NaN;

		public int NearestOtherIndex { get; set; } = -1;

		public double NearestNegativeCosine { get; set; } = double.NaN;

		public int NearestNegativeIndex { get; set; } = -1;
	}

	public static class TrainedTagExampleQuality
	{
		public const double DuplicateCosine = 0.98;

		/// <summary>
		/// <paramref name="positives"/> must be unit length (the same geometry training scores with).
		/// <paramref name="negatives"/> may be empty for the overlap signal.
		/// </summary>
		public static ExampleQuality[] Compute(IReadOnlyList<float[]> positives, IReadOnlyList<float[]> negatives)
		{
			int n = positives != null ? positives.Count : 0;
			ExampleQuality[] result = new ExampleQuality[n];
			for (int i = 0; i < n; i++) result[i] = new ExampleQuality();
			if (n == 0) return result;

			// The width comes from the first positive, so every positive must be at least this
			// long.
			int dim = positives[0].Length;
			double[] sum = new double[dim];
			foreach (float[] p in positives)
			{
				for (int d = 0; d < dim; d++) sum[d] += p[d];
			}

			for (int i = 0; i < n; i++)
			{
				float[] p = positives[i];

				// With a single positive there are no others to compare, so only the negative
				// signal is filled.
				if (n >= 2)
				{
					double magSq = 0.0;
					for (int d = 0; d < dim; d++)
					{
						double rest = sum[d] - p[d];
						magSq += rest * rest;
					}

					double mag = Math.Sqrt(magSq);
					// Example: positives (1,0) and (0,1) give sum (1,1). For the first, the rest
					// is (0,1), with magnitude 1 and cosine 0. When the others sum to zero, the
					// cosine stays NaN.
					if (mag > 1e-12)
					{
						double cos = 0.0;
						for (int d = 0; d < dim; d++)
						{
							double rest = sum[d] - p[d];
							cos += (rest / mag) * p[d];
						}

						result[i].LeaveOneOutCosine = cos;
					}

					double best = double.NegativeInfinity;
					int bestJ = -1;
					for (int j = 0; j < n; j++)
					{
						if (j == i) continue;
						double cos = Dot(p, positives[j]);
						// The strict comparison keeps the lowest index among equal best scores.
						if (cos > best) { best = cos; bestJ = j; }
					}

					result[i].Redundancy = best;
					result[i].NearestOtherIndex = bestJ;
				}

				if (negatives != null && negatives.Count > 0)
				{
					double best = double.NegativeInfinity;
					int bestJ = -1;
					for (int j = 0; j < negatives.Count; j++)
					{
						double cos = Dot(p, negatives[j]);
						if (cos > best) { best = cos; bestJ = j; }
					}

					result[i].NearestNegativeCosine = best;
					result[i].NearestNegativeIndex = bestJ;
				}
			}

			return result;
		}

		private static double Dot(float[] a, float[] b)
		{
			int len = Math.Min(a.Length, b.Length);
			double sum = 0.0;
			for (int i = 0; i < len; i++) sum += (double)a[i] * b[i];
			return sum;
		}
	}
}
