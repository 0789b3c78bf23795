// A stand-in for Managed DirectX, no rasterising: the math types with Direct3D's conventions
// (row vectors, left-handed) and the DirectX exception.
using System;

namespace Microsoft.DirectX
{
    public struct Vector2
    {
        public float X, Y;
        public Vector2(float x, float y) { X = x; Y = y; }
    }

    public struct Vector3
    {
        public float X, Y, Z;
        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
        public static Vector3 Empty { get { return new Vector3(); } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.X, -a.Y, -a.Z); }
        public static Vector3 operator *(Vector3 a, float s) { return new Vector3(a.X * s, a.Y * s, a.Z * s); }

        public static float Dot(Vector3 a, Vector3 b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }
        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }
        public float Length() { return (float)Math.Sqrt(X * X + Y * Y + Z * Z); }
        public void Multiply(float s) { X *= s; Y *= s; Z *= s; }
        // A zero vector stays zero.
        public void Normalize()
        {
            float l = Length();
            if (l > 0) Multiply(1 / l);
        }
        public static Vector3 Normalize(Vector3 v) { v.Normalize(); return v; }
        public override string ToString() { return X + " " + Y + " " + Z; }
    }

    public struct Vector4
    {
        public float X, Y, Z, W;
        public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
    }

    public struct Quaternion
    {
        public float X, Y, Z, W;
        public Quaternion(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }

        // As D3DX: the result rotates by this first, then by q (the Hamilton product q * this).
        public void Multiply(Quaternion q)
        {
            Quaternion p = this;
            X = q.W * p.X + p.W * q.X + q.Y * p.Z - q.Z * p.Y;
            Y = q.W * p.Y + p.W * q.Y + q.Z * p.X - q.X * p.Z;
            Z = q.W * p.Z + p.W * q.Z + q.X * p.Y - q.Y * p.X;
            W = q.W * p.W - q.X * p.X - q.Y * p.Y - q.Z * p.Z;
        }
        public void Normalize()
        {
            float l = (float)Math.Sqrt(X * X + Y * Y + Z * Z + W * W);
            if (l > 0) { X /= l; Y /= l; Z /= l; W /= l; }
        }
    }

    public struct Matrix
    {
        public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

        public static Matrix Identity
        {
            get { Matrix m = new Matrix(); m.M11 = m.M22 = m.M33 = m.M44 = 1; return m; }
        }

        private float[] toArray()
        {
            return new float[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 };
        }
        private static Matrix fromArray(float[] a)
        {
            return new Matrix
            {
                M11 = a[0], M12 = a[1], M13 = a[2], M14 = a[3], M21 = a[4], M22 = a[5], M23 = a[6], M24 = a[7],
                M31 = a[8], M32 = a[9], M33 = a[10], M34 = a[11], M41 = a[12], M42 = a[13], M43 = a[14], M44 = a[15]
            };
        }
        // The 16 values row by row, as an effect stores a float4x4.
        internal float[] ToArray() { return toArray(); }

        public static Matrix operator *(Matrix left, Matrix right)
        {
            float[] a = left.toArray(), b = right.toArray(), r = new float[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r[i * 4 + j] += a[i * 4 + k] * b[k * 4 + j];
            return fromArray(r);
        }

        // Gauss-Jordan with partial pivoting; a singular matrix is left unchanged, as D3DX leaves it.
        public void Invert()
        {
            float[] s = toArray();
            double[,] m = new double[4, 8];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++) m[i, j] = s[i * 4 + j];
                m[i, 4 + i] = 1;
            }
            for (int c = 0; c < 4; c++)
            {
                int p = c;
                for (int r = c + 1; r < 4; r++)
                    if (Math.Abs(m[r, c]) > Math.Abs(m[p, c])) p = r;
                if (Math.Abs(m[p, c]) < 1e-12) return;
                for (int j = 0; j < 8; j++) { double t = m[c, j]; m[c, j] = m[p, j]; m[p, j] = t; }
                double d = m[c, c];
                for (int j = 0; j < 8; j++) m[c, j] /= d;
                for (int r = 0; r < 4; r++)
                {
                    if (r == c || m[r, c] == 0) continue;
                    double f = m[r, c];
                    for (int j = 0; j < 8; j++) m[r, j] -= f * m[c, j];
                }
            }
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++) s[i * 4 + j] = (float)m[i, 4 + j];
            this = fromArray(s);
        }

        public static Matrix Translation(Vector3 v)
        {
            Matrix m = Identity;
            m.M41 = v.X; m.M42 = v.Y; m.M43 = v.Z;
            return m;
        }
        public static Matrix Scaling(Vector3 v)
        {
            Matrix m = Identity;
            m.M11 = v.X; m.M22 = v.Y; m.M33 = v.Z;
            return m;
        }

        // Rotates row vectors by angle (radians) about the normalised axis, clockwise when looking
        // along the axis towards the origin (left-handed), as D3DXMatrixRotationAxis.
        public static Matrix RotationAxis(Vector3 axis, float angle)
        {
            Vector3 n = Vector3.Normalize(axis);
            float s = (float)Math.Sin(angle), c = (float)Math.Cos(angle), t = 1 - c;
            Matrix m = Identity;
            m.M11 = t * n.X * n.X + c; m.M12 = t * n.X * n.Y + s * n.Z; m.M13 = t * n.X * n.Z - s * n.Y;
            m.M21 = t * n.X * n.Y - s * n.Z; m.M22 = t * n.Y * n.Y + c; m.M23 = t * n.Y * n.Z + s * n.X;
            m.M31 = t * n.X * n.Z + s * n.Y; m.M32 = t * n.Y * n.Z - s * n.X; m.M33 = t * n.Z * n.Z + c;
            return m;
        }

        public static Matrix LookAtLH(Vector3 eye, Vector3 at, Vector3 up)
        {
            Vector3 z = Vector3.Normalize(at - eye);
            Vector3 x = Vector3.Normalize(Vector3.Cross(up, z));
            Vector3 y = Vector3.Cross(z, x);
            Matrix m = Identity;
            m.M11 = x.X; m.M12 = y.X; m.M13 = z.X;
            m.M21 = x.Y; m.M22 = y.Y; m.M23 = z.Y;
            m.M31 = x.Z; m.M32 = y.Z; m.M33 = z.Z;
            m.M41 = -Vector3.Dot(x, eye); m.M42 = -Vector3.Dot(y, eye); m.M43 = -Vector3.Dot(z, eye);
            return m;
        }

        public static Matrix PerspectiveFovLH(float fieldOfViewY, float aspectRatio, float znear, float zfar)
        {
            float ys = (float)(1 / Math.Tan(fieldOfViewY / 2));
            Matrix m = new Matrix();
            m.M11 = ys / aspectRatio;
            m.M22 = ys;
            m.M33 = zfar / (zfar - znear);
            m.M34 = 1;
            m.M43 = -znear * zfar / (zfar - znear);
            return m;
        }
    }

    public class DirectXException : ApplicationException
    {
        public DirectXException() { }
        public DirectXException(string message) : base(message) { }
        public DirectXException(string message, int errorCode) : base(message) { ErrorCode = errorCode; }
        public int ErrorCode { get; set; }
    }
}
