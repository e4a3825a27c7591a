using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using Com.SellaTo.Utils.Mobile;

namespace Com.SellaTo.Utils.AutoSerializer.Xml {
    /// <summary>
    /// Provides AutoSerialization utilities
    /// </summary>
    [DebuggerDisplay("Classname: {GetType().Name}")]
    public sealed class AutoXmlSerializer {
        #region Static fields and properties

        /// <summary>
        /// Static field initializers run before this body, so the handler dictionaries already
        /// exist here. Only the search list has to be created before ResetSerializerHandlers clears
        /// it.
        /// </summary>
        static AutoXmlSerializer() {
            mySearchAssemblyNames = new List<string>();

            ResetSerializerHandlers();
        }

        /// <summary>
        /// Resets serialization handlers so that they no longer contain any user-added handlers.
        /// </summary>
        public static void ResetSerializerHandlers() {
            // Clearing all three collections drops every user-added handler, alias and search
            // assembly. After this, handlers come only from the assemblies scanned below.
            mySearchAssemblyNames.Clear();
            mySerializers.Clear();
            mySerializersByClassname.Clear();

            // Duplicates are ignored by AddSearchAssembly, so the executing, calling and entry
            // assemblies may coincide. When this runs from the static constructor, the calling
            // assembly is this one.
            AddSearchAssembly(Assembly.GetExecutingAssembly());
            AddSearchAssembly(Assembly.GetCallingAssembly());
            AddSearchAssembly(MobileUtils.GetEntryAssembly());
            // The index loop rereads Count on every pass because scanning can append to this list
            // while it runs. AddSerializerHandler adds the assemblies of each default handler's
            // handled classes, and those appended assemblies are then scanned too. A foreach here
            // would throw once the list changed.
            for (int i = 0; i < mySearchAssemblyNames.Count; i++) {
                string asmName = mySearchAssemblyNames[i];
                // Entries may be file paths added through AddSearchAssembly(string) or assembly
                // display names. An existing file is loaded from its path; anything else is loaded
                // by name.
                Assembly asm = (File.Exists(asmName) ? Assembly.LoadFrom(asmName) : Assembly.Load(asmName));
                AddAllSerializerHandlersFrom(asm);
            }
            // These are added only after the scan loop, so they are never scanned for handlers.
            // They stay in the list for type lookup in GetTypeFromClassnameAuto.
            AddSearchAssembly(typeof (Regex).Assembly);
            AddSearchAssembly(typeof (System.Drawing.Point).Assembly);
            AddSearchAssembly(typeof (XmlDocument).Assembly);
        }

        /// <summary>
        /// checkedAssemblies stops one call from scanning the same assembly twice. An assembly
        /// whose GetTypes throws yields no handlers at all. An error creating one handler only
        /// skips that handler. Either way the scan goes on without reporting anything.
        /// </summary>
        private static void AddAllSerializerHandlersFromHelper(Assembly asm, List<string> checkedAssemblies) {
            if (asm == null) {
                throw new ArgumentNullException("asm");
            }
            if (checkedAssemblies.Contains(asm.FullName)) {
                return;
            }
            checkedAssemblies.Add(asm.FullName);
            // mscorlib, System and every System.* assembly are never scanned for handlers.
            if (asm.FullName.StartsWith("mscorlib, ") ||
                asm.FullName.StartsWith("System, ") ||
                 asm.FullName.StartsWith("System.")) {
                return;
            }

            try {
                foreach (Type type in asm.GetTypes()) {
                    if (type.IsClass && !type.IsAbstract && !type.IsInterface && typeof(IAutoXmlSerializerHandler).IsAssignableFrom(type)) {
                        try {
                            // This overload lets the handler's own IsHandledClassDefault decide
                            // whether it becomes the default for its classes.
                            AddSerializerHandler(type);
                        } catch(Exception) {
                        }
                    }
                }
            } catch(Exception) {
            }
        }

        /// <summary>
        /// System-wide default <see cref="SerializationOptions"/> to use when serializing. If no options object is specified when serializing, this will be used.
        /// By default, this is <see cref="SerializationOptions.Default"/> which uses minimal storage.
        /// You should never modify this object directly, but instead change this property. You are free to modify the value copied out of the property this way.
        /// </summary>
        public static SerializationOptions DefaultSerializationOptions {
            // Both the getter and the setter clone, so no caller holds the stored instance. Null
            // is allowed and is kept as null.
            get { return myDefaultSerializationOptions == null ? null : (SerializationOptions)myDefaultSerializationOptions.Clone(); }
            set { myDefaultSerializationOptions = (value == null ? null : (SerializationOptions)value.Clone()); }
        }
        /// <summary>
        /// System-wide default <see cref="DeserializationOptions"/> to use when deserializing. If no options object is specified when deserializing, this will be used.
        /// By default, this is <see cref="DeserializationOptions.Default"/>.
        /// You should never modify this object directly, but instead change this property. You are free to modify the value copied out of the property this way.
        /// </summary>
        public static DeserializationOptions DefaultDeserializationOptions {
            get { return myDefaultDeserializationOptions == null ? null : (DeserializationOptions) myDefaultDeserializationOptions.Clone(); }
            set { myDefaultDeserializationOptions = (value == null ? null : (DeserializationOptions)value.Clone()); }
        }

        /// <summary>
        /// Pre-built <see cref="SerializationOptions"/> which will result in maximally-verbose serialized output.
        /// Essentially all the following are set to true: <see cref="SerializationOptions.WriteNulls"/>, '<see cref="SerializationOptions.WriteAllMetadata"/>, '<see cref="SerializationOptions.WriteOptionalMetadata"/>
        /// </summary>
        public static SerializationOptions DebugSerializationOptions {
            get { return SerializationOptions.Debug; }
        }
        /// <summary>
        /// Pre-built <see cref="DeserializationOptions"/> which will result in detailed error messages and verbose deserialization output.
        /// Essentially all the following are set to true: <see cref="DeserializationOptions.OverwriteOriginalValues"/>, '<see cref="DeserializationOptions.ThrowIncompatibleTypeExceptions"/>, '<see cref="DeserializationOptions.ThrowMissingPropertyExceptions"/>, '<see cref="DeserializationOptions.ThrowUnexpectedExceptions"/>
        /// </summary>
        public static DeserializationOptions DebugDeserializationOptions {
            get { return DeserializationOptions.Debug; }
        }
        #endregion
        #region Static private members

