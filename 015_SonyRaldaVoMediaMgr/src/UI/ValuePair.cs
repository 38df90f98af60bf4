using System;

namespace Sony.RaldaVo.MediaMgr.UI
{
	/// <summary>
	/// Two objects carried together: a drag-and-drop payload (A names the kind of drag, such as
	/// "DNDColumnHeader", and B carries its data) or a grid cell's tag (A the item, B the
	/// property type). ToString gives A, which drop targets compare against.
	/// </summary>
	[Serializable]
	public class ValuePair
	{
		public object A;
		public object B;

		public ValuePair(object a, object b)
		{
			A = a;
			B = b;
		}

		public override string ToString()
		{
			return (A != null) ? A.ToString() : string.Empty;
		}
	}
}
