// Stand-in for System.Drawing.Common's System.Drawing.Drawing2D enums (GDI+), which throw on
// Linux. Only the members the server and catalog call.
namespace System.Drawing.Drawing2D
{
    public enum InterpolationMode
    {
        HighQualityBilinear = 1,
        HighQualityBicubic
    }

    public enum PixelOffsetMode
    {
        Half = 1
    }
}
