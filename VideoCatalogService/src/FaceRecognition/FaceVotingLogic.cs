using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace VideoCatalogService.FaceRecognition;

/// <summary>
/// Accumulates face match evidence, split by outcome because the two mean
/// different things:
///
///   Unique     — one identity cleared the threshold with no close rival.
///                Usable as a real identification vote.
///
///   Ambiguous  — more than one identity is close to this face; both the best
///                match and the runner-up receive an ambiguous vote.
/// </summary>
public sealed class ActorMatchTally
{
    /// Keyed by actor id, with the actor name captured once per identity when
    /// the caller knows it.
    private readonly ConcurrentDictionary<long, Votes> m_Votes = new ConcurrentDictionary<long, Votes>();

    public void Add(FaceMatchResult? result, string? actorName = null, string? runnerUpName = null)
    {
        if (result == null) return;
        switch (result.Outcome)
        {
            case FaceMatchOutcome.Matched:
                AddMatch(result.ActorId, result.Confidence, actorName);
                break;
            case FaceMatchOutcome.Ambiguous:
                // An ambiguous result votes for both candidates, so one frame can add two votes.
                AddAmbiguous(result.ActorId, result.Confidence, actorName);
                AddAmbiguous(result.RunnerUpActorId, result.RunnerUpConfidence, runnerUpName);
                break;
        }
    }

    public void AddMatch(long actorId, double confidence, string? actorName = null)
        => Get(actorId, actorName).Unique.Add(confidence);

    public void AddAmbiguous(long actorId, double confidence, string? actorName = null)
        => Get(actorId, actorName).Ambiguous.Add(confidence);

    private Votes Get(long actorId, string? actorName)
    {
        var votes = m_Votes.GetOrAdd(actorId, _ => new Votes { Name = actorName });
        // The first known name sticks; later different names are ignored.
        if (votes.Name == null && actorName != null) votes.Name = actorName;
        return votes;
    }

    /// <summary>One actor's evidence plus the actor's display name when known;
    /// null when it was accumulated id-only.</summary>
    private sealed class Votes
    {
        public string? Name;
        public readonly ConcurrentBag<double> Unique = new ConcurrentBag<double>();
        public readonly ConcurrentBag<double> Ambiguous = new ConcurrentBag<double>();
    }

    /// <summary>
    /// Per actor: unique and ambiguous frame counts and the confidence averaged
    /// over the top <paramref name="minFrames"/> votes of both kinds. ShouldTag
    /// requires at least one unique match, at least <paramref name="minFrames"/>
    /// votes in total and an average of at least
    /// <paramref name="minAverageConfidence"/>.
    /// </summary>
    public System.Collections.Generic.List<ActorTallyResult> Evaluate(int minFrames, double minAverageConfidence)
    {
        // A minFrames of zero or below is treated as 1, so at least one vote is averaged.
        int needed = Math.Max(1, minFrames);
        var results = new System.Collections.Generic.List<ActorTallyResult>();

        foreach (var kv in m_Votes)
        {
            var votes = kv.Value;
            int unique = votes.Unique.Count;
            int ambiguous = votes.Ambiguous.Count;
            int total = unique + ambiguous;
            if (total == 0) continue; // untouched entry: nothing to say about this actor

            var all = votes.Unique.Concat(votes.Ambiguous).OrderByDescending(x => x).ToArray();
            // Averages only the top votes, so a few strong frames are not diluted by many weak
            // ones; with fewer than needed, all are averaged.
            double avgConfidence = all.Take(needed).Average();

            results.Add(new ActorTallyResult
            {
                ActorId = kv.Key,
                ActorName = votes.Name,
                UniqueFrames = unique,
                AmbiguousFrames = ambiguous,
                AverageConfidence = avgConfidence,
                MaxConfidence = all[0],
                ShouldTag = unique >= 1
                            && total >= needed
                            && avgConfidence >= minAverageConfidence
            });
        }

        return results;
    }
}

public class ActorTallyResult
{
    public long ActorId { get; set; }
    /// <summary>
    /// Null when the name was not known for this actor.
    /// </summary>
    public string? ActorName { get; set; }
    public int UniqueFrames { get; set; }
    public int AmbiguousFrames { get; set; }
    public int TotalFrames => UniqueFrames + AmbiguousFrames;
    public double AverageConfidence { get; set; }
    public double MaxConfidence { get; set; }
    public bool ShouldTag { get; set; }
}
