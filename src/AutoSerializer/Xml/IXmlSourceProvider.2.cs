using System.Collections.Generic;
using System.Xml;

namespace Com.SellaTo.Utils.AutoSerializer.Xml
{
	/// <summary>
	/// Provides the necessary abstractions to deserialize into something.
	/// Thought is, it could support deserializing a pulled up isstore control as well
	/// </summary>
	public interface IXmlSourceProvider
	{
		object XmlSource { get; }
		/// <summary>
		/// Gets the element name
		/// </summary>
		string ElementName { get; }
		/// <summary>
		/// Gets the attributes for an element
		/// </summary>
		Dictionary<string, string> Attributes { get; }
		/// <summary>
		/// Gets the class name that the item represents
		/// </summary>
		string ClassName { get; }
		/// <summary>
		/// Gets the handler name for this element
		/// </summary>
		string Handler { get; }
		/// <summary>
		/// Whether the current node is null or not.
		/// </summary>
		bool? IsNull { get; }
		/// <summary>
		/// Gets the child nodes
		/// </summary>
		IEnumerable<IXmlSourceProvider> GetChildren();
		/// <summary>
		/// Gets the text content - if the item is an attribute-only element, this returns null
		/// </summary>
		string TextContent { get; }
	}
}
