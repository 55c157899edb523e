// Stand-in for XNA Framework 3.1: the math types that the game uses, as XNA defines them
// (public fields, row vectors, translation in M41-M43, right-handed). System.Numerics follows
// the same conventions, so the arithmetic is handed on to it.
using System;
using N = System.Numerics;

namespace Microsoft.Xna.Framework
{
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }
    }

    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 Zero { get { return new Vector3(); } }
        public static Vector3 Up { get { return new Vector3(0, 1, 0); } }

        public void Normalize()
        {
            this = From(N.Vector3.Normalize(ToNumerics()));
        }

        public static Vector3 Transform(Vector3 position, Matrix matrix)
        {
            return From(N.Vector3.Transform(position.ToNumerics(), matrix.ToNumerics()));
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return From(a.ToNumerics() + b.ToNumerics()); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return From(a.ToNumerics() - b.ToNumerics()); }
        public static Vector3 operator *(Vector3 v, float scale) { return From(v.ToNumerics() * scale); }

        internal N.Vector3 ToNumerics() { return new N.Vector3(X, Y, Z); }
        internal static Vector3 From(N.Vector3 v) { return new Vector3(v.X, v.Y, v.Z); }
    }

    public struct Vector4
    {
        public float X;
        public float Y;
        public float Z;
        public float W;
    }

    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public static Matrix Identity { get { return From(N.Matrix4x4.Identity); } }

        public Vector3 Translation
        {
            get { return new Vector3(M41, M42, M43); }
            set { M41 = value.X; M42 = value.Y; M43 = value.Z; }
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            return From(a.ToNumerics() * b.ToNumerics());
        }

        public static Matrix CreateTranslation(Vector3 position)
        {
            return From(N.Matrix4x4.CreateTranslation(position.ToNumerics()));
        }

        public static Matrix CreateRotationY(float radians)
        {
            return From(N.Matrix4x4.CreateRotationY(radians));
        }

        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            return From(N.Matrix4x4.CreateLookAt(cameraPosition.ToNumerics(), cameraTarget.ToNumerics(), cameraUpVector.ToNumerics()));
        }

        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance)
        {
            return From(N.Matrix4x4.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearPlaneDistance, farPlaneDistance));
        }

        internal N.Matrix4x4 ToNumerics()
        {
            return new N.Matrix4x4(M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44);
        }

        internal static Matrix From(N.Matrix4x4 m)
        {
            return new Matrix
            {
                M11 = m.M11, M12 = m.M12, M13 = m.M13, M14 = m.M14,
                M21 = m.M21, M22 = m.M22, M23 = m.M23, M24 = m.M24,
                M31 = m.M31, M32 = m.M32, M33 = m.M33, M34 = m.M34,
                M41 = m.M41, M42 = m.M42, M43 = m.M43, M44 = m.M44
            };
        }
    }

    public static class MathHelper
    {
        public static float ToRadians(float degrees)
        {
            return (float)(degrees * Math.PI / 180.0);
        }

        public static float Clamp(float value, float min, float max)
        {
            return Math.Max(min, Math.Min(max, value));
        }

        public static float Lerp(float value1, float value2, float amount)
        {
            return value1 + (value2 - value1) * amount;
        }
    }

    public struct Rectangle
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Rectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }
}
