/*
 * Writes the back end's log lines and gives XmlSerializer a dictionary it can write and read back.
 * Every LogLine overload ends in the one-argument form, which takes a shared lock, creates the
 * user data folder if it is missing, and appends one line beginning with the local time in
 * sortable "s" form. SerializableDictionary's ReadXml expects exactly the item, key and value
 * nesting that WriteXml produces.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace FENROZA.Common.Utility
{
    /// <summary>
    /// Appends time-stamped lines to the log file in the user data folder.
    /// </summary>
    public static class LogFile
    {
        /// <summary>
        /// Serializes appends from threads of this process, so lines from different threads are
        /// never interleaved.
        /// </summary>
        private static object _logLock = new object();

        public static void LogLine(string message)
        {
            lock (_logLock)
            {
                Directory.CreateDirectory(Common.UserDataPath);
                File.AppendAllText(Path.Combine(Common.UserDataPath, "BackEnd.log"), DateTime.Now.ToString("s") + " " + message + Environment.NewLine);
            }
        }

        public static void LogLine(string source, string message)
        {
            LogLine(source + ": " + message);
        }

        public static void LogLine(string source, string message, Exception exception)
        {
            // Concatenating the exception calls its ToString, so the line carries its type,
            // message and stack trace, not just the message.
            LogLine(source, message + ": " + exception);
        }
    }

    /// <summary>
    /// A dictionary that XmlSerializer can write and read back: each pair is an item element
    /// holding a key and a value element, each written by the serializer of its type.
    /// </summary>
    [XmlRoot("dictionary")]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        /// <summary>
        /// Each closed generic type gets one key serializer and one value serializer, built once
        /// and shared by all its instances.
        /// </summary>
        private static XmlSerializer _keySerializer = new XmlSerializer(typeof(TKey));
        private static XmlSerializer _valueSerializer = new XmlSerializer(typeof(TValue));

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // IsEmptyElement has to be read before ReadStartElement moves past the start tag. An
            // empty element such as <dictionary/> has no end tag, so calling ReadEndElement on it
            // would throw.
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
            {
                return;
            }
            // MoveToContent skips whitespace, and the loop ends when it reaches the wrapper's end
            // tag. Add throws on a repeated key, so XML with a duplicate key fails to load.
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                reader.ReadStartElement("item");
                reader.ReadStartElement("key");
                TKey key = (TKey)_keySerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadStartElement("value");
                TValue value = (TValue)_valueSerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadEndElement();
                this.Add(key, value);
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// XmlSerializer writes the wrapper element for an IXmlSerializable, so this writes only
        /// the item elements, and ReadXml consumes the wrapper itself.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            foreach (KeyValuePair<TKey, TValue> pair in this)
            {
                writer.WriteStartElement("item");
                writer.WriteStartElement("key");
                _keySerializer.Serialize(writer, pair.Key);
                writer.WriteEndElement();
                writer.WriteStartElement("value");
                _valueSerializer.Serialize(writer, pair.Value);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }
    }
}

namespace FENROZA.Common.Utility.Logging
{
}
