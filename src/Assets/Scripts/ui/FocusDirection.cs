using System;

namespace Alsatix.Monocles
{
	[Flags]
	public enum FocusDirection
	{
		None = 0,
		Up = 1,
		Down = 2,
		Left = 4,
		Right = 8
	}
}
