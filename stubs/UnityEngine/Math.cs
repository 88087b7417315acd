// A plain stand-in of the Unity engine: vectors, rotations and Mathf, with the engine's real math.
using System;
using N = System.Numerics;

namespace UnityEngine {
    /// <summary>
    /// Unlike Unity's Vector2, this stub gives only zero, magnitude, subtraction and the Vector3
    /// conversions, with no addition, scaling or normalized.
    /// </summary>
    public struct Vector2 {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 zero { get { return new Vector2(0, 0); } }
        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }

        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
    }

    /// <summary>
    /// Unity's Vector3 also offers normalized, Dot, Cross and more, which this stub leaves out.
    /// </summary>
    public struct Vector3 {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 one { get { return new Vector3(1, 1, 1); } }
        public static Vector3 up { get { return new Vector3(0, 1, 0); } }
        public static Vector3 forward { get { return new Vector3(0, 0, 1); } }
        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator *(float d, Vector3 a) { return a * d; }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }

        public static float Distance(Vector3 a, Vector3 b) { return (a - b).magnitude; }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return a + (b - a) * Mathf.Clamp01(t); }

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta) {
            Vector3 toTarget = target - current;
            float distance = toTarget.magnitude;
            if (distance <= maxDistanceDelta || distance == 0) {
                return target;
            }
            return current + toTarget / distance * maxDistanceDelta;
        }

        public static Vector3 ClampMagnitude(Vector3 vector, float maxLength) {
            float length = vector.magnitude;
            return length > maxLength ? vector / length * maxLength : vector;
        }

        public override string ToString() { return string.Format("({0:0.00}, {1:0.00}, {2:0.00})", x, y, z); }

        internal N.Vector3 n { get { return new N.Vector3(x, y, z); } }
        internal static Vector3 of(N.Vector3 v) { return new Vector3(v.X, v.Y, v.Z); }
    }

    /// <summary>
    /// Euler angles turn z, then x, then y, and +90 about y takes forward to right, as in Unity.
    /// </summary>
    public struct Quaternion {
        internal N.Quaternion q;

        internal Quaternion(N.Quaternion q) { this.q = q; }

        public static Quaternion identity { get { return new Quaternion(N.Quaternion.Identity); } }

        public static Quaternion Euler(float x, float y, float z) {
            const float rad = (float)(Math.PI / 180);
            return new Quaternion(N.Quaternion.CreateFromYawPitchRoll(y * rad, x * rad, z * rad));
        }

        public static Quaternion Euler(Vector3 euler) { return Euler(euler.x, euler.y, euler.z); }

        public static Quaternion AngleAxis(float angle, Vector3 axis) {
            return new Quaternion(N.Quaternion.CreateFromAxisAngle(N.Vector3.Normalize(axis.n), angle * (float)(Math.PI / 180)));
        }

        public static Quaternion Inverse(Quaternion rotation) { return new Quaternion(N.Quaternion.Inverse(rotation.q)); }

        public static Quaternion LookRotation(Vector3 forward) {
            N.Vector3 f = N.Vector3.Normalize(forward.n);
            N.Vector3 right = N.Vector3.Cross(N.Vector3.UnitY, f);
            right = right.LengthSquared() < 1e-8f ? N.Vector3.UnitX : N.Vector3.Normalize(right);
            N.Vector3 up = N.Vector3.Cross(f, right);
            N.Matrix4x4 m = new N.Matrix4x4(right.X, right.Y, right.Z, 0, up.X, up.Y, up.Z, 0, f.X, f.Y, f.Z, 0, 0, 0, 0, 1);
            return new Quaternion(N.Quaternion.Normalize(N.Quaternion.CreateFromRotationMatrix(m)));
        }

        public Vector3 eulerAngles {
            get {
                float x = q.X, y = q.Y, z = q.Z, w = q.W;
                double m12 = 2 * (y * z - w * x);
                double m02 = 2 * (x * z + w * y), m22 = 1 - 2 * (x * x + y * y);
                double m10 = 2 * (x * y + w * z), m11 = 1 - 2 * (x * x + z * z);
                double ax = Math.Asin(Math.Clamp(-m12, -1, 1));
                double ay = Math.Atan2(m02, m22);
                double az = Math.Atan2(m10, m11);
                if (Math.Abs(m12) > 0.9999) {
                    double m00 = 1 - 2 * (y * y + z * z), m20 = 2 * (x * z - w * y);
                    ay = Math.Atan2(-m20, m00);
                    az = 0;
                }
                return new Vector3(degrees(ax), degrees(ay), degrees(az));
            }
        }

        private static float degrees(double radians) {
            double d = radians * 180 / Math.PI % 360;
            return (float)(d < 0 ? d + 360 : d);
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) { return new Quaternion(a.q * b.q); }
        public static Vector3 operator *(Quaternion r, Vector3 v) { return Vector3.of(N.Vector3.Transform(v.n, r.q)); }
    }

    public static class Mathf {
        public static float Abs(float f) { return Math.Abs(f); }

        public static float Clamp01(float t) { return t < 0 ? 0 : t > 1 ? 1 : t; }

        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }

        public static float LerpAngle(float a, float b, float t) {
            float delta = ((b - a) % 360 + 360) % 360;
            if (delta > 180) {
                delta -= 360;
            }
            return a + delta * Clamp01(t);
        }
    }
}
