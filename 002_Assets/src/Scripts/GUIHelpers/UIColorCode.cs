/*
 * Records, at an integer position, a color and whether it is set, pushed or popped.
 */
using UnityEngine;

namespace Priralin
{
	public struct UIColorCode
	{
		public int position;
		public Color color;
		public ColorCodeType type;

		public enum ColorCodeType
		{
			SetColor = 0,
			PushColor = 1,
			PopColor = 2
		}
	}	
}
