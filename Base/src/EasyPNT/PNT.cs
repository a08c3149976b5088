using System.Drawing;
 

namespace EasyPNT
{
	/// <summary>
	/// Summary description for PNT.
	/// </summary>
	public class PNT
	{
		// The public point coordinates for the PNT object.
		public int x;
		public int y;

		// Define constructor methods for Point objects.
		public PNT()
		{
			x = 0;
			y = 0;
		}
 
		public PNT(PNT inPnt)
		{
			this.x = inPnt.x;
			this.y = inPnt.y;
		}
		public PNT(Point inPnt)
		{
			this.x = inPnt.X;
			this.y = inPnt.Y;
		}

		public PNT(int inX, int inY)
		{
			this.x = inX; 
			this.y = inY; 
		}

		// Define casting operator to allow the implicit conversion
		// of a PNT to a Point.
		public static implicit operator Point(PNT inPnt)
		{
			return new	Point(inPnt.x, inPnt.y);
		}

		public static implicit operator Size(PNT inPnt)
		{
			return new	Size(inPnt.x, inPnt.y);
		}

		public static PNT operator + (PNT inA, PNT inB)
		{
			return new PNT (inA.x + inB.x, inA.y + inB.y);
		}

		public static PNT operator - (PNT inA, PNT inB)
		{
			return new PNT (inA.x - inB.x, inA.y - inB.y);
		}
		 
	}
}
