using UnityEngine;

namespace Priralin
{
	public interface UIControlVisitor
	{
		VisitResult Visit(UIControl c, int depth);
	}

	public enum VisitResult
	{
		Continue = 0,
		Abort = 1,
		SkipBranch = 2,
	}
}
