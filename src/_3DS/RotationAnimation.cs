/*
 * Turns rotation keys given as axis and angle into accumulated quaternions and evaluates them as a
 * rotation matrix. Outside the key range it clamps to the nearest key, and between neighbouring
 * keys it interpolates spherically. addKey composes each key onto a running product, so the stored
 * quaternions are absolute while the keys are relative. Keys must come in ascending frame order
 * for evaluate's search.
 */
namespace DemoEditor._3DS
{
    using System;
    using System.Collections.Generic;
    using Microsoft.DirectX;

    public class RotationAnimation
    {
        /// <summary>
        /// Holds the running product of all keys since the last frame-0 key.
        /// </summary>
        private Quaternion lastQuat = new Quaternion();

        public void addKey(float frame, Vector3 axis, float angle)
        {
            frames.Add(frame);
            x.Add(axis.X);
            y.Add(axis.Y);
            z.Add(axis.Z);
            a.Add(angle);

            // A key at frame 0 restarts the product; later keys are multiplied onto it.
            if (frame == 0)
            {
                lastQuat = axisAngleToQuat(axis, angle);
            }
            else
            {
                lastQuat.Multiply(axisAngleToQuat(axis, angle));
            }

            quats.Add(new Quaternion(lastQuat.X, lastQuat.Y, lastQuat.Z, lastQuat.W));
        }

        private Quaternion slerp(Quaternion a, Quaternion b, float t)
        {
            Quaternion quatResult = new Quaternion();

            // This dot product of the two unit quaternions is the cosine of half the angle between
            // the rotations.
            double cosHalfTheta = a.W * b.W + a.X * b.X + a.Y * b.Y + a.Z * b.Z;
            // q and -q are the same rotation, so flipping a makes the interpolation take the
            // shorter arc.
            if (cosHalfTheta < 0)
            {
                cosHalfTheta = -cosHalfTheta;
                a.W = -a.W;
                a.X = -a.X;
                a.Y = -a.Y;
                a.Z = -a.Z;
            }

            // The rotations are identical, so there is nothing to interpolate.
            if (Math.Abs(cosHalfTheta) >= 1.0)
            {
                quatResult.W = a.W;
                quatResult.X = a.X;
                quatResult.Y = a.Y;
                quatResult.Z = a.Z;
                return quatResult;
            }

            double halfTheta = Math.Acos(cosHalfTheta);
            double sinHalfTheta = Math.Sqrt(1.0 - cosHalfTheta * cosHalfTheta);

            // Nearly equal rotations would mean dividing by a tiny sine, so the midpoint is used
            // instead.
            if (Math.Abs(sinHalfTheta) < 1e-3)
            {
                quatResult.W = (float)(a.W * 0.5 + b.W * 0.5);
                quatResult.X = (float)(a.X * 0.5 + b.X * 0.5);
                quatResult.Y = (float)(a.Y * 0.5 + b.Y * 0.5);
                quatResult.Z = (float)(a.Z * 0.5 + b.Z * 0.5);
                return quatResult;
            }
            // Example: a is identity, b is 90° about Z and t is 0.5. Then cos is 0.7071, halfTheta
            // is π/4 and both ratios are about 0.541, giving W ≈ 0.924 and Z ≈ 0.383, a 45° turn
            // about Z.
            double ratioA = Math.Sin((1.0 - t) * halfTheta) / sinHalfTheta;
            double ratioB = Math.Sin(t * halfTheta) / sinHalfTheta;
            quatResult.W = (float)(a.W * ratioA + b.W * ratioB);
            quatResult.X = (float)(a.X * ratioA + b.X * ratioB);
            quatResult.Y = (float)(a.Y * ratioA + b.Y * ratioB);
            quatResult.Z = (float)(a.Z * ratioA + b.Z * ratioB);
            return quatResult;
        }