        /// <summary>
        /// Keys are handled types or generic type definitions, and each maps to the current default
        /// handler for that type.
        /// </summary>
        private static Dictionary<Type, IAutoXmlSerializerHandler> mySerializers = new Dictionary<Type, IAutoXmlSerializerHandler>();
        /// <summary>
        /// Keys are handler assembly-qualified names, plus any other names cached as aliases by
        /// GetSerializerHandler(string). Each handler class has one shared instance.
        /// </summary>
        private static Dictionary<string, IAutoXmlSerializerHandler> mySerializersByClassname = new Dictionary<string, IAutoXmlSerializerHandler>();
        private static List<string> mySearchAssemblyNames;
        private static IAutoXmlSerializerHandler defaultSerializer = new Handlers.DefaultSerializerHandler();
        private static SerializationOptions myDefaultSerializationOptions = SerializationOptions.Default;
        private static DeserializationOptions myDefaultDeserializationOptions = DeserializationOptions.Default;
        private static TypeCache myTypeCache = new TypeCache(48);

        /// <summary>
        /// Keys are the part of a classname before its first comma, as matched in
        /// GetTypeFromClassnameAuto.
        /// </summary>
        private static readonly Dictionary<string, string> s_RemappedClassnames = new Dictionary<string, string>();

        #endregion

        #region XML Names

        /// <summary>
        /// Container class to hold XML names
        /// </summary>
        public class XML {
            /// <summary>
            /// Container class to hold XML attribute names
            /// </summary>
            public class ATTR {
                /// <summary>
                /// The full classname of the serialized element; used for type identification during deserialization.
                /// </summary>
                public const string CLASSNAME = "className";
                /// <summary>
                /// Whether a particular element is null; used during deserialization. If present and the value is "true", deserializers will return null/Nothing (depending on the language) immediately and not perform further deserialization on the element.
                /// </summary>
                public const string IS_NULL = "isNull";
                /// <summary>
                /// The full classname of the serialization class used to serialize a particular piece of XML. This overrides anything found by <see cref="AutoXmlSerializer.GetBestSerializerHandler(System.Type)"/>, but only for the occurrence of XML with the "handler" attribute.
                /// </summary>
                public const string HANDLER = "handler";
            }
        }
        #endregion

        /// <summary>
        /// Every member is static, so no instance is ever created.
        /// </summary>
        private AutoXmlSerializer() {
        }

        #region Public/external access methods
        /// <summary>
        /// Adds an assembly to the list of assemblies which are checked for serialization handlers.
        /// </summary>
        /// <param name="asm">The assembly name or filename to add</param>
        public static void AddSearchAssembly(string asm) {
            // An empty string is rejected the same way as null. Matching is exact and
            // case-sensitive. A name added after ResetSerializerHandlers is not scanned for
            // handlers until the next reset, but it is used for type lookup straight away.
            if (string.IsNullOrEmpty(asm)) {
                throw new ArgumentNullException("asm");
            }
            if (!mySearchAssemblyNames.Contains(asm)) {
                mySearchAssemblyNames.Add(asm);
            }
        }
        /// <summary>
        /// Adds an assembly to the list of assemblies which are checked for serialization handlers.
        /// </summary>
        /// <param name="dll">The assembly to add</param>
        public static void AddSearchAssembly(Assembly dll) {
            if (dll == null) {
                throw new ArgumentNullException("dll");
            }
            // The entry is stored as FullName, so an assembly and its display-name string count as
            // the same entry.
            if (!mySearchAssemblyNames.Contains(dll.FullName)) {
                mySearchAssemblyNames.Add(dll.FullName);
            }
        }
        /// <summary>
        /// Adds the containing assembly of the specified type to the list of assemblies which are checked for serialization handlers.
        /// </summary>
        /// <param name="type">Determines which assembly should be searched</param>
        public static void AddSearchAssembly(Type type) {
            if(type == null) {
                throw new ArgumentNullException("type");
            }
            AddSearchAssembly(type.Assembly);
        }
        /// <summary>
        /// Removes an assembly to the list of assemblies which are checked for serialization handlers.
        /// </summary>
        /// <param name="dll">The assembly to remove</param>
        public static void RemoveSearchAssembly(Assembly dll) {
            if (dll == null) {
                throw new ArgumentNullException("dll");
            }
            // Only the search list changes. Handlers already registered from this assembly stay
            // registered, and ResetSerializerHandlers adds the executing, calling and entry
            // assemblies back.
            if (mySearchAssemblyNames.Contains(dll.FullName)) {
                mySearchAssemblyNames.Remove(dll.FullName);
            }
        }

        /// <summary>
        /// Remaps a classname/type found in serialized XML. The part of a classname before its first comma is matched against <paramref name="originalClassname"/>.
        /// </summary>
        /// <param name="originalClassname">Original type/classname to search for</param>
        /// <param name="updatedClassname">Replacement type/classname that will be used when the original type/classname is found in the XML being deserialized</param>
        public static void RemapClassname(string originalClassname, string updatedClassname) {
            // A second call with the same original name replaces the earlier mapping.
            s_RemappedClassnames[originalClassname] = updatedClassname;
        }

