/*
 * Stores a FileInfo as its full path string and rebuilds a FileInfo from that path, using the
 * string handler's text handling.
 */
using System;
using System.Xml;
using System.IO;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.IO
{
    public class FileInfoSerializerHandler : AutoSerializer.Xml.Handlers.Primitives.StringSerializerHandler
    {
		public override Type[] HandledClasses
		{
			get
			{
				return new Type[] { typeof(FileInfo) };
			}
		}
		
		public override string Serialize(object value)
		{
			// FullName holds the absolute path resolved when the FileInfo was created.
			return ((FileInfo)value).FullName;
		}
		
		public override object Deserialize(Type type, string s, DeserializationOptions options)
		{
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (!this.CanHandle(type))
            {
                if (options.ThrowIncompatibleTypeExceptions)
                {
                    throw new AutoSerializerException(string.Format("This handler cannot deserialize type \"{0}\"", type.AssemblyQualifiedName));
                }
                return null;
            }
            // The FileInfo constructor throws for a null or empty path, but the file itself need
            // not exist.
            return new FileInfo(s);
		}
    }
}