        private static void quatToAxisAngle(Quaternion quat, ref Vector3 axis, ref float angle)
        {
            // Only a W above 1 is normalized, which keeps Acos within its domain.
            if (quat.W > 1) quat.Normalize();

            angle = (float)(2.0 * Math.Acos(quat.W));
            double s = Math.Sqrt(1.0 - quat.W * quat.W);
            // Near a zero angle the axis is undefined and dividing by s would blow up, so the raw
            // vector part is kept.
            if (s < 0.001)
            {
                axis.X = quat.X;
                axis.Y = quat.Y;
                axis.Z = quat.Z;
            }
            else
            {
                axis.X = (float)(quat.X / s);
                axis.Y = (float)(quat.Y / s);
                axis.Z = (float)(quat.Z / s);
            }
        }

        /// <summary>
        /// Expects a unit axis to give a unit result; for example, the Z axis and π/2 give (0, 0,
        /// 0.707, 0.707).
        /// </summary>
        private static Quaternion axisAngleToQuat(Vector3 axis, float angle)
        {
            Quaternion quat = new Quaternion();

            double s = Math.Sin(angle / 2.0);
            quat.X = (float)(axis.X * s);
            quat.Y = (float)(axis.Y * s);
            quat.Z = (float)(axis.Z * s);
            quat.W = (float)Math.Cos(angle / 2.0);

            return quat;
        }

        /// <summary>
        /// Builds a rotation-only matrix from a unit quaternion, laid out for the row vectors
        /// Direct3D uses, with zero translation.
        /// </summary>
        private static Matrix toMatrix(Quaternion quat)
        {
            Matrix m = new Matrix();

            float xx = quat.X * quat.X;
            float xy = quat.X * quat.Y;
            float xz = quat.X * quat.Z;
            float xw = quat.X * quat.W;
            float yy = quat.Y * quat.Y;
            float yz = quat.Y * quat.Z;
            float yw = quat.Y * quat.W;
            float zz = quat.Z * quat.Z;
            float zw = quat.Z * quat.W;

            m.M11 = 1 - 2 * (yy + zz);
            m.M21 = 2 * (xy - zw);
            m.M31 = 2 * (xz + yw);
            m.M41 = 0;

            m.M12 = 2 * (xy + zw);
            m.M22 = 1 - 2 * (xx + zz);
            m.M32 = 2 * (yz - xw);
            m.M42 = 0;

            m.M13 = 2 * (xz - yw);
            m.M23 = 2 * (yz + xw);
            m.M33 = 1 - 2 * (xx + yy);
            m.M43 = 0;

            m.M14 = 0;
            m.M24 = 0;
            m.M34 = 0;
            m.M44 = 1;
            return m;
        }

        public Matrix evaluate(float frame)
        {
            // No keys give identity; a single key, or a frame outside the key range, clamps to the
            // nearest stored rotation.
            if (frames.Count == 0) return Matrix.Identity;
            if (frames.Count == 1) return toMatrix(quats[0]);
            if (frame < frames[0]) return toMatrix(quats[0]);
            if (frame > frames[frames.Count - 1]) return toMatrix(quats[frames.Count - 1]);
            // Finds the last key at or before frame among all but the final key, so idx + 1 always
            // exists; for example, keys 0, 10 and 20 with frame 15 give idx 1 and t of 0.5.
            int idx = 0;
            for(int i=0;i<frames.Count - 1;i++)
            {
                if (frames[i] <= frame) idx = i;
            }
            Quaternion quat = slerp(quats[idx], quats[idx + 1], (frame - frames[idx]) / (frames[idx + 1] - frames[idx]));
            return toMatrix(quat);
        }

        public void dump()
        {
            // Prints the accumulated quaternions, not the raw axis-angle keys.
            Helper.verboseLine("   " + frames.Count + " rotation frames");
            for (int i = 0; i < frames.Count; i++)
            {
                Helper.verboseLine("      " + frames[i] + ": " + quats[i].X +
                    " " + quats[i].Y + " " + quats[i].Z + " " + quats[i].W);
            }
        }

        /// <summary>
        /// Raw key data kept parallel to quats: frame, axis components and angle.
        /// </summary>
        List<float> frames = new List<float>();
        List<float> x = new List<float>();
        List<float> y = new List<float>();
        List<float> z = new List<float>();
        List<float> a = new List<float>();

        List<Quaternion> quats = new List<Quaternion>();
    }
}