        /// <summary>
        /// Scans an assembly for serialization handler classes and adds an instance of any found to the list of serializer handlers to use for serialization.
        /// </summary>
        /// <param name="asm">Any assembly - serialization handlers in this assembly will be automatically added to the list of available serializers</param>
        public static void AddAllSerializerHandlersFrom(Assembly asm) {
            // Each call starts with a fresh checked list, so repeated calls rescan the assembly.
            // Handlers found again are not duplicated, because AddSerializerHandler(Type) returns
            // the instance it already holds.
            AddAllSerializerHandlersFromHelper(asm, new List<string>());
        }
        /// <summary>
        /// Adds a serializer handler to the list of serializer handlers to use for serialization
        /// </summary>
        /// <param name="handlerType">Serializer handler to add - must implement <see cref="IAutoXmlSerializerHandler"/> and must not be abstract</param>
        /// <returns>The handler added</returns>
        public static IAutoXmlSerializerHandler AddSerializerHandler(Type handlerType) {
            if (handlerType == null) {
                throw new ArgumentNullException("handlerType");
            }
            if (handlerType.IsAbstract || !typeof(IAutoXmlSerializerHandler).IsAssignableFrom(handlerType)) {
                throw new ArgumentException(string.Format("Class \"{0}\" is not a serializer handler", handlerType.AssemblyQualifiedName), "handlerType");
            }
            // A handler class that is already registered returns its existing instance. This
            // overload then leaves the default mappings as they are.
            if (mySerializersByClassname.ContainsKey(handlerType.AssemblyQualifiedName)) {
                return mySerializersByClassname[handlerType.AssemblyQualifiedName];
            }

            // Activator.CreateInstance needs a public parameterless constructor and throws
            // otherwise.
            IAutoXmlSerializerHandler handler = (IAutoXmlSerializerHandler)Activator.CreateInstance(handlerType);
            if (handler == null) {
                throw new AutoSerializerException(string.Format("Could not instantiate handler class \"{0}\"", handlerType.AssemblyQualifiedName));                
            }
            AddSerializerHandler(handler, handler.IsHandledClassDefault);
            return handler;
        }
        /// <summary>
        /// Adds a serializer handler to the list of serializer handlers to use for serialization
        /// </summary>
        /// <param name="handlerType">Serializer handler to add - must implement <see cref="IAutoXmlSerializerHandler"/> and must not be abstract</param>
        /// <param name="setAsDefaultForHandledTypes">Whether the added serializer should be used for all classes it handles by default.
        /// If true, this will override any existing serializer handlers until another handler explicitly sets itself as the default for a given class.
        /// If false, you will need to specify this serializer handler as the preferred one to use for each base class you want it to handle.</param>
        /// <returns>The handler added</returns>
        public static IAutoXmlSerializerHandler AddSerializerHandler(Type handlerType, bool setAsDefaultForHandledTypes) {
            if (handlerType == null) {
                throw new ArgumentNullException("handlerType");
            }
            if (handlerType.IsAbstract || !typeof(IAutoXmlSerializerHandler).IsAssignableFrom(handlerType)) {
                throw new ArgumentException(string.Format("Class \"{0}\" is not a serializer handler", handlerType.AssemblyQualifiedName), "handlerType");
            }
            if (mySerializersByClassname.ContainsKey(handlerType.AssemblyQualifiedName)) {
                // The existing instance is registered again with the given flag. Passing true
                // promotes a handler that was added as non-default; passing false only rewrites
                // its classname entry.
                AddSerializerHandler(mySerializersByClassname[handlerType.AssemblyQualifiedName], setAsDefaultForHandledTypes);
                return mySerializersByClassname[handlerType.AssemblyQualifiedName];
            }

            IAutoXmlSerializerHandler handler = (IAutoXmlSerializerHandler)Activator.CreateInstance(handlerType);
            if (handler == null) {
                throw new AutoSerializerException(string.Format("Could not instantiate handler class \"{0}\"", handlerType.AssemblyQualifiedName));
            }
            AddSerializerHandler(handler, setAsDefaultForHandledTypes);
            return handler;
        }
        /// <summary>
        /// Adds a serializer handler to the list of serializer handlers to use for serialization
        /// </summary>
        /// <param name="handler">Serializer handler to add - must implement <see cref="IAutoXmlSerializerHandler"/> and must not be abstract</param>
        public static void AddSerializerHandler(IAutoXmlSerializerHandler handler) {
            if(handler == null) {
                throw new ArgumentNullException("handler");
            }
            AddSerializerHandler(handler, handler.IsHandledClassDefault);
        }
        /// <summary>
        /// Adds a serializer handler to the list of serializer handlers to use for serialization
        /// </summary>
        /// <param name="handler">Serializer handler to add - must implement <see cref="IAutoXmlSerializerHandler"/> and must not be abstract</param>
        /// <param name="setAsDefaultForHandledTypes">Whether the added serializer should be used for all classes it handles by default.
        /// If true, this will override any existing serializer handlers until another handler explicitly sets itself as the default for a given class.
        /// If false, you will need to specify this serializer handler as the preferred one to use for each base class you want it to handle.</param>
        public static void AddSerializerHandler(IAutoXmlSerializerHandler handler, bool setAsDefaultForHandledTypes) {
            // Each handled class is mapped to this handler, replacing any earlier one, so the last
            // handler registered as default wins. The class's assembly joins the search list so
            // that type names from it can be resolved.
            if (setAsDefaultForHandledTypes) {
                foreach (Type classType in handler.HandledClasses) {
                    Assembly asm = classType.Assembly;
                    if (asm != null) {
                        AddSearchAssembly(asm);
                    }

                    mySerializers[classType] = handler;
                }
            }
            // The handler is recorded by classname even when it is not a default, so the XML
            // handler attribute can still select it by name.
            mySerializersByClassname[handler.GetType().AssemblyQualifiedName] = handler;
        }
        /// <summary>
        /// Gets a serializer handler by its classname
        /// </summary>
        /// <param name="handlerClassname">Classname of the serializer handler class to get</param>
        /// <returns>The requested serializer handler, or null if the specified classname was not found</returns>
        public static IAutoXmlSerializerHandler GetSerializerHandler(string handlerClassname) {
            // Lookup is by the exact string given. When that string differs from the
            // assembly-qualified name, it is cached as an alias below so later calls skip type
            // resolution. Unresolved or non-handler names return null and cache nothing.
            if (string.IsNullOrEmpty(handlerClassname)) {
                throw new ArgumentNullException("handlerClassname");
            }
            if (!mySerializersByClassname.ContainsKey(handlerClassname)) {
                Type handlerType = GetTypeFromClassnameAuto(handlerClassname);
                if (handlerType == null) {
                    return null;
                }
                if (handlerType.IsAbstract || !typeof(IAutoXmlSerializerHandler).IsAssignableFrom(handlerType)) {
                    return null;
                }
                if (!mySerializersByClassname.ContainsKey(handlerType.AssemblyQualifiedName)) {
                    // A handler reached by name is registered as non-default, so naming it in XML
                    // never changes the default handler for any type.
                    AddSerializerHandler(handlerType, false);
                }
                if (handlerType.AssemblyQualifiedName != handlerClassname) {
                    mySerializersByClassname[handlerClassname] = mySerializersByClassname[handlerType.AssemblyQualifiedName];
                }
            }
            return mySerializersByClassname[handlerClassname];
        }
        /// <summary>
        /// Gets a serializer handler by its handler class <see cref="Type"/>
        /// </summary>
        /// <param name="handlerType">The <see cref="Type"/> of the serializer handler class to get</param>
        /// <returns>The requested serializer handler, or null if the specified class <see cref="Type"/> was not found</returns>
        public static IAutoXmlSerializerHandler GetSerializerHandler(Type handlerType) {
            if (handlerType == null) {
                throw new ArgumentNullException("handlerType");
            }
            if (!mySerializersByClassname.ContainsKey(handlerType.AssemblyQualifiedName)) {
                // Unlike the string overload, a type that is not a concrete handler throws
                // ArgumentException here instead of returning null.
                return AddSerializerHandler(handlerType, false);
            }
            return mySerializersByClassname[handlerType.AssemblyQualifiedName];
        }

