/*
 * Visits every index of an array of any rank and calls the action with the array and the current
 * index tuple. An empty array calls nothing. The first dimension changes fastest: a 2×3 array
 * yields [0,0], [1,0], [0,1], [1,1], [0,2], [1,2]. The same index array instance is reused and
 * changed between calls.
 */
using System;

namespace System.ArrayExtensions
{
	public static class ArrayExtensions
	{
		public static void ForEach(this Array array, Action<Array, int[]> action)
		{
			if (array.LongLength == 0L)
			{
				return;
			}
			ArrayTraverse arrayTraverse = new ArrayTraverse(array);
			do
			{
				action(array, arrayTraverse.Position);
			}
			while (arrayTraverse.Step());
		}
	}
	internal class ArrayTraverse
	{
		public ArrayTraverse(Array array)
		{
			this.maxLengths = new int[array.Rank];
			for (int i = 0; i < array.Rank; i++)
			{
				this.maxLengths[i] = array.GetLength(i) - 1;
			}
			this.Position = new int[array.Rank];
		}
		public bool Step()
		{
			for (int i = 0; i < this.Position.Length; i++)
			{
				if (this.Position[i] < this.maxLengths[i])
				{
					this.Position[i]++;
					for (int j = 0; j < i; j++)
					{
						this.Position[j] = 0;
					}
					return true;
				}
			}
			return false;
		}
		public int[] Position;
		private int[] maxLengths;
	}
}
