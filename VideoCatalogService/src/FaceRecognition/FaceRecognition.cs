using System;
using System.Collections.Generic;
using DlibDotNet;
using DlibDotNet.Dnn;
using DD = DlibDotNet;

namespace VideoCatalogService.FaceRecognition
{
    /// <summary>
    /// Interface for face recognition services
    /// </summary>
    public interface IFaceRecognitionService : IDisposable
    {
        bool Initialize(string modelPath);
        /// <summary>
        /// poolSize sets how many model instances can run in parallel; the one-argument overload
        /// picks a default.
        /// </summary>
        bool Initialize(string modelPath, int poolSize);
        bool IsInitialized { get; }
        string? LastError { get; }
        FaceEmbedding? GenerateEmbeddingFromPortrait(byte[] imageData);
        FaceEmbedding[] DetectFacesWithEmbeddings(byte[] imageData);
        /// <summary>
        /// useCnn chooses the CNN detector over HOG; see Model.
        /// </summary>
        FaceEmbedding[] DetectFacesWithEmbeddings(byte[] imageData, bool useCnn);
        int DetectFaceCount(byte[] imageData, bool useCnn);
        /// <summary>
        /// Prepares the known faces once so they can be reused across many FindBestMatch calls.
        /// </summary>
        List<(long actorId, FaceEmbedding embedding)> BuildActorMatchSet(IEnumerable<(long actorId, FaceEmbedding embedding)> knownFaces);
        (long actorId, double similarity)? FindBestMatch(FaceEmbedding faceToMatch, IEnumerable<(long actorId, FaceEmbedding embedding)> knownFaces, double confidenceThreshold);
        /// <summary>
        /// Unlike FindBestMatch, this tells apart ambiguous and low-quality results from a plain
        /// miss.
        /// </summary>
        FaceMatchResult FindBestMatchDetailed(FaceEmbedding faceToMatch, IEnumerable<(long actorId, FaceEmbedding embedding)> knownFaces, double confidenceThreshold);
        double CalculateSimilarity(FaceEmbedding embedding1, FaceEmbedding embedding2);
    }

    public enum FaceMatchOutcome
    {
        Matched,        // Clean match (passed threshold, margin, and distinctiveness checks)
        NoMatch,        // No embedding within the confidence threshold — auto-add a new actor
        Ambiguous,      // Close to a match but not confident enough — leave unrecognized for user review
        LowQualityFace, // Face crop failed validation and was skipped
    }

    /// <summary>
    /// Face detector choice: HOG is lighter, CNN is the heavier detector.
    /// </summary>
    internal enum Model
    {
        Hog,
        Cnn
    }
}
