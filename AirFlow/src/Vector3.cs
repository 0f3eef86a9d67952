using System;

namespace AirFlow
{
    /// <summary>
    /// small 3D vector used by the clip rotation maths (Command7.Rotit, GetRotationMatrix)
    /// </summary>
    public struct Vector3
    {
        public double x;
        public double y;
        public double z;

        public static readonly Vector3 Zero = new Vector3(0, 0, 0);

        public Vector3(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 CrossProduct(Vector3 a, Vector3 b)
        {
            return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }

        public double DotProduct(Vector3 b)
        {
            return x * b.x + y * b.y + z * b.z;
        }

        public void Normalize()
        {
            double length = Math.Sqrt(x * x + y * y + z * z);
            if (length > 0)
            {
                x = x / length;
                y = y / length;
                z = z / length;
            }
        }

        public static bool operator ==(Vector3 a, Vector3 b)
        {
            return a.x == b.x && a.y == b.y && a.z == b.z;
        }

        public static bool operator !=(Vector3 a, Vector3 b)
        {
            return !(a == b);
        }
    }
}
