/*
 * Base state whose OnStart and Update hooks do nothing until overridden.
 */
namespace Priralin
{
	public class SimpleStateMachineState<TId>
	{
		public virtual void OnStart(TId previousState)
		{
		}

		public virtual void Update()
		{
		}
	}
}