        /// <summary>
        /// Gets the specific serializer handler to use given the specified hints
        /// </summary>
        /// <param name="xmlSource"><see cref="IXmlSourceProvider"/> holding the serialized XML to use</param>
        /// <param name="forcedHandler">Serializer handler to force use of; or null to automatically determine the handler to use</param>
        /// <param name="propertyType"><see cref="Type"/> of the class to serialize, used only if the expected classname cannot be determined automatically</param>
        /// <returns>The serializer to use</returns>
        public static IAutoXmlSerializerHandler GetBestSerializerHandler(IXmlSourceProvider xmlSource, IAutoXmlSerializerHandler forcedHandler, Type propertyType) {
            // Precedence: the XML handler attribute, then forcedHandler, then the XML className,
            // then propertyType, then the default serializer. A handler named in the XML therefore
            // beats a forced handler.
            if(xmlSource == null) {
                throw new ArgumentNullException("xmlSource");
            }
            if(!string.IsNullOrEmpty(xmlSource.Handler)) {
                string handlerName = xmlSource.Handler;
                // Handler names under this namespace prefix are rewritten to the matching class,
                // namespace and assembly of this library so that they resolve here.
                if (handlerName.StartsWith("Com.Lorravo.Utils.AutoSerializer.Handlers.")) {
                    handlerName = handlerName.Replace("Com.Lorravo.Utils.AutoSerializer.Handlers.", "Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.");
                    handlerName = handlerName.Replace(", DlipsUtils, Version=6.4.4.0, Culture=neutral, PublicKeyToken=null", ", Com.SellaTo.Utils.AutoSerializer, Version=1.0.0.0, Culture=neutral, PublicKeyToken=ebc16fe7ba6a0d67");
                } else if (handlerName.StartsWith("Com.Lorravo.TranslatorWorkbench.Helpers.AutoSerializerHandlers+")) {
                    // Names with this nested-class prefix are pointed at the nested class whose
                    // name ends in Serializer2Handler.
                    handlerName = handlerName.Replace("SerializerHandler, ", "Serializer2Handler, ");
                }

                // This returns null when the name cannot be resolved to a concrete handler;
                // _Deserialize turns that null into an AutoSerializerException.
                return GetSerializerHandler(handlerName);
            }
            if(forcedHandler != null) {
                return forcedHandler;
            }
            if (!string.IsNullOrEmpty(xmlSource.ClassName)) {
                // If the className cannot be resolved, type is null and the default serializer is
                // used; propertyType is not consulted in that case.
                Type type = GetTypeFromClassnameAuto(xmlSource.ClassName);
                return GetBestSerializerHandler(type);
            }
            if(propertyType != null) {
                return GetBestSerializerHandler(propertyType);
            }
            return defaultSerializer;
        }
        /// <summary>
        /// Gets the serializer handler to use for a provided object to serialize
        /// </summary>
        /// <param name="obj">Object to determine the serialized handler to use for</param>
        /// <returns>The serializer to use</returns>
        public static IAutoXmlSerializerHandler GetBestSerializerHandler(object obj) {
            if (obj == null) {
                throw new ArgumentNullException("obj");
            }
            return GetBestSerializerHandler(obj.GetType());
        }

        /// <summary>
        /// Gets the serializer handler to use for an object specified by its <see cref="Type.FullName">Type name</see>
        /// </summary>
        /// <param name="className"><see cref="Type.FullName">Type name</see> of the type to determine the serialized handler to use for</param>
        /// <returns>The serializer to use</returns>
        public static IAutoXmlSerializerHandler GetBestSerializerHandler(string className) {
            if(string.IsNullOrEmpty(className)) {
                throw new ArgumentNullException("className");
            }
            // A classname that cannot be resolved gives the default serializer, not an exception.
            return GetBestSerializerHandler(GetTypeFromClassnameAuto(className));
        }

        /// <summary>
        /// Gets the serializer handler to use for an object of specific type
        /// </summary>
        /// <param name="t"><see cref="Type"/> of the class to determine the serialized handler to use for</param>
        /// <returns>The serializer to use</returns>
        public static IAutoXmlSerializerHandler GetBestSerializerHandler(Type t) {
            // Search order at each level: the exact type, then its generic definition, then the
            // base type. A handler registered for List<> therefore covers List<int>. An enum
            // reaches the handler registered for System.Enum through its base type. Interfaces are
            // never consulted, and a null type goes straight to the default serializer.
            while (t != null) {
                if (mySerializers.ContainsKey(t)) {
                    return mySerializers[t];
                }
                if(t.IsGenericType) {
                    Type genericType = t.GetGenericTypeDefinition();
                    if (mySerializers.ContainsKey(genericType)) {
                        return mySerializers[genericType];
                    }
                }
                t = t.BaseType;
                
                // Stop once the base type is Object (compared by name) and fall back to the default serializer
                if(t != null && t.FullName == typeof(object).FullName) {
                    break;
                }
            }
            return defaultSerializer;
        }
        #endregion

