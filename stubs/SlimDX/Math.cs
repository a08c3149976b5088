// Stand-in for SlimDX math types (Vector3, Quaternion, Matrix, BoundingBox, Color4, Result, DataStream).
// The math is real (Direct3D row-vector, left-handed conventions), so transforms computed by the
// plots are the ones Direct3D would get.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SlimDX
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Vector3
    {
        public float X, Y, Z;
        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
    }

    public struct Quaternion
    {
        public float X, Y, Z, W;
        public Quaternion(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
    }

    public struct BoundingBox
    {
        public Vector3 Minimum, Maximum;

        public static BoundingBox FromPoints(Vector3[] points)
        {
            BoundingBox b = new BoundingBox();
            b.Minimum = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            b.Maximum = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            foreach (Vector3 p in points)
            {
                b.Minimum = new Vector3(Math.Min(b.Minimum.X, p.X), Math.Min(b.Minimum.Y, p.Y), Math.Min(b.Minimum.Z, p.Z));
                b.Maximum = new Vector3(Math.Max(b.Maximum.X, p.X), Math.Max(b.Maximum.Y, p.Y), Math.Max(b.Maximum.Z, p.Z));
            }
            return b;
        }
    }

    public struct Color4
    {
        public float Alpha, Red, Green, Blue;

        public static implicit operator Color4(System.Drawing.Color c)
        {
            return new Color4 { Alpha = c.A / 255f, Red = c.R / 255f, Green = c.G / 255f, Blue = c.B / 255f };
        }
    }

    public struct Result
    {
        public int Code;
        public static bool operator ==(Result a, Result b) { return a.Code == b.Code; }
        public static bool operator !=(Result a, Result b) { return a.Code != b.Code; }
        public override bool Equals(object o) { return o is Result && ((Result)o).Code == Code; }
        public override int GetHashCode() { return Code; }
    }

    // A stream over a mesh's vertex bytes.
    public class DataStream : MemoryStream
    {
        public DataStream(byte[] data) : base(data, false) { }

        public T Read<T>() where T : struct
        {
            byte[] b = new byte[Marshal.SizeOf(typeof(T))];
            Read(b, 0, b.Length);
            GCHandle h = GCHandle.Alloc(b, GCHandleType.Pinned);
            try { return (T)Marshal.PtrToStructure(h.AddrOfPinnedObject(), typeof(T)); }
            finally { h.Free(); }
        }
    }

    public struct Matrix
    {
        public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

        public static Matrix Identity
        {
            get { return new Matrix { M11 = 1, M22 = 1, M33 = 1, M44 = 1 }; }
        }

        float[] ToArray()
        {
            return new[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 };
        }

        static Matrix FromArray(float[] a)
        {
            return new Matrix { M11 = a[0], M12 = a[1], M13 = a[2], M14 = a[3], M21 = a[4], M22 = a[5], M23 = a[6], M24 = a[7],
                M31 = a[8], M32 = a[9], M33 = a[10], M34 = a[11], M41 = a[12], M42 = a[13], M43 = a[14], M44 = a[15] };
        }

        public static Matrix operator *(Matrix left, Matrix right)
        {
            float[] a = left.ToArray(), b = right.ToArray(), r = new float[16];
            for (int i = 0; i < 4; ++i)
                for (int j = 0; j < 4; ++j)
                    for (int k = 0; k < 4; ++k)
                        r[i * 4 + j] += a[i * 4 + k] * b[k * 4 + j];
            return FromArray(r);
        }

        // Inverts in place (Gauss-Jordan); a singular matrix is left as it was.
        public void Invert()
        {
            float[] a = ToArray(), inv = Identity.ToArray();
            for (int c = 0; c < 4; ++c)
            {
                int p = c;
                for (int r = c + 1; r < 4; ++r)
                    if (Math.Abs(a[r * 4 + c]) > Math.Abs(a[p * 4 + c])) p = r;
                if (a[p * 4 + c] == 0)
                    return;
                for (int k = 0; k < 4; ++k)
                {
                    float t = a[c * 4 + k]; a[c * 4 + k] = a[p * 4 + k]; a[p * 4 + k] = t;
                    t = inv[c * 4 + k]; inv[c * 4 + k] = inv[p * 4 + k]; inv[p * 4 + k] = t;
                }
                float d = a[c * 4 + c];
                for (int k = 0; k < 4; ++k) { a[c * 4 + k] /= d; inv[c * 4 + k] /= d; }
                for (int r = 0; r < 4; ++r)
                {
                    if (r == c) continue;
                    float f = a[r * 4 + c];
                    for (int k = 0; k < 4; ++k) { a[r * 4 + k] -= f * a[c * 4 + k]; inv[r * 4 + k] -= f * inv[c * 4 + k]; }
                }
            }
            this = FromArray(inv);
        }

        public static Matrix Translation(float x, float y, float z)
        {
            Matrix m = Identity; m.M41 = x; m.M42 = y; m.M43 = z; return m;
        }

        public static Matrix Translation(Vector3 v) { return Translation(v.X, v.Y, v.Z); }

        public static Matrix Scaling(float x, float y, float z)
        {
            return new Matrix { M11 = x, M22 = y, M33 = z, M44 = 1 };
        }

        public static Matrix RotationX(float angle)
        {
            float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
            Matrix m = Identity; m.M22 = c; m.M23 = s; m.M32 = -s; m.M33 = c; return m;
        }

        public static Matrix RotationY(float angle)
        {
            float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
            Matrix m = Identity; m.M11 = c; m.M13 = -s; m.M31 = s; m.M33 = c; return m;
        }

        public static Matrix RotationZ(float angle)
        {
            float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
            Matrix m = Identity; m.M11 = c; m.M12 = s; m.M21 = -s; m.M22 = c; return m;
        }

        public static Matrix RotationQuaternion(Quaternion q)
        {
            float xx = q.X * q.X, yy = q.Y * q.Y, zz = q.Z * q.Z, xy = q.X * q.Y, zw = q.Z * q.W, zx = q.Z * q.X, yw = q.Y * q.W, yz = q.Y * q.Z, xw = q.X * q.W;
            Matrix m = Identity;
            m.M11 = 1 - 2 * (yy + zz); m.M12 = 2 * (xy + zw); m.M13 = 2 * (zx - yw);
            m.M21 = 2 * (xy - zw); m.M22 = 1 - 2 * (zz + xx); m.M23 = 2 * (yz + xw);
            m.M31 = 2 * (zx + yw); m.M32 = 2 * (yz - xw); m.M33 = 1 - 2 * (yy + xx);
            return m;
        }

        public static Matrix LookAtLH(Vector3 eye, Vector3 target, Vector3 up)
        {
            Vector3 z = Normalize(new Vector3(target.X - eye.X, target.Y - eye.Y, target.Z - eye.Z));
            Vector3 x = Normalize(Cross(up, z));
            Vector3 y = Cross(z, x);
            return new Matrix { M11 = x.X, M12 = y.X, M13 = z.X, M21 = x.Y, M22 = y.Y, M23 = z.Y, M31 = x.Z, M32 = y.Z, M33 = z.Z,
                M41 = -Dot(x, eye), M42 = -Dot(y, eye), M43 = -Dot(z, eye), M44 = 1 };
        }

        public static Matrix PerspectiveFovLH(float fov, float aspect, float znear, float zfar)
        {
            float yScale = (float)(1 / Math.Tan(fov / 2)), xScale = yScale / aspect;
            return new Matrix { M11 = xScale, M22 = yScale, M33 = zfar / (zfar - znear), M34 = 1, M43 = -znear * zfar / (zfar - znear) };
        }

        static float Dot(Vector3 a, Vector3 b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }
        static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X); }
        static Vector3 Normalize(Vector3 v)
        {
            float l = (float)Math.Sqrt(Dot(v, v));
            return l == 0 ? v : new Vector3(v.X / l, v.Y / l, v.Z / l);
        }
    }
}
