namespace Priralin
{
	/// <summary>
	/// Something that renders a batch of UI geometry (a draw call).
	/// </summary>
	public interface IUIRenderCall
	{
	}
}
