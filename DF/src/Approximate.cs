/*
 * Approximates float square roots by reading a float's bits as an int through the overlapping
 * union below, doing integer arithmetic on those bits and reading the result back as a float.
 */
namespace DF
{
	public class Approximate
	{
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
		private struct FloatIntUnion
		{
			[System.Runtime.InteropServices.FieldOffset(0)]
			public float f;
			[System.Runtime.InteropServices.FieldOffset(0)]
			public int tmp;
		}
		public static float Sqrt(float z)
		{
			if (z == 0f)
			{
				return 0f;
			}
			Approximate.FloatIntUnion floatIntUnion;
			// Assigning tmp first satisfies C# definite assignment, so tmp can be read later;
			// writing f then overwrites the same four bytes.
			floatIntUnion.tmp = 0;
			floatIntUnion.f = z;
			// Example for z = 4: the bits are 1082130432; minus 8388608 gives 1073741824; shifted
			// right gives 536870912; the addition gives 1073741824, which reads back as exactly
			// 2.0f.
			floatIntUnion.tmp -= 8388608;
			floatIntUnion.tmp >>= 1;
			floatIntUnion.tmp += 536870912;
			return floatIntUnion.f;
		}
		public static float Sqrt2(float z)
		{
			if (z == 0f)
			{
				return 0f;
			}
			Approximate.FloatIntUnion floatIntUnion;
			floatIntUnion.tmp = 0;
			float num = 0.5f * z;
			floatIntUnion.f = z;
			floatIntUnion.tmp = 1597463174 - (floatIntUnion.tmp >> 1);
			// This is one Newton step of y * (1.5 - 0.5 * z * y * y), which refines y toward
			// 1/sqrt(z). Multiplying by z on the return turns that estimate into sqrt(z).
			floatIntUnion.f *= 1.5f - num * floatIntUnion.f * floatIntUnion.f;
			return floatIntUnion.f * z;
		}
	}
}
