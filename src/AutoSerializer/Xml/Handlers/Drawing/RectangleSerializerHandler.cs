using System;
using System.Drawing;
using System.Xml;
using Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Primitives;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Drawing {
    /// <summary>
    /// Serializer handler for <see cref="Rectangle"/> structures
    /// </summary>
    public class RectangleSerializerHandler : StringSerializerHandler {
        /// <summary>
        /// Classes handled by this serializer
        /// </summary>
        public override Type[] HandledClasses {
            // A new array is built on every call, so callers cannot change the set of classes this
            // handler reports.
            get {
                return new Type[] {
                    typeof(Rectangle)
                };
            }
        }
        /// <summary>
        /// Converts the provided <see cref="Rectangle"/> class into its serialized string value
        /// </summary>
        /// <param name="value">The value to serialize</param>
        /// <returns>The serialized value</returns>
        public override string Serialize(object value) {
            Rectangle rectangle = (Rectangle)value;
            // Worked example: X=10, Y=20, Width=30, Height=40 is written as "10,20,30,40".
            // Deserialize expects exactly this order.
            return string.Format("{0},{1},{2},{3}", rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
        }
        /// <summary>
        /// Converts the provided serialized <see cref="Rectangle"/> into a <see cref="Rectangle"/> class.
        /// </summary>
        /// <param name="type">The type of the class to deserialize</param>
        /// <param name="s">The serialized string</param>
        /// <param name="options">Options on how to deserialize</param>
        /// <returns>The deserialized class</returns>
        public override object Deserialize(Type type, string s, DeserializationOptions options) {
            if (type == null) {
                throw new ArgumentNullException("type");
            }
            if (!CanHandle(type)) {
                if (options.ThrowIncompatibleTypeExceptions) {
                    throw new AutoSerializerException(string.Format("This handler cannot deserialize type \"{0}\"", type.AssemblyQualifiedName));
                }
                return null;
            }
            if (string.IsNullOrEmpty(s)) {
                return null;
            }

            // Spaces are removed first, so "10, 20, 30, 40" also parses.
            string stemp = s.Replace(" ", string.Empty);
            string[] values = stemp.Split(new char[] { ',' });
            // Anything other than four parts, or any part that fails to parse, gives null rather
            // than an exception, whatever the deserialization options.
            if (values.Length != 4) {
                return null;
            }
            int x = 0, y = 0, width = 0, height;

            if (!MyExtensions.Int_TryParse(values[0], out x)) {
                return null;
            }
            if (!MyExtensions.Int_TryParse(values[1], out y)) {
                return null;
            }
            if (!MyExtensions.Int_TryParse(values[2], out width)) {
                return null;
            }
            if (!MyExtensions.Int_TryParse(values[3], out height)) {
                return null;
            }

            return new Rectangle(x, y, width, height);
        }
    }
}
