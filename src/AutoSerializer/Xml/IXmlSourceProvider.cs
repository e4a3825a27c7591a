using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Com.SellaTo.Utils.AutoSerializer.Xml
{
  /// <summary>
  /// Base class for source providers. ClassName, IsNull and Handler are read from Attributes once
  /// and cached, so later changes to the attributes are not seen.
  /// </summary>
  public abstract class AbstractXmlSourceProvider<XmlSourceType>: IXmlSourceProvider
  {
    /// <summary>
    /// A convenience property that returns the XmlSource converted to the child type.  This only works
    /// with generics because the actual property (XmlSource) must return an object.  The reference is
    /// still the same, but you don't need to keep casting the object to its proper child type to use it,
    /// and can instead refer to the <seealso cref="AbstractXmlSourceProvider.myXmlSource" />
    /// property.
    /// </summary>
    protected XmlSourceType myXmlSource { get { return (XmlSourceType) XmlSource; } }

    /// <summary>
    /// Set once by the subclass constructors. myXmlSource casts it to XmlSourceType on every
    /// access.
    /// </summary>
    public object XmlSource { get; protected set; }

    public abstract string ElementName { get; }

    /// <summary>
    /// Null here. Subclasses fill it lazily in their Attributes override, and ClassName, IsNull and
    /// Handler all depend on that override returning a dictionary.
    /// </summary>
    protected Dictionary<string, string> myAttributes = null;
    public virtual Dictionary<string, string> Attributes { get { return myAttributes; } }

    /// <summary>
    /// Do not access this.
    /// </summary>
    private bool m_RetrievedClassName = false;
    /// <summary>
    /// Do not access this.
    /// </summary>
    private string myClassName;
    public string ClassName
    {
      get
      {
        // The flag is needed because null is a valid cached result when the attribute is absent,
        // so myClassName alone cannot tell fetched from unfetched.
        if (!m_RetrievedClassName)
        {
          m_RetrievedClassName = true;
          myClassName = Attributes.ContainsKey(AutoXmlSerializer.XML.ATTR.CLASSNAME) ?
            Attributes[AutoXmlSerializer.XML.ATTR.CLASSNAME] : null
            ;
        }
        return myClassName;
      }
    }

    /// <summary>
    /// Do not access this.
    /// </summary>
    private bool m_RetrievedIsNull = false;
    /// <summary>
    /// Do not access this.
    /// </summary>
    private bool? myIsNull;
    public bool? IsNull
    {
      get
      {
        if (!m_RetrievedIsNull)
        {
          m_RetrievedIsNull = true;
          bool isNull;
          // Null when the attribute is missing or Bool_TryParse rejects its value. Only an
          // accepted value gives true or false.
          myIsNull =
            !Attributes.ContainsKey(AutoXmlSerializer.XML.ATTR.IS_NULL) ||
            !MyExtensions.Bool_TryParse(Attributes[AutoXmlSerializer.XML.ATTR.IS_NULL], out isNull)
              ? (bool?) null
              : isNull
              ;
        }
        return myIsNull;
      }
    }

    /// <summary>
    /// Do not access this.
    /// </summary>
    private bool m_RetrievedHandler = false;
    /// <summary>
    /// Do not access this.
    /// </summary>
    private string myHandler;
    public string Handler
    {
      get
      {
        if (!m_RetrievedHandler)
        {
          m_RetrievedHandler = true;
          myHandler = Attributes.ContainsKey(AutoXmlSerializer.XML.ATTR.HANDLER) ?
            Attributes[AutoXmlSerializer.XML.ATTR.HANDLER] : null
            ;
        }
        return myHandler;
      }
    }

    public abstract IEnumerable<IXmlSourceProvider> GetChildren();

    public abstract string TextContent { get; }
  }

  /// <summary>
  /// This is the class that abstracts away how we extract data from an <see cref="XmlNode"/>.
  /// This allows us to have <see cref="XmlNode">XmlNodes</see> and <see cref="XmlReader">XmlReaders</see>
  /// handled identically in <see cref="IAutoXmlSerializerHandler.Deserialize"/>, effectively supporting
  /// both input mechanisms simultaneously, and more importantly, transparently.
  /// Provides the necessary abstractions to deserialize into something.
  /// Thought is, it could support deserializing a pulled up isstore control as well
  /// </summary>
  public interface IXmlSourceProvider
  {
    /// <summary>
    /// The source of data for this source provider.  Outside of the
    /// core library (or manually with reflection, you should never need this.
    /// </summary>
    object XmlSource { get; }

    /// <summary>
    /// The name of the current document element
    /// </summary>
    string ElementName { get; }

    /// <summary>
    /// A dictionary of all the XML attributes found in the element, and the corresponding
    /// value of the attribute.
    /// </summary>
    Dictionary<string, string> Attributes { get; }

    /// <summary>
    /// The text visibly represented at the current position.
    /// This is NOT recursive.  That is, the inner text of all child elements
    /// will not be captured by this if only the attribute tag is found at the
    /// current position.
    /// </summary>
    string TextContent { get; }

    /// <summary>
    /// A convenience method that retrieves the className attribute of the current
    /// element.
    /// </summary>
    string ClassName { get; }

    /// <summary>
    /// A convenience method that retrieves the isNull attribute of the current element.
    /// IMPORTANT: This will be NULL if the attribute is not found.  Make sure you use
    /// this value accordingly (don't just cast it to a non-nullable boolean in pay day,
    /// because most likely this value will not always exist...
    /// </summary>
    bool? IsNull { get; }

    /// <summary>
    /// A convenience method that retrieves the <see cref="AutoXmlSerializer.XML.ATTR.HANDLER">handler attribute</see>
    /// of the current element.
    /// </summary>
    string Handler { get; }

    /// <summary>
    /// Both providers yield only element children, one provider per child element.
    /// </summary>
    IEnumerable<IXmlSourceProvider> GetChildren();
  }
}

