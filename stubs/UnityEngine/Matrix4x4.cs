// Stand-in for Unity's UnityEngine.Matrix4x4 (no engine here): row-settable 4x4 float matrix times Vector4.
namespace UnityEngine
{
	public struct Matrix4x4
	{
		public float m00, m01, m02, m03;
		public float m10, m11, m12, m13;
		public float m20, m21, m22, m23;
		public float m30, m31, m32, m33;

		public static Matrix4x4 identity
		{
			get
			{
				Matrix4x4 m = new Matrix4x4();
				m.m00 = m.m11 = m.m22 = m.m33 = 1f;
				return m;
			}
		}

		public Vector4 GetRow(int i)
		{
			switch (i)
			{
				case 0: return new Vector4(m00, m01, m02, m03);
				case 1: return new Vector4(m10, m11, m12, m13);
				case 2: return new Vector4(m20, m21, m22, m23);
				case 3: return new Vector4(m30, m31, m32, m33);
			}
			throw new System.IndexOutOfRangeException("Invalid matrix row index!");
		}

		public void SetRow(int i, Vector4 r)
		{
			switch (i)
			{
				case 0: m00 = r.x; m01 = r.y; m02 = r.z; m03 = r.w; return;
				case 1: m10 = r.x; m11 = r.y; m12 = r.z; m13 = r.w; return;
				case 2: m20 = r.x; m21 = r.y; m22 = r.z; m23 = r.w; return;
				case 3: m30 = r.x; m31 = r.y; m32 = r.z; m33 = r.w; return;
			}
			throw new System.IndexOutOfRangeException("Invalid matrix row index!");
		}

		public static Vector4 operator *(Matrix4x4 m, Vector4 v)
		{
			return new Vector4(Vector4.Dot(m.GetRow(0), v), Vector4.Dot(m.GetRow(1), v), Vector4.Dot(m.GetRow(2), v), Vector4.Dot(m.GetRow(3), v));
		}
	}
}
