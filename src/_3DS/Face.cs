/*
 * Holds one triangle as three vertex indices, its normal and smoothing group.
 */
using Microsoft.DirectX;

namespace DemoEditor._3DS
{
    class Face
    {
        public short v0;
        public short v1;
        public short v2;
        public Vector3 normal;
        public long smoothGroup;
    }
}