namespace Com.SellaTo.Utils.AutoSerializer.Xml
{
  /// <summary>
  /// Wraps a DOM node. The node is not consumed, so properties can be read in any order and more
  /// than once.
  /// </summary>
  class XmlNodeXmlSourceProvider: AbstractXmlSourceProvider<XmlNode>
  {
    public XmlNodeXmlSourceProvider(XmlNode source)
    {
      if (source == null) { throw new ArgumentNullException("source"); }
      XmlSource = source;
    }

    public override string ElementName
    {
      get { return myXmlSource.Name; }
    }

    public override Dictionary<string, string> Attributes
    {
      get
      {
        if (myAttributes == null)
        {
          // Keys are the attributes' qualified names, including any prefix.
          myAttributes = new Dictionary<string, string>(myXmlSource.Attributes.Count);
          foreach (XmlAttribute attr in myXmlSource.Attributes)
          {
            myAttributes[attr.Name] = attr.Value;
          }
        }
        return myAttributes;
      }
    }

    public override IEnumerable<IXmlSourceProvider> GetChildren()
    {
      foreach (XmlNode childNode in myXmlSource.ChildNodes)
      {
        // Text, comment and whitespace nodes are skipped; only elements become children.
        if (childNode.NodeType == XmlNodeType.Element)
        {
          yield return new XmlNodeXmlSourceProvider(childNode);
        }
      }
    }

    public override string TextContent
    {
      // InnerText includes the text of all descendant elements.
      get { return myXmlSource.InnerText; }
    }
  }
}

namespace Com.SellaTo.Utils.AutoSerializer.Xml
{
  /// <summary>
  /// Wraps a forward-only XmlReader positioned on an element. Reading TextContent or the children
  /// moves the reader, which is why ElementName and Attributes are cached on first read.
  /// </summary>
  class XmlReaderXmlSourceProvider: AbstractXmlSourceProvider<XmlReader>
  {
    public XmlReaderXmlSourceProvider(XmlReader source)
    {
      if (source == null) { throw new ArgumentNullException("source"); }
      XmlSource = source;
    }

    private bool m_RetrievedElementName = false;
    private string myElementName;
    public override string ElementName
    {
      get
      {
        if (!m_RetrievedElementName)
        {
          m_RetrievedElementName = true;
          // Cached because later reads move the reader off this element, after which Name would
          // describe a different node.
          myElementName = myXmlSource.Name;
        }
        return myElementName;
      }
    }

    public override Dictionary<string, string> Attributes
    {
      get
      {
        if (myAttributes == null)
        {
          myAttributes = new Dictionary<string, string>();
          // Reading attributes moves the reader onto attribute nodes. MoveToElement puts it back
          // on the element so later calls start from the element again.
          if (myXmlSource.MoveToFirstAttribute())
          {
            do
            {
              myAttributes[myXmlSource.Name] = myXmlSource.Value;
            }
            while (myXmlSource.MoveToNextAttribute());
            myXmlSource.MoveToElement();
          }
        }
        return myAttributes;
      }
    }

    public override IEnumerable<IXmlSourceProvider> GetChildren()
    {
      // ReadSubtree limits reading to this element. Disposing it leaves the outer reader on this
      // element's end tag.
      using (XmlReader xr = myXmlSource.ReadSubtree())
      {
        // The first Read lands on the element itself, which is skipped.
        xr.Read();
        while (xr.Read())
        {
          if (xr.NodeType == XmlNodeType.Element)
          {
            // Every yielded provider shares xr with this loop. Each child must be used before the
            // iteration continues, and anything the child reads moves xr forward.
            yield return new XmlReaderXmlSourceProvider(xr);
          }
        }
      }
    }

    /// <summary>
    /// Do not access this.
    /// </summary>
    private bool m_RetrievedTextContent = false;
    /// <summary>
    /// Do not access this.
    /// </summary>
    private string myTextContent;
    public override string TextContent
    {
      get 
      {
        // Read advances the reader, so the text is read once and cached.
        if (!m_RetrievedTextContent)
        {
          m_RetrievedTextContent = true;
          // An empty element such as <a/> has no content node to read, so its text is null.
          if (myXmlSource.IsEmptyElement)
          {
            myTextContent = null;
          }
          else if (myXmlSource.Read())
          {
            // Only the first node after the start tag is examined. Content that starts with an
            // element, a comment or CDATA leaves the text null.
            if (myXmlSource.NodeType == XmlNodeType.Text)
            {
              myTextContent = myXmlSource.Value;
            }
            else if (myXmlSource.NodeType == XmlNodeType.EndElement)
            {
              // <a></a> yields String.Empty, which is distinct from the null given for <a/>.
              myTextContent = String.Empty;
            }
          }
        }
        return myTextContent;
      }
    }
  }
}
