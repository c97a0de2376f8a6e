/*
 * A mutable holder of two values of possibly different types.
 */
namespace Priralin
{
	public class Pair<A, B>
	{
		public A first;
		public B second;

		public Pair(A first, B second)
		{
			this.first = first;
			this.second = second;
		}
	}
}
