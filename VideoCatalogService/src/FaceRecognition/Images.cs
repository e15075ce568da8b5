/*
 * Location stores a rectangle by its four edge coordinates; FaceImage owns a Dlib RGB pixel
 * matrix, reports its size as columns and rows, and releases it on Dispose.
 */
using System;
using DlibDotNet;
using Convert = System.Convert;

namespace VideoCatalogService.FaceRecognition;

sealed class Location
{
    public Location(int left, int top, int right, int bottom)
    {
        Left = left;
        Top = top;
        Right = right;
        Bottom = bottom;
    }

    public int Top { get; }
    public int Right { get; }
    public int Left { get; }
    public int Bottom { get; }
}

sealed class FaceImage : IDisposable
{
    internal FaceImage(Matrix<RgbPixel> matrix)
    {
        Matrix = matrix;
    }

    internal Matrix<RgbPixel> Matrix { get; }
    public int Width => Matrix.Columns;
    public int Height => Matrix.Rows;

    public void Dispose()
    {
        // The null-conditional call lets Dispose return quietly when the constructor was given no
        // matrix.
        Matrix?.Dispose();
    }
}
