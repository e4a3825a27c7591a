using System;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;
using System.Xml.Serialization;
using Com.SellaTo.Utils;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers
{
	/// <summary>
	/// A serializer that will generically serialize a class. It can serialize the properties to attributes, elements,
	/// and child elements inside the target class element. 
	/// </summary>
	/// <remarks>
	/// <para>
	/// It can serialize attributes, elements, and child elements.
	/// </para>
	/// <para>
	/// <b>Attributes</b> are those decorated with the <see cref="AutoSerializeAsXmlAttributeAttribute"/> attribute. They
	/// are either of a primitive-serializable type (string, Enum, char, DateTime, or Type) or have a custom serializer that
	/// will serialize them to a string. Enum primitives will serialize to the Enum's full name. DateTime primitives are
	/// serialized to the Round-trip format (o) or "YYYY-MM-DDThh:mm:ss.sssZ". Type primitives are serialized to the
	/// assembly qualified name of the property option.
	/// </para>
	/// <para>
	/// <b>Elements</b> are those either decorated with the <see cref="AutoSerializeAsXmlElementAttribute"/> attribute or
	/// decorated with the <see cref="AutoSerializeAsXmlAttributeAttribute"/> attribute where an inner element is necessary
	/// (the property is not a type that can be serialized to a string).
	/// </para>
	/// <para>
	/// <b>Child</b> elements are serialized with an element/node name equal to the property name unless it is overridden
	/// with an <see cref="AutoSerializeAsXmlChildElementAttributeAttribute"/> attribute. They will be inside the element
	/// node of the class being serialized. The property type for child elements must be a type that can be serialized to
	/// an XmlNode. If the property value is null then the XmlNode representing that property value will not deserialize
	/// back to an object. The same is true if the type being deserialized does not have the attributes or properties
	/// necessary for a certain child property (it may get skipped during deserialization) and if the property type is a
	/// class, has an empty no-parameter constructor, and does not have the XmlNode/string from its property available
	/// from an XmlSourceProvider to instantiate an object from. The same is also true if the property is the type 
	/// <see cref="System.Nullable"/> and does not have a value available from its type element. If the source element is
	/// not available to fill in that property then its value will remain the default value (e.g. for the example of the
	/// Nullable type, it would remain null).
	/// </para>
	/// </remarks>
	public class DefaultSerializerHandler : AbstractAutoXmlSerializerHandler
	{
		#region AbstractAutoXmlSerializerHandler overrides
		public override bool IsHandledClassDefault
		{
			get { return false; }
		}

		public override Type[] HandledClasses
		{
			get { return new Type[] { typeof(object) }; }
		}

		/// <summary>
		/// Accepts every type, whatever HandledClasses lists.
		/// </summary>
		public override bool CanHandle(Type t)
		{
			return true;
		}

		/// <summary>
		/// This will inspect all parameters of the value to serialize and serialize them to decorated attributes or elements
		/// of the XmlNode that it returns with the root XML node name equal to the given nodeName parameter.
		/// </summary>
		/// <param name="ownerDocument"></param>
		/// <param name="nodeName"></param>
		/// <param name="property"></param>
		/// <param name="expectedType"></param>
		/// <param name="value"></param>
		/// <param name="options"></param>
		/// <returns></returns>
		public override XmlNode Serialize(
			XmlDocument ownerDocument,
			string nodeName,
			PropertyInfo property, 
			Type expectedType,
			object value, 
			SerializationOptions options
			)
		{
			// The element and its metadata are created before the null check, so a null value
			// still yields an empty element.
			XmlNode node = ownerDocument.CreateElement(nodeName);

			SetMetadata(node, property, expectedType, value, options);

			if (value == null)
			{
				return node;
			}

			Type valueType = value.GetType();


			// Only public properties are listed; fields and non-public properties are never
			// serialized.
			PropertyInfo[] properties = valueType.GetProperties();
			foreach (PropertyInfo pi in properties)
			{
				try
				{
					if (pi.GetIndexParameters().Length > 0)
					{ 
						// 	Note that GetValue throws TargetParameterCountException when called on indexing properties.
						// 	The default properties of objects are also indexing properties.
						continue;
					}
					object propvalue = pi.GetValue(value, null);
					// The runtime type is kept so a subclass value can pick its own handler below.
					Type propvaluetype = (propvalue == null) ? null : propvalue.GetType();
					if (Ignore(pi, propvalue))
					{
						continue;
					}

					string propNodeName = pi.Name;
					// First guess from the declared type; replaced below by a forced handler or by
					// the runtime type's handler.
					IAutoXmlSerializerHandler propSerializer = AutoXmlSerializer.GetBestSerializerHandler(pi.PropertyType);
					IAutoXmlSerializerHandler forceSerializer = null;
					string saveAttrName = null;
					bool serializeAttrAsElement = false;

					#region Handle Attribute Options
					// Order matters: the attribute branch takes propNodeName as set so far, so an
					// element rename read earlier also renames the attribute. A later attribute of
					// the same kind overwrites an earlier one.
					foreach (object attr in pi.GetCustomAttributes(true))
					{
						if (attr is AutoSerializeAsXmlElementAttribute)
						{
							AutoSerializeAsXmlElementAttribute elementAttr = (AutoSerializeAsXmlElementAttribute)attr;

							if (!string.IsNullOrEmpty(elementAttr.ElementName))
							{
								propNodeName = elementAttr.ElementName;
							}
						}
						else if (attr is AutoSerializeForceHandlerAttribute)
						{
							// A null result leaves the best-guess handler in place, since only a
							// non-null forceSerializer is used below.
							forceSerializer = AutoXmlSerializer.GetSerializerHandler(
								((AutoSerializeForceHandlerAttribute)attr).HandlerClassname);
						}
						else if (attr is AutoSerializeAsXmlAttributeAttribute)
						{
							saveAttrName = propNodeName;

							// if the attributeName was supplied, override this
							if (!string.IsNullOrEmpty(((AutoSerializeAsXmlAttributeAttribute)attr).AttributeName))
							{
								saveAttrName = ((AutoSerializeAsXmlAttributeAttribute)attr).AttributeName;
							}
						}
						else if (attr is AutoSerializeAsXmlChildElementAttributeAttribute)
						{
							// The value goes into an attribute of a child element named
							// propNodeName, not onto this node.
							saveAttrName =
								((AutoSerializeAsXmlChildElementAttributeAttribute)attr).AttributeName;
							serializeAttrAsElement = true;
						}
					}
					#endregion

					#region decide what type serializer to use, and serialize it
					{
						if (forceSerializer != null)
						{ // use forceSerializer if one was supplied, overrides a best-guess on Serializer
							propSerializer = forceSerializer;
						}
						else if ((propvaluetype != null) && (!propvaluetype.Equals(pi.PropertyType)))
						{ 
							// in this case, the serialize methods will assume the property value type is "pi.type"
							// so we need to get a better guess at the right serializer based on the property's value type
							propSerializer = AutoXmlSerializer.GetBestSerializerHandler(propvaluetype);
						}

						// is this serialized to attributes?
						if (!string.IsNullOrEmpty(saveAttrName)) 
						{
							// can't save multiple properties to the same attr
							if (!string.IsNullOrEmpty(GetAttrValue(node, saveAttrName)))
							{
								// A name counts as taken only when its current value is non-empty;
								// an earlier empty string does not block a second property.
								throw new AutoSerializerException(string.Format(
									"There are multiple properties serializing to the same attribute \"{0}\"", 
									saveAttrName));
							}


							// The attribute route uses the handler's string form, so that handler
							// must support Serialize(object).
							string propValueString = propSerializer.Serialize(propvalue);
							if (!serializeAttrAsElement)
							{
								SetAttr(node, saveAttrName, propValueString);
							}
							else
							{
								// add it as an element instead of an attribute
								XmlNode propNode = node.OwnerDocument.CreateElement(propNodeName);
								SetAttr(propNode, saveAttrName, propValueString);
								node.AppendChild(propNode);
							}
						}
						else
						{
							// The declared property type is passed as the expected type even when
							// the handler was chosen from the runtime type.
							XmlNode propNode = propSerializer.Serialize(ownerDocument, 
								propNodeName, pi, pi.PropertyType, propvalue, options);

							node.AppendChild(propNode);
						}
					}
					#endregion
				}
				catch 
				{
					// A failure on one property, including the duplicate-attribute exception
					// above, is swallowed unless ThrowUnexpectedExceptions; that property is left
					// out and the rest continue.
					if (options.ThrowUnexpectedExceptions)
					{
						throw;
					}
				}
			}

			return node;
		}

		/// <summary>
		/// This will create an object of the expected type and fill in its properties from the xml source.
		/// </summary>
		/// <param name="expectedType"></param>
		/// <param name="xmlSource">
		/// This contains all of the xml data it needs to deserialize 
		/// this object, stored in "CurrentObject" XmlDocument</param>
		/// <param name="options"></param>
		/// <returns></returns>
		public override object Deserialize(Type expectedType, IXmlSourceProvider xmlSource, 
			DeserializationOptions options)
		{
			Type type = null;
			// On false, null is returned before anything is instantiated.
			if (!DeserializeCheck(expectedType, xmlSource, options, out type))
			{
				return null;
			}


			try
			{
				// May use a constructor with parameters, filled with zero or null; see
				// TryToInstantiate.
				object newObj = TryToInstantiate(type);

				if (newObj == null)
				{
					if (options.ThrowTypeLoadExceptions)
					{
						throw new AutoSerializerException(string.Format("Unable to instantiate type \"{0}\"", type.FullName));
					}
					else
					{
						return null;
					}
				}

				#region populate lookups
				// parameters

				List<string> ignored = new List<string>();
				// Forced handlers keyed by property name.
				Dictionary<string, IAutoXmlSerializerHandler> forceSerializers = 
					new Dictionary<string, IAutoXmlSerializerHandler>();

				//         Keys = xml node/attribute name, Values = property
				Dictionary<string, PropertyInfo> attributeProperties = new Dictionary<string, PropertyInfo>();
				Dictionary<string, PropertyInfo> childProperties = new Dictionary<string, PropertyInfo>();

				//           Keys = property name, Values = attribute name
				Dictionary<string, string> childsAttributeProperties = new Dictionary<string, string>();

				// This pass only builds lookups from attributes; no property is set until the XML
				// is walked below.
				PropertyInfo[] properties = type.GetProperties();
				foreach (PropertyInfo pi in properties)
				{
					#region find attributes for "pi"
					bool ignore = false;
					string forceHandlerClassname = null;
					string attributeName = null;
					string childsAttributeName = null;
					string childName = null;

					foreach (object attr in pi.GetCustomAttributes(true))
					{
						if ((attr is AutoSerializeIgnoreAttribute) || (attr is XmlIgnoreAttribute))
						{
							ignore = true;
						} 
						else if (attr is AutoSerializeForceHandlerAttribute)
						{
							if (!string.IsNullOrEmpty(((AutoSerializeForceHandlerAttribute)attr).HandlerClassname))
							{
								forceHandlerClassname = ((AutoSerializeForceHandlerAttribute)attr).HandlerClassname;
							}
						} 
						else if (attr is AutoSerializeAsXmlAttributeAttribute)
						{
							AutoSerializeAsXmlAttributeAttribute attrAttr = (AutoSerializeAsXmlAttributeAttribute)attr;
							attributeName = 
								(!string.IsNullOrEmpty(attrAttr.AttributeName)) ? attrAttr.AttributeName : pi.Name;
						}
						else if (attr is AutoSerializeAsXmlElementAttribute)
						{
							AutoSerializeAsXmlElementAttribute elementAttr = (AutoSerializeAsXmlElementAttribute)attr;
							childName = (!string.IsNullOrEmpty(elementAttr.ElementName)) ? elementAttr.ElementName : pi.Name;
						} 
						else if (attr is AutoSerializeAsXmlChildElementAttributeAttribute)
						{
							AutoSerializeAsXmlChildElementAttributeAttribute childElemAttrAttr = 
								(AutoSerializeAsXmlChildElementAttributeAttribute)attr;

							childsAttributeName = childElemAttrAttr.AttributeName;
						}
					}
					#endregion

					// Read-only and ignored properties are only recorded by name; none of their
					// handlers or name mappings are registered.
					if (!pi.CanWrite || ignore)
					{
						ignored.Add(pi.Name);
					}
					else
					{
						if (!string.IsNullOrEmpty(forceHandlerClassname))
						{
							IAutoXmlSerializerHandler handler = 
								AutoXmlSerializer.GetSerializerHandler(forceHandlerClassname);

							// With the option off, a handler that cannot be loaded is dropped, and
							// the best-guess handler is used later.
							if (handler == null)
							{
								if (options.ThrowMissingHandlerExceptions)
								{
									throw new AutoSerializerException(
										string.Format("Unable to load handler \"{0}\"", forceHandlerClassname));
								}
							}
							else
							{
								forceSerializers[pi.Name] = handler;
							}
						}

						if (!string.IsNullOrEmpty(attributeName))
						{
							// Two properties mapped to the same XML name overwrite each other; the
							// last one read wins.
							attributeProperties[attributeName] = pi;
						}
						if (!string.IsNullOrEmpty(childsAttributeName))
						{
							childsAttributeProperties[pi.Name] = childsAttributeName;
						}
						if (!string.IsNullOrEmpty(childName))
						{
							childProperties[childName] = pi;
						}
					}
				}
				#endregion

				#region fill in attribute properties for the resulting object
				// parameters: xmlSource with attributes
				foreach (KeyValuePair<string, string> attr in xmlSource.Attributes)
				{
					// the property this attr is assigned to

					if (attributeProperties.ContainsKey(attr.Key) && !string.IsNullOrEmpty(attr.Value))
					{
						// Attributes with no mapped property, or with an empty value, are skipped,
						// so the property keeps what the constructor set.
						PropertyInfo pi = attributeProperties[attr.Key];
						Type propType = pi.PropertyType;
						IAutoXmlSerializerHandler serializer = null;

						if (forceSerializers.ContainsKey(pi.Name))
						{
							serializer = forceSerializers[pi.Name];
						}
						else
						{
							serializer = AutoXmlSerializer.GetBestSerializerHandler(propType);
						}

						// we know this property is either an Attribute or a Non-Serializable type
						object propvalue = serializer.Deserialize(propType, attr.Value, options);
						// A failure here is not caught per attribute; it reaches the outer catch
						// and discards the whole object.
						pi.SetValue(newObj, propvalue, null);
					}
				}
				#endregion

				#region fill in childProperties for resulting object
				foreach (IXmlSourceProvider child in xmlSource.GetChildren())
				{
					try
					{
						// Compared against property names, so an element is skipped when its name
						// equals an ignored property's name.
						if (ignored.Contains(child.ElementName))
						{
							continue;
						}

						string name = child.ElementName;
						// By default an element maps to the public property of the same name; an
						// explicit element name from the lookup takes priority.
						PropertyInfo pi = type.GetProperty(name);
						if (childProperties.ContainsKey(name))
						{
							pi = childProperties[name];
						}

						if (pi == null)
						{
							continue;
						}

						Type propType = pi.PropertyType;


						// Compares only the generic type's simple name, so Nullable<T> is
						// unwrapped to T for the type checks and handler choice below.
						if (propType.Name == typeof(Nullable<>).Name)
						{
							// nullable type
							propType = propType.GetGenericArguments()[0];
						}


						Type propSourceType = null;
						try
						{
							// A class name given in the source may pick a subtype; load failures
							// are ignored unless ThrowTypeLoadExceptions, and the declared type is
							// used.
							propSourceType = GetTypeFromClassname(child);
						}
						catch (Exception x)
						{
							if (options.ThrowTypeLoadExceptions)
							{
								throw new AutoSerializerException(
									string.Format("Exception trying to load type \"{0}\"", child.ClassName), x);
							}
						}
						if (propSourceType == null)
						{
							// none given in xml source, use expected type
							propSourceType = propType;
						}

						// A source type not assignable to the property is rejected here, before
						// any value is built for it.
						if ((propSourceType != propType) && (!propType.IsAssignableFrom(propSourceType)))
						{
							if (options.ThrowIncompatibleTypeExceptions)
							{
								throw new AutoSerializerException(string.Format(
									"Incompatible types, can't load {0} into {1} {2}", 
									propSourceType.FullName, propType.FullName, pi.Name));
							}
							else
							{
								continue;
							}
						}
						object propvalue = null; // defaults to null

						// IsNull is a nullable bool: only an explicit true leaves propvalue null;
						// unset or false deserializes the child.
						if ((child.IsNull == null) || (child.IsNull == false))
						{
							IAutoXmlSerializerHandler serializer = 
								AutoXmlSerializer.GetBestSerializerHandler(child,
								(forceSerializers.ContainsKey(pi.Name)) ? forceSerializers[pi.Name] : null, propSourceType);

							if (serializer == null)
							{
								if (options.ThrowMissingHandlerExceptions)
								{
									if (!string.IsNullOrEmpty(child.Handler))
									{
										throw new AutoSerializerException(string.Format(
											"Unable to load handler \"{0}\"", child.Handler));
									}
									else
									{
										throw new AutoSerializerException(String.Format(
											"Unable to determine handler for property \"{0}.{1}\"",
											type.FullName, pi.Name));
									}
								}
								else
								{
									continue;
								}
							}


							// If the property reads from a named child attribute and the child
							// carries it, only that attribute's string is deserialized; otherwise
							// the whole child element is.
							if (!childsAttributeProperties.ContainsKey(pi.Name) ||
							    !child.Attributes.ContainsKey(childsAttributeProperties[pi.Name]))
							{
								propvalue = serializer.Deserialize(propSourceType, child, options);
							}
							else
							{
								propvalue = serializer.Deserialize(propSourceType, 
									child.Attributes[childsAttributeProperties[pi.Name]], options);
							}
						}

						// A null is written as-is; for a non-nullable value-type property,
						// reflection stores the type's default.
						pi.SetValue(newObj, propvalue, null);
					}
					catch (AutoSerializerException)
					{
						// Rethrown so errors raised by the options checks are never swallowed by
						// the catch-all below.
						throw;
					}
					catch
					{
						// Any other failure skips only this child; the remaining children are
						// still read.
						if (options.ThrowUnexpectedExceptions)
						{
							throw;
						}
					}
				}

				#endregion

				return newObj;
			}
			catch (AutoSerializerException)
			{
				throw;
			}
			catch
			{
				// An unexpected failure outside the per-child handling discards the partly built
				// object and returns null.
				if (options.ThrowUnexpectedExceptions)
				{
					throw;
				}
			}

			return null;
		}
		#endregion

		#region Utility Methods

		/// <summary>
		/// This tries to create an instantiation of the requested type. First it looks for and tries to use a no-parameters
		/// constructor. If no such constructor exists it then looks for the constructor that the given type has with the
		/// least parameters and instantiates it with default parameters. Dfault parameters are zero, numberic-character(0),
		/// and null for their repsective type.
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		private static object TryToInstantiate(Type type)
		{
			if (type == null)
			{
				throw new ArgumentNullException("type");
			}

			// GetConstructor and GetConstructors see only public constructors, so a type with only
			// non-public ones yields null.
			ConstructorInfo con = 
				type.GetConstructor(new Type[] { }); // try to get a no-parms constructor
			if (con != null)
			{
				return con.Invoke(null);
			}
			else
			{
				ConstructorInfo[] cons = type.GetConstructors();
				if (cons.Length == 0)
				{
					return null;
				}
				else
				{
					// try to find the constructor with the least amount of parameters
					// - favor parameters of all primitive types because it is easy to predict what 
					// default values the equivalent of a no parameters constructor would set the members to
					con = cons[0];
					// A constructor replaces the current pick if it has fewer parameters, all
					// primitive, or the same count, all primitive, when the current pick is not.
					// E.g. of (string, int) and (int), (int) wins; a shorter constructor with a
					// non-primitive parameter never replaces cons[0].
					foreach (ConstructorInfo temp in cons)
					{
						if (((temp.GetParameters().Length == con.GetParameters().Length) && 
							!HasAllPrimitiveParameterTypes(con)) && HasAllPrimitiveParameterTypes(temp) || 
							((temp.GetParameters().Length < con.GetParameters().Length) &&
							HasAllPrimitiveParameterTypes(temp)))
						{
							con = temp;
						}
					}

					// figure out the default values for the parameters
					ParameterInfo[] parameters = con.GetParameters();
					object[] defaults = new object[parameters.Length];
					for (int i = 0; i < parameters.Length; i++)
					{
						// Other types, bool included, get null; Invoke passes a zero-initialized
						// value for a null value-type argument.
						if ((parameters[i].ParameterType == typeof(byte)) ||
							(parameters[i].ParameterType == typeof(sbyte)) || 
							(parameters[i].ParameterType == typeof(int)) ||
							(parameters[i].ParameterType == typeof(uint)) ||
							(parameters[i].ParameterType == typeof(short)) ||
							(parameters[i].ParameterType == typeof(ushort)) ||
							(parameters[i].ParameterType == typeof(long)) ||
							(parameters[i].ParameterType == typeof(ulong)) ||
							(parameters[i].ParameterType == typeof(float)) ||
							(parameters[i].ParameterType == typeof(double)) ||
							(parameters[i].ParameterType == typeof(decimal)))
						{
							// ChangeType gives 0 the parameter's exact type, since a boxed int
							// does not match, say, a long parameter.
							defaults[i] = Convert.ChangeType(0, parameters[i].ParameterType);
						}
						else if (parameters[i].ParameterType == typeof(char))
						{
							defaults[i] = (char)0;
						}
						else
						{
							defaults[i] = null;
						}
					}

					// invoke the constructor with the default parameter values that we just found
					return con.Invoke(defaults);
				}
			}
		}

	/// <summary>
	/// Indicates whether a constructor has all parameters of types for which it is easy to predict what
	/// their default values would be (if defaults were needed to be assigned.)
	/// </summary>
	/// <param name="con"></param>
	/// <returns></returns>
		private static bool HasAllPrimitiveParameterTypes(ConstructorInfo con)
		{
			foreach (ParameterInfo pi in con.GetParameters())
			{
				// IsPrimitive is false for decimal and string. A constructor with no parameters
				// counts as all-primitive.
				if (pi.ParameterType.IsPrimitive == false)
				{
					return false;
				}
			}
			return true;
		}
		#endregion
	}
}
