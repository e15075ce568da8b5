using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using System;
using System.Collections.Concurrent;
using System.Drawing.Imaging;
using System.Linq;
using System.Text.Json;

namespace VideoCatalogService.SceneClassification
{
    /// <summary>
    /// Interface for scene-type classification of images.
    /// Classifies what type of scene an image shows (e.g., "restaurant", "beach", "office")
    /// rather than detecting individual objects.
    /// </summary>
    public interface ISceneClassificationService : IDisposable
    {
        bool Initialize(string modelPath);
        /// <summary>
        /// With the one-argument overload the pool size is left to the service.
        /// </summary>
        bool Initialize(string modelPath, int poolSize);
        /// <summary>
        /// Initialize with the scene model and (optionally) an object-detection model.
        /// </summary>
        bool Initialize(string modelPath, int poolSize, string objectModelFile);
        bool IsInitialized { get; }
        /// <summary>Filename of the object-detection model in use, or null when none is loaded.</summary>
        string? LoadedObjectModelFile { get; }
        bool HasSceneModel { get; }
        bool HasObjectModel { get; }
        string? LastError { get; }

        /// <summary>
        /// Classify the scene type of an image, returning up to maxResults labels
        /// at or above minConfidence.
        /// </summary>
        SceneClassificationResult[] ClassifyScene(byte[] imageData, float minConfidence = 0.1f, int maxResults = 5);
        /// <summary>
        /// Detect individual objects in an image with bounding boxes and confidence scores.
        /// Works independently from scene classification.
        /// </summary>
        ObjectDetectionResult[] DetectObjects(byte[] imageData, float minConfidence = 0.5f);

        /// <summary>
        /// <see cref="DetectObjects"/> with per-object bounding boxes filled in.
        /// </summary>
        ObjectDetectionResult[] DetectObjectsWithBoxes(byte[] imageData, float minConfidence = 0.5f);

        /// <summary>
        /// Gets all scene labels.
        /// </summary>
        string[] GetSceneLabels();

        /// <summary>
        /// Gets all object detection class labels (when an object model is loaded).
        /// </summary>
        string[] GetObjectLabels();
    }

    /// <summary>
    /// Object detection model architecture family. Determines the output
    /// tensor parsing.
    /// </summary>
    public enum ObjectModelFamily
    {
        /// <summary>YOLOX-style output.</summary>
        YoloX,
        /// <summary>DETR-style output with class logits and boxes.</summary>
        DetrLogits,
        /// <summary>DETR-style output that is already post-processed.</summary>
        DetrPostProcessed
    }

    /// <summary>
    /// How decoded image bytes are preprocessed before DetectObjects.
    /// </summary>
    public enum ObjectPreprocess
    {
        /// <summary>YOLOX convention: BGR channel order, raw 0-255 float values (no mean/std).</summary>
        YoloxBgrRaw,
        /// <summary>0-1 float, RGB channel order, no normalization.</summary>
        Rgb01,
        /// <summary>0-1 float, RGB channel order, ImageNet mean/std normalization.</summary>
        Rgb01ImageNet
    }
}
