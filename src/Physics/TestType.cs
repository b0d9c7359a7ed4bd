/*
 * Kinds of collision test: bounding box or per pixel.
 */
namespace thaums.Physics
{
    internal enum TestType
    {
        BoundingBox,
        PerPixel
    }
}
