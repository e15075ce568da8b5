// Stand-in for DlibDotNet (not served): the plain value and matrix types that
// VideoCatalogService/src/FaceRecognition calls. They hold managed data; nothing native.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace DlibDotNet
{
    public abstract class DlibObject : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public readonly struct Rectangle
    {
        public Rectangle(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; }
        public int Top { get; }
        public int Right { get; }
        public int Bottom { get; }
    }

    public readonly struct DRectangle
    {
        public DRectangle(Rectangle rect)
        {
            Left = rect.Left;
            Top = rect.Top;
            Right = rect.Right;
            Bottom = rect.Bottom;
        }

        public double Left { get; }
        public double Top { get; }
        public double Right { get; }
        public double Bottom { get; }
    }

    /// <summary>One pixel as dlib stores it: red, green, blue, one byte each.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RgbPixel
    {
        public byte Red;
        public byte Green;
        public byte Blue;
    }

    public abstract class MatrixBase : DlibObject
    {
        public abstract int Rows { get; }
        public abstract int Columns { get; }
        internal abstract object ElementAt(int index);
    }

    /// <summary>A rows x columns matrix held in a managed array, row by row.</summary>
    public sealed class Matrix<T> : MatrixBase where T : struct
    {
        internal T[] Data;
        private int _rows, _columns;

        public Matrix() => Data = System.Array.Empty<T>();

        internal Matrix(T[] data, int rows, int columns)
        {
            Data = data;
            _rows = rows;
            _columns = columns;
        }

        /// <summary>Copies rows x columns elements from native memory whose rows start stride bytes apart.</summary>
        public unsafe Matrix(IntPtr array, int rows, int columns, int stride)
        {
            Data = new T[rows * columns];
            _rows = rows;
            _columns = columns;
            for (int r = 0; r < rows; r++)
            {
                var source = new ReadOnlySpan<T>((byte*)array + (long)r * stride, columns);
                source.CopyTo(Data.AsSpan(r * columns, columns));
            }
        }

        public override int Rows => _rows;
        public override int Columns => _columns;

        public T[] ToArray() => (T[])Data.Clone();

        internal void Assign(T[] data, int rows, int columns)
        {
            Data = data;
            _rows = rows;
            _columns = columns;
        }

        internal override object ElementAt(int index) => Data[index];
    }

    /// <summary>A disposable list of dlib objects, as the chip extraction returns.</summary>
    public sealed class Array<T> : DlibObject, IEnumerable<T>
    {
        private Array() { }

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)System.Array.Empty<T>()).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
