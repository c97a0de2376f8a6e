/*
 * Callback invoked per control with its depth; its VisitResult steers the walk.
 */
namespace Priralin
{
	public delegate VisitResult UIControlVisitorDel(UIControl control, int depth);
}
