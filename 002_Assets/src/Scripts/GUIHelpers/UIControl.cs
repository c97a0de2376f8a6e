/*
 * Declares a depth-aware visitor over UI controls and its result enum, in which every alias equals
 * Continue, Abort or SkipBranch.
 */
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
		Stop = Abort,
		stopSearchSuccess = Abort,
		Break = SkipBranch,
		Prune = SkipBranch,
		NoDescend = SkipBranch,
		Visit = Continue,
		Collect = Continue,
		CONTINUE = Continue,
		Descend = Continue,
		visitSubTree_depthFirstOrder = Continue,
	}
}
