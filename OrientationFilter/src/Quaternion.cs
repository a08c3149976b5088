namespace OrientationFilter
{
    /// <summary>
    /// Orientation quaternion [w, x, y, z]. A class, so a filter can update its state through the
    /// properties in place; a new one is the identity rotation.
    /// </summary>
    public class Quaternion
    {
        public double W { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public Quaternion()
        {
            Reset();
        }

        public Quaternion(double w, double x, double y, double z)
        {
            W = w;
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Back to the identity rotation.
        /// </summary>
        public void Reset()
        {
            W = 1;
            X = 0;
            Y = 0;
            Z = 0;
        }

        public double[] ToArray()
        {
            return new[] { W, X, Y, Z };
        }

        /// <summary>
        /// Hamilton product this * q.
        /// </summary>
        public Quaternion QuatProd(Quaternion q)
        {
            return new Quaternion(W * q.W - X * q.X - Y * q.Y - Z * q.Z,
                                  W * q.X + X * q.W + Y * q.Z - Z * q.Y,
                                  W * q.Y - X * q.Z + Y * q.W + Z * q.X,
                                  W * q.Z + X * q.Y - Y * q.X + Z * q.W);
        }

        public Quaternion Conj()
        {
            return new Quaternion(W, -X, -Y, -Z);
        }
    }
}
