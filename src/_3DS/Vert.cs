/*
 * Holds one mesh vertex: position, normal, texture coordinate and color.
 */
using Microsoft.DirectX;
using System.Drawing;

namespace DemoEditor._3DS
{
    class Vert
    {
        public Vector3 pos;
        public Vector3 normal;
        public Vector2 tex;
        public System.Drawing.Color color;
    }
}
