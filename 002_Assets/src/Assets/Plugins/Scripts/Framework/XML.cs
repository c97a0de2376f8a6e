/*
 * Declares an XML node type with child nodes, and an empty reader.
 */
namespace Priralin
{
	public class XMLNode
	{
		public XMLNode[] children;

		private int startChar;
		private int endChar;
		public XMLNode(string xml, int startChar, int endChar) 
		{
			if (startChar > endChar) {
				
			}
		}
	}
	
	public class XMLReader 
	{
	}
}