        #region Serialization
        /// <summary>
        /// Serializes the provided object into XML using the default options, returning a new <see cref="XmlDocument"/>.
        /// The root node will be a node with the same name as the class of the provided object.
        /// </summary>
        /// <param name="o">Object to serialize</param>
        /// <returns>Serialization result</returns>
        public static XmlDocument Serialize(object o) {
            // The stored default instance is passed as-is, not a clone as the public getter would
            // return.
            return Serialize(o, myDefaultSerializationOptions);
        }
        /// <summary>
        /// Serializes the provided object into XML using the provided options, returning a new <see cref="XmlDocument"/>.
        /// The root node will be a node with the same name as the class of the provided object.
        /// </summary>
        /// <param name="o">Object to serialize</param>
        /// <param name="options">Options on how to serialize</param>
        /// <returns>Serialization result</returns>
        public static XmlDocument Serialize(object o, SerializationOptions options) {
            // Null gives an empty document with no root element.
            if (o == null) {
                return new XmlDocument();
            }
            // Worked example: List<int> has the Name "List`1", which becomes "List_1", and int[]
            // has "Int32[]", which becomes "Int32__". Type.Name has no namespace, so the root name
            // does not identify the type.
            string xmlNameStr = o.GetType().Name;
            // Replace `, [, ], \ and space characters with _
            xmlNameStr = xmlNameStr.Replace("`", "_");
            xmlNameStr = xmlNameStr.Replace("[", "_");
            xmlNameStr = xmlNameStr.Replace("]", "_");
            xmlNameStr = xmlNameStr.Replace(@"\", "_");
            xmlNameStr = xmlNameStr.Replace(" ", "_");
            return Serialize(o, xmlNameStr, options);
        }
        /// <summary>
        /// Serializes the provided object into XML using the default options, returning a new <see cref="XmlDocument"/>.
        /// </summary>
        /// <param name="o">Object to serialize</param>
        /// <param name="rootNodeName">Name of the root XML node</param>
        /// <returns>Serialization result</returns>
        public static XmlDocument Serialize(object o, string rootNodeName) {
            return Serialize(o, rootNodeName, myDefaultSerializationOptions);
        }
        /// <summary>
        /// Serializes the provided object into XML using the provided options, returning a new <see cref="XmlDocument"/>.
        /// </summary>
        /// <param name="o">Object to serialize</param>
        /// <param name="rootNodeName">Name of the root XML node</param>
        /// <param name="options">Options on how to serialize</param>
        /// <returns>Serialization result</returns>
        public static XmlDocument Serialize(object o, string rootNodeName, SerializationOptions options) {
            XmlDocument xd = new XmlDocument();
            if (o == null) {
                return xd;
            }

            Type type = o.GetType();
            try {
                IAutoXmlSerializerHandler handler = GetBestSerializerHandler(o);
                if (handler == null) {
                    throw new AutoSerializerException(string.Format("Could not find a serialization handler for class \"{0}\"", type.AssemblyQualifiedName));
                }
                xd.AppendChild(handler.Serialize(xd, rootNodeName, null, null, o, options));
                // In Minimal mode the root's classname is written after the handler has run.
                // Deserialize(XmlDocument) needs that classname to pick a type when none is given.
                // LastChild is the root element appended just above.
                if(options.Mode == SerializationMode.Minimal) {
                    ((AbstractAutoXmlSerializerHandler) defaultSerializer).SetMetadataClassName(xd.LastChild, type);
                }
                return xd;
            } catch (AutoSerializerException) {
                throw;
            } catch (Exception) {
                if(options.ThrowUnexpectedExceptions) {
                    throw;
                }
                return null;
            }
        }
        #endregion

        #region Deserialization
        /// <summary>
        /// Deserialize the provided serialized XML with the provided options.
        /// Assumes the top-level node class type is the class to deserialize into and that the root XML node is a valid/supported serialized output.
        /// </summary>
        /// <param name="xmlStr">Serialized XML</param>
        /// <returns>An object representing the provided XML</returns>
        public static object Deserialize(string xmlStr) {
            return Deserialize(xmlStr, myDefaultDeserializationOptions);
        }
        /// <summary>
        /// Deserialize the provided serialized XML with the provided options.
        /// Assumes the top-level node class type is the class to deserialize into and that the root XML node is a valid/supported serialized output.
        /// </summary>
        /// <param name="xmlStr">Serialized XML</param>
        /// <param name="options">Options on how to deserialize</param>
        /// <returns>An object representing the provided XML</returns>
        public static object Deserialize(string xmlStr, DeserializationOptions options) {
            if (string.IsNullOrEmpty(xmlStr)) {
                throw new ArgumentNullException("xmlStr");
            }
            XmlDocument xd = new XmlDocument();
            // With no resolver, DTDs and external entities named in the input are not fetched.
            xd.XmlResolver = null;
            xd.LoadXml(xmlStr);
            return Deserialize(xd, options);
        }
        /// <summary>
        /// Convenience method for Deserializing with the provided options into the specified class.
        /// </summary>
        /// <typeparam name="ObjType">Class to deserialize into</typeparam>
        /// <param name="xmlStr">Serialized XML</param>
        /// <returns>An object of class <typeparamref name="ObjType"/> representing the provided XML</returns>
        public static ObjType Deserialize<ObjType>(string xmlStr) {
            return (ObjType)Deserialize(typeof(ObjType), xmlStr);
        }
        /// <summary>
        /// Deserialize the provided serialized XML with the provided options into the specified class
        /// </summary>
        /// <param name="type">Class to deserialize into</param>
        /// <param name="xmlStr">Serialized XML</param>
        /// <returns>An object of class <paramref name="type"/> representing the provided XML</returns>
        public static object Deserialize(Type type, string xmlStr) {
            return Deserialize(type, xmlStr, myDefaultDeserializationOptions);
        }
        /// <summary>
        /// Convenience method for Deserializing with the provided options into the specified class.
        /// </summary>
        /// <typeparam name="ObjType">Class to deserialize into</typeparam>
        /// <param name="xmlStr">Serialized XML</param>
        /// <param name="options">Options on how to deserialize</param>
        /// <returns>An object of class <typeparamref name="ObjType"/> representing the provided XML</returns>
        public static ObjType Deserialize<ObjType>(string xmlStr, DeserializationOptions options) {
            return (ObjType)Deserialize(typeof(ObjType), xmlStr, options);
        }
        /// <summary>
        /// Deserialize the provided serialized XML with the provided options into the specified class
        /// </summary>
        /// <param name="type">Class to deserialize into</param>
        /// <param name="xmlStr">Serialized XML</param>
        /// <param name="options">Options on how to deserialize</param>
        /// <returns>An object of class <paramref name="type"/> representing the provided XML</returns>
        public static object Deserialize(Type type, string xmlStr, DeserializationOptions options) {
            if (type == null) {
                throw new ArgumentNullException("type");
            }
            if (string.IsNullOrEmpty(xmlStr)) {
                throw new ArgumentNullException("xmlStr");
            }
            XmlDocument xd = new XmlDocument();
            xd.XmlResolver = null;
            xd.LoadXml(xmlStr);
            return Deserialize(type, xd, options);
        }

        /// <summary>
        /// Deserialize the provided serialized XML with the provided options.
        /// Assumes the top-level node class type is the class to deserialize into and that the root XML node is a valid/supported serialized output.
        /// </summary>
        /// <param name="xd">Serialized XML</param>
        /// <returns>An object representing the provided XML</returns>
        public static object Deserialize(XmlDocument xd) {
            return Deserialize(xd, myDefaultDeserializationOptions);
        }
        /// <summary>
        /// Deserialize the provided serialized XML with the provided options.
        /// Assumes the top-level node class type is the class to deserialize into and that the root XML node is a valid/supported serialized output.
        /// </summary>
        /// <param name="xd">Serialized XML</param>
        /// <param name="options">Options on how to deserialize</param>
        /// <returns>An object representing the provided XML</returns>
        public static object Deserialize(XmlDocument xd, DeserializationOptions options) {
            if (xd == null) {
                throw new ArgumentNullException("xd");
            }
            // The root is taken as the document's last child. A declaration or comment before the
            // root is passed over, but a node after the root would be picked instead.
            IXmlSourceProvider xmlSource = new XmlNodeXmlSourceProvider(xd.LastChild);
            if (string.IsNullOrEmpty(xmlSource.ClassName)) {
                throw new ArgumentNullException("No classname specified");
            }
            // Classname remapping applies here, as in every lookup through
            // GetTypeFromClassnameAuto.
            Type type = GetTypeFromClassnameAuto(xmlSource.ClassName);
            if(type == null) {
                throw new AutoSerializerException(string.Format("Could not find class \"{0}\"", xmlSource.ClassName));
            }
            return _Deserialize(type, xmlSource, options);
        }
        /// <summary>
        /// Convenience method for Deserializing with the provided options into the specified class.
        /// </summary>
        /// <typeparam name="ObjType">Class to deserialize into</typeparam>
        /// <param name="xd">Serialized XML</param>
        /// <returns>An object of class <typeparamref name="ObjType"/> representing the provided XML</returns>
        public static ObjType Deserialize<ObjType>(XmlDocument xd) {
            return (ObjType)Deserialize(typeof(ObjType), xd);
        }
        /// <summary>
        /// Deserialize the provided serialized XML with the provided options into the specified class
        /// </summary>
        /// <param name="type">Class to deserialize into</param>
        /// <param name="xd">Serialized XML</param>
        /// <returns>An object of class <paramref name="type"/> representing the provided XML</returns>
        public static object Deserialize(Type type, XmlDocument xd) {
            return Deserialize(type, xd, myDefaultDeserializationOptions);
        }
        /// <summary>
        /// Convenience method for Deserializing with the provided options into the specified class.
        /// </summary>
        /// <typeparam name="ObjType">Class to deserialize into</typeparam>
        /// <param name="xd">Serialized XML</param>
        /// <param name="options">Options on how to deserialize</param>
        /// <returns>An object of class <typeparamref name="ObjType"/> representing the provided XML</returns>
        public static ObjType Deserialize<ObjType>(XmlDocument xd, DeserializationOptions options) {
            return (ObjType)Deserialize(typeof(ObjType), xd, options);
        }
        /// <summary>
        /// Deserialize the provided serialized XML with the provided options into the specified class
        /// </summary>
        /// <param name="type">Class to deserialize into</param>
        /// <param name="xd">Serialized XML</param>
        /// <param name="options">Options on how to deserialize</param>
        /// <returns>An object of class <paramref name="type"/> representing the provided XML</returns>
        public static object Deserialize(Type type, XmlDocument xd, DeserializationOptions options) {
            if (type == null) {
                throw new ArgumentNullException("type");
            }
            if(xd == null) {
                throw new ArgumentNullException("xd");
            }
            // Here the XML may have no className; the given type serves as the expected type.
            // Handler choice still prefers a handler or className found in the XML.
            IXmlSourceProvider xmlSource = new XmlNodeXmlSourceProvider(xd.LastChild);
            return _Deserialize(type, xmlSource, options);
        }

        /// <summary>
        /// EXPERIMENTAL! Deserialize the provided serialized XML with the provided options.
        /// Assumes the top-level node class type is the class to deserialize into and that the root XML node is a valid/supported serialized output.
        /// </summary>
        /// <param name="xmlStr">Serialized XML</param>
        /// <returns>An object representing the provided XML</returns>
        public static object DeserializeStreaming(string xmlStr) {
            return DeserializeStreaming(xmlStr, myDefaultDeserializationOptions);
        }
        /// <summary>
        /// EXPERIMENTAL! Deserialize the provided serialized XML with the provided options.
        /// Assumes the top-level node class type is the class to deserialize into and that the root XML node is a valid/supported serialized output.
        /// </summary>
        /// <param name="xmlStr">Serialized XML</param>
        /// <param name="options">Options on how to deserialize</param>
        /// <returns>An object representing the provided XML</returns>
        public static object DeserializeStreaming(string xmlStr, DeserializationOptions options) {
            if (string.IsNullOrEmpty(xmlStr)) {
                throw new ArgumentNullException("xmlStr");
            }
            using (StringReader sr = new StringReader(xmlStr)) {
                XmlReaderSettings settings = new XmlReaderSettings();
                // Comments, processing instructions and whitespace are skipped, so the first
                // Element node read is the root.
                settings.IgnoreComments = true;
                settings.IgnoreProcessingInstructions = true;
                settings.IgnoreWhitespace = true;
                using (XmlReader xr = XmlReader.Create(sr, settings)) {
                    // Move to root element
                    while (xr.Read()) {
                        if (xr.NodeType == XmlNodeType.Element) {
                            break;
                        }
                    }
                    // If the document has no element, Read ends at end of input and this check
                    // throws.
                    if (xr.NodeType != XmlNodeType.Element) {
                        throw new AutoSerializerException("Could not find root XML element");
                    }

                    // We've found our first XML element
                    // Continue starting at current node
                    IXmlSourceProvider xmlSource = new XmlReaderXmlSourceProvider(xr);
                    if (string.IsNullOrEmpty(xmlSource.ClassName)) {
                        throw new ArgumentNullException("No classname specified");
                    }
                    Type type = GetTypeFromClassnameAuto(xmlSource.ClassName);
                    if (type == null) {
                        throw new AutoSerializerException(string.Format("Could not find class \"{0}\"", xmlSource.ClassName));
                    }
                    // The result is produced inside the using blocks because the handler reads
                    // from the live reader; the reader is disposed only after the object is built.
                    return _Deserialize(type, xmlSource, options);
                }
            }
        }
        /// <summary>
        /// EXPERIMENTAL! Convenience method for DeserializingStreaming with the provided options into the specified class.
        /// </summary>
        /// <typeparam name="ObjType">Class to deserialize into</typeparam>
        /// <param name="xmlStr">Serialized XML</param>
        /// <returns>An object of class <typeparamref name="ObjType"/> representing the provided XML</returns>
        public static ObjType DeserializeStreaming<ObjType>(string xmlStr) {
            return (ObjType)DeserializeStreaming(typeof(ObjType), xmlStr);
        }
        /// <summary>
        /// EXPERIMENTAL! Deserialize the provided serialized XML with the provided options into the specified class
        /// </summary>
        /// <param name="type">Class to deserialize into</param>
        /// <param name="xmlStr">Serialized XML</param>
        /// <returns>An object of class <paramref name="type"/> representing the provided XML</returns>
        public static object DeserializeStreaming(Type type, string xmlStr) {
            return DeserializeStreaming(type, xmlStr, myDefaultDeserializationOptions);
        }
        /// <summary>
        /// EXPERIMENTAL! Convenience method for DeserializingStreaming with the provided options into the specified class.
        /// </summary>
        /// <typeparam name="ObjType">Class to deserialize into</typeparam>
        /// <param name="xmlStr">Serialized XML</param>
        /// <param name="options">Options on how to deserialize</param>
        /// <returns>An object of class <typeparamref name="ObjType"/> representing the provided XML</returns>
        public static ObjType DeserializeStreaming<ObjType>(string xmlStr, DeserializationOptions options) {
            return (ObjType)DeserializeStreaming(typeof(ObjType), xmlStr, options);
        }
        /// <summary>
        /// EXPERIMENTAL! Deserialize the provided serialized XML with the provided options into the specified class
        /// </summary>
        /// <param name="type">Class to deserialize into</param>
        /// <param name="xmlStr">Serialized XML</param>
        /// <param name="options">Options on how to deserialize</param>
        /// <returns>An object of class <paramref name="type"/> representing the provided XML</returns>
        public static object DeserializeStreaming(Type type, string xmlStr, DeserializationOptions options) {
            // A null type is rejected by _Deserialize, after parsing has reached the root element.
            if (string.IsNullOrEmpty(xmlStr)) {
                throw new ArgumentNullException("xmlStr");
            }
            using (StringReader sr = new StringReader(xmlStr)) {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.IgnoreComments = true;
                settings.IgnoreProcessingInstructions = true;
                settings.IgnoreWhitespace = true;
                using (XmlReader xr = XmlReader.Create(sr, settings)) {
                    // Move to root element
                    while (xr.Read()) {
                        if (xr.NodeType == XmlNodeType.Element) {
                            break;
                        }
                    }
                    if (xr.NodeType != XmlNodeType.Element) {
                        throw new AutoSerializerException("Could not find root XML element");
                    }

                    // We've found our first XML element
                    // Continue starting at current node
                    IXmlSourceProvider xmlSource = new XmlReaderXmlSourceProvider(xr);
                    return _Deserialize(type, xmlSource, options);
                }
            }
        }

        /// <summary>
        /// EXPERIMENTAL! Deserialize the provided file with the provided options.
        /// Assumes the top-level node class type is the class to deserialize into and that the root XML node is a valid/supported serialized output.
        /// </summary>
        /// <param name="filename">File to read from</param>
        /// <returns>An object representing the provided file</returns>
        public static object DeserializeFile(string filename) {
            return DeserializeFile(filename, myDefaultDeserializationOptions);
        }
        /// <summary>
        /// EXPERIMENTAL! Deserialize the provided file with the provided options.
        /// Assumes the top-level node class type is the class to deserialize into and that the root XML node is a valid/supported serialized output.
        /// </summary>
        /// <param name="filename">File to read from</param>
        /// <param name="options">Options on how to deserialize</param>
        /// <returns>An object representing the provided file</returns>
        public static object DeserializeFile(string filename, DeserializationOptions options) {
            if (string.IsNullOrEmpty(filename)) {
                throw new ArgumentNullException("filename");
            }
            // A missing file is reported before any parsing starts.
            if (!File.Exists(filename)) {
                throw new FileNotFoundException(filename);
            }
            XmlDocument xd = new XmlDocument();
            xd.XmlResolver = null;
            // With no resolver, DTDs and external entities named in the file are not fetched.
            xd.Load(filename);
            return Deserialize(xd, options);
        }
        /// <summary>
        /// EXPERIMENTAL! Convenience method for Deserializing the provided file with the provided options into the specified class.
        /// </summary>
        /// <typeparam name="ObjType">Class to deserialize into</typeparam>
        /// <param name="filename">File to read from</param>
        /// <returns>An object of class <typeparamref name="ObjType"/> representing the provided file</returns>
        public static ObjType DeserializeFile<ObjType>(string filename) {
            return (ObjType)DeserializeFile(typeof(ObjType), filename);
        }
        /// <summary>
        /// EXPERIMENTAL! Deserialize the provided file with the provided options into the specified class
        /// </summary>
        /// <param name="type">Class to deserialize into</param>
        /// <param name="filename">File to read from</param>
        /// <returns>An object of class <paramref name="type"/> representing the provided file</returns>
        public static object DeserializeFile(Type type, string filename) {
            return DeserializeFile(type, filename, myDefaultDeserializationOptions);
        }
        /// <summary>
        /// EXPERIMENTAL! Convenience method for Deserializing with the provided options into the specified class.
        /// </summary>
        /// <typeparam name="ObjType">Class to deserialize into</typeparam>
        /// <param name="filename">File to read from</param>
        /// <param name="options">Options on how to deserialize</param>
        /// <returns>An object of class <typeparamref name="ObjType"/> representing the provided file</returns>
        public static ObjType DeserializeFile<ObjType>(string filename, DeserializationOptions options) {
            return (ObjType)DeserializeFile(typeof(ObjType), filename, options);
        }
        /// <summary>
        /// EXPERIMENTAL! Deserialize the provided file with the provided options into the specified class
        /// </summary>
        /// <param name="type">Class to deserialize into</param>
        /// <param name="filename">File to read from</param>
        /// <param name="options">Options on how to deserialize</param>
        /// <returns>An object of class <paramref name="type"/> representing the provided file</returns>
        public static object DeserializeFile(Type type, string filename, DeserializationOptions options) {
            if (type == null) {
                throw new ArgumentNullException("type");
            }
            if (string.IsNullOrEmpty(filename)) {
                throw new ArgumentNullException("filename");
            }
            if (!File.Exists(filename)) {
                throw new FileNotFoundException(filename);
            }
            XmlDocument xd = new XmlDocument();
            xd.XmlResolver = null;
            xd.Load(filename);
            return Deserialize(type, xd, options);
        }

        /// <summary>
        /// EXPERIMENTAL! Deserialize the provided file with the provided options.
        /// Assumes the top-level node class type is the class to deserialize into and that the root XML node is a valid/supported serialized output.
        /// </summary>
        /// <param name="filename">File to read from</param>
        /// <returns>An object representing the provided file</returns>
        public static object DeserializeFileStreaming(string filename) {
            return DeserializeFileStreaming(filename, myDefaultDeserializationOptions);
        }
        /// <summary>
        /// EXPERIMENTAL! Deserialize the provided file with the provided options.
        /// Assumes the top-level node class type is the class to deserialize into and that the root XML node is a valid/supported serialized output.
        /// </summary>
        /// <param name="filename">File to read from</param>
        /// <param name="options">Options on how to deserialize</param>
        /// <returns>An object representing the provided file</returns>
        public static object DeserializeFileStreaming(string filename, DeserializationOptions options) {
            if (string.IsNullOrEmpty(filename)) {
                throw new ArgumentNullException("filename");
            }
            if (!File.Exists(filename)) {
                throw new FileNotFoundException(filename);
            }
            using (FileStream fs = File.OpenRead(filename)) {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.IgnoreComments = true;
                settings.IgnoreProcessingInstructions = true;
                settings.IgnoreWhitespace = true;
                using (XmlReader xr = XmlReader.Create(fs, settings)) {
                    // Move to root element
                    while (xr.Read()) {
                        if (xr.NodeType == XmlNodeType.Element) {
                            break;
                        }
                    }
                    if (xr.NodeType != XmlNodeType.Element) {
                        throw new AutoSerializerException("Could not find root XML element");
                    }

                    // We've found our first XML element
                    // Continue starting at current node
                    IXmlSourceProvider xmlSource = new XmlReaderXmlSourceProvider(xr);
                    if (string.IsNullOrEmpty(xmlSource.ClassName)) {
                        throw new ArgumentNullException("No classname specified");
                    }
                    Type type = GetTypeFromClassnameAuto(xmlSource.ClassName);
                    if (type == null) {
                        throw new AutoSerializerException(string.Format("Could not find class \"{0}\"", xmlSource.ClassName));
                    }
                    return _Deserialize(type, xmlSource, options);
                }
            }
        }
        /// <summary>
        /// EXPERIMENTAL! Convenience method for DeserializingFileStreaming the provided file with the provided options into the specified class.
        /// </summary>
        /// <typeparam name="ObjType">Class to deserialize into</typeparam>
        /// <param name="filename">File to read from</param>
        /// <returns>An object of class <typeparamref name="ObjType"/> representing the provided file</returns>
        public static ObjType DeserializeFileStreaming<ObjType>(string filename) {
            return (ObjType)DeserializeFileStreaming(typeof(ObjType), filename);
        }
        /// <summary>
        /// EXPERIMENTAL! Deserialize the provided file with the provided options into the specified class
        /// </summary>
        /// <param name="type">Class to deserialize into</param>
        /// <param name="filename">File to read from</param>
        /// <returns>An object of class <paramref name="type"/> representing the provided file</returns>
        public static object DeserializeFileStreaming(Type type, string filename) {
            return DeserializeFileStreaming(type, filename, myDefaultDeserializationOptions);
        }
        /// <summary>
        /// EXPERIMENTAL! Convenience method for DeserializingFileStreaming with the provided options into the specified class.
        /// </summary>
        /// <typeparam name="ObjType">Class to deserialize into</typeparam>
        /// <param name="filename">File to read from</param>
        /// <param name="options">Options on how to deserialize</param>
        /// <returns>An object of class <typeparamref name="ObjType"/> representing the provided file</returns>
        public static ObjType DeserializeFileStreaming<ObjType>(string filename, DeserializationOptions options) {
            return (ObjType)DeserializeFileStreaming(typeof(ObjType), filename, options);
        }
        /// <summary>
        /// EXPERIMENTAL! Deserialize the provided file with the provided options into the specified class
        /// </summary>
        /// <param name="type">Class to deserialize into</param>
        /// <param name="filename">File to read from</param>
        /// <param name="options">Options on how to deserialize</param>
        /// <returns>An object of class <paramref name="type"/> representing the provided file</returns>
        public static object DeserializeFileStreaming(Type type, string filename, DeserializationOptions options) {
            if (type == null) {
                throw new ArgumentNullException("type");
            }
            if (string.IsNullOrEmpty(filename)) {
                throw new ArgumentNullException("filename");
            }
            if (!File.Exists(filename)) {
                throw new FileNotFoundException(filename);
            }
            using (FileStream fs = File.OpenRead(filename)) {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.IgnoreComments = true;
                settings.IgnoreProcessingInstructions = true;
                settings.IgnoreWhitespace = true;
                using (XmlReader xr = XmlReader.Create(fs, settings)) {
                    // Move to root element
                    while (xr.Read()) {
                        if (xr.NodeType == XmlNodeType.Element) {
                            break;
                        }
                    }
                    if (xr.NodeType != XmlNodeType.Element) {
                        throw new AutoSerializerException("Could not find root XML element");
                    }

                    // We've found our first XML element
                    // Continue starting at current node
                    IXmlSourceProvider xmlSource = new XmlReaderXmlSourceProvider(xr);
                    return _Deserialize(type, xmlSource, options);
                }
            }
        }

        #endregion

        #region Utilities
        /// <summary>
        /// All deserialization paths end here. The handler is chosen from the XML first and the
        /// given type last, and the exception policy matches Serialize.
        /// </summary>
        private static object _Deserialize(Type type, IXmlSourceProvider xmlSource, DeserializationOptions options) {
            if (type == null) {
                throw new ArgumentNullException("type");
            }
            if (xmlSource == null) {
                throw new ArgumentNullException("xmlSource");
            }
            try {
                IAutoXmlSerializerHandler handler = GetBestSerializerHandler(xmlSource, null, type);
                if (handler == null) {
                    throw new AutoSerializerException(string.Format("Could not find a serialization handler for class \"{0}\"", type.AssemblyQualifiedName));
                }
                // The caller's type is only the expected type; the handler may follow type
                // metadata found in the XML instead.
                return handler.Deserialize(type, xmlSource, options);
            } catch (AutoSerializerException) {
                throw;
            } catch (Exception) {
                if (options.ThrowUnexpectedExceptions) {
                    throw;
                }
                return null;
            }
        }

        /// <summary>
        /// Experimental: Serializes a class to precache Type lookups for faster(?) deserializing.
        /// </summary>
        /// <param name="obj"></param>
        public static void PrecacheTypes(object obj) {
            // Serialize runs only for its lookup side effects, and the document it returns is
            // discarded. A null object serializes nothing and so caches nothing.
            Serialize(obj);
        }

        /// <summary>
        /// Attempts to automatically figure out the correct way to get the Type for the specified classname
        /// </summary>
        /// <param name="className">Full classname to retrieve a type for</param>
        /// <returns>The type if found, or null if the type is not found</returns>
        public static Type GetTypeFromClassnameAuto(string className) {
            // Perform automatic class remapping
            if (s_RemappedClassnames.Count > 0) {
                // Remapping string work is skipped entirely while no remaps exist. Example: with
                // "Ns.Old" mapped to "Ns.New", "Ns.Old, Lib" becomes "Ns.New, Lib". A name with no
                // comma is matched whole. Matching is exact and case-sensitive.
                string fullname = className;
                int commaIndex = fullname.IndexOf(",");
                if (commaIndex != -1) {
                    fullname = fullname.Substring(0, commaIndex);
                }

                if (s_RemappedClassnames.ContainsKey(fullname)) {
                    className = className.Replace(fullname, s_RemappedClassnames[fullname]);
                }
            }

            // Resolution uses the current search list and the shared type cache, so assemblies
            // added later take part without a rescan.
            return TypeUtils.GetTypeFromClassnameAuto(true, mySearchAssemblyNames, myTypeCache, className);
        }
        #endregion
    }
}
