/*
 * Describes a device family for the configurator as plain public-field classes that XmlSerializer
 * can round-trip. A family is its product IDs and names, its configuration fields, and named sets
 * of default values. Serialize turns a ConfigInfo graph into indented XML text and Deserialize
 * reads it back, both mapping null input to null. CALRENORDevice picks a ConfigInfo by product ID
 * and then matches its Products against the hex form of that ID. Every class keeps a parameterless
 * constructor, which XmlSerializer needs to rebuild objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using System.Xml;
using System.Xml.Serialization;

namespace VALTEVO.Configurator {
    [Serializable]
    public class ConfigInfo {
        /// <summary>
        /// Public, static and assignable, so a change here affects every later Serialize call in
        /// the process.
        /// </summary>
        public static Encoding Encoding = new UnicodeEncoding(false, false);

        public List<ProductInfo> Products;
        public List<ConfigurationField> Fields;
        public List<DefaultSet> DefaultSets;

        /// <summary>
        /// The lists start empty rather than null, so code that iterates Products, as
        /// CALRENORDevice.Update does, works on a fresh instance.
        /// </summary>
        public ConfigInfo() {
            Products = new List<ProductInfo>();
            Fields = new List<ConfigurationField>();
            DefaultSets = new List<DefaultSet>();
        }

        public static string Serialize(ConfigInfo value) {
            if (value == null) {
                return null;
            }

            XmlSerializer xmlserializer = new XmlSerializer(typeof(ConfigInfo));

            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
            xmlWriterSettings.Encoding = Encoding;
            xmlWriterSettings.Indent = true;
            // Keeps the XML declaration so the output is a complete standalone document.
            xmlWriterSettings.OmitXmlDeclaration = false;

            using (StringWriter textWriter = new StringWriter())
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(textWriter, xmlWriterSettings))
                {
                    xmlserializer.Serialize(xmlWriter, value);
                }
                // Read only after the XmlWriter is disposed, because disposing flushes its
                // buffered output into the StringWriter.
                return textWriter.ToString();
            }
        }

        public static ConfigInfo Deserialize(string xml) {
            // Null and empty text both yield null. Malformed XML, or a root that is not
            // ConfigInfo, makes XmlSerializer throw InvalidOperationException.
            if (String.IsNullOrEmpty(xml)) {
                return null;
            }

            XmlSerializer xmlserializer = new XmlSerializer(typeof(ConfigInfo));

            XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();

            using (StringReader textReader = new StringReader(xml))
            {
                using (XmlReader xmlReader = XmlReader.Create(textReader, xmlReaderSettings))
                {
                    return (ConfigInfo)xmlserializer.Deserialize(xmlReader);
                }
            }
        }
    }

    [Serializable]
    public class ProductInfo {
        /// <summary>
        /// Hex product ID text, compared in upper case with the "X04" form of a device's product
        /// ID, so "1a2b" matches 0x1A2B.
        /// </summary>
        public string Pid;
        public string Name;
        
        public ProductInfo() {
            
        }

        public ProductInfo(string pid, string name) {
            this.Pid = pid;
            this.Name = name;
        }
    }
    [Serializable]
    public class DefaultValue {
        public UInt16 Id;
        public Selection[] Values;
        public object Value;
        public bool IsReadOnly;

        public DefaultValue() {

        }

        /// <summary>
        /// This short form makes a read-only entry with no value and no selection list.
        /// </summary>
        public DefaultValue(UInt16 id) {
            Id = id;
            Values = null;
            Value = null;
            IsReadOnly = true;
        }
        public DefaultValue(UInt16 id, object value, bool isReadOnly) {
            Id = id;
            Values = null;
            Value = value;
            IsReadOnly = isReadOnly;
        }

        public DefaultValue(UInt16 id, Selection[] values, object value, bool isReadOnly) {
            Id = id;
            Values = values;
            Value = value;
            IsReadOnly = isReadOnly;
        }
    }
    [Serializable]
    public class DefaultSet {
        public string Name;
        public DefaultValue[] DefaultValues;

        public DefaultSet() {
        }

        public DefaultSet(string name) {
            Name = name;
            DefaultValues = null;
        }

        public DefaultSet(string name, DefaultValue[] values) {
            Name = name;
            DefaultValues = values;
        }
    }
    [Serializable]
    public class ConfigurationField {
        public string Name;
        public UInt16 Id;
        public string Type;
        public object MinValue;
        public object MaxValue;
        public Selection[] Values;

        public int Size;

        public bool manufacturerProtected;
        public bool isReadonly;

        public ConfigurationField() {

        }

        /// <summary>
        /// Type holds the full type name, for example "System.UInt16". Size is the unmanaged size
        /// from Marshal.SizeOf, which is 2 for UInt16, and Values is left null.
        /// </summary>
        public ConfigurationField(string name, UInt16 id, Type type) {
            Name = name;
            Id = id;
            Type = type.ToString();
            Size = System.Runtime.InteropServices.Marshal.SizeOf(type);
            MinValue = null;
            MaxValue = null;
            manufacturerProtected = false;
            isReadonly = false;
        }
        /// <summary>
        /// Size is taken as given instead of from Marshal.SizeOf. manufacturerProtected starts
        /// false in both constructors and must be set afterwards.
        /// </summary>
        public ConfigurationField(string name, UInt16 id, Type type, int size, object minValue, object maxValue, Selection[] values, bool isReadonly) {
            Name = name;
            Id = id;
            Type = type.ToString();
            Size = size;
            MinValue = minValue;
            MaxValue = maxValue;
            Values = values;
            manufacturerProtected = false;
            this.isReadonly = isReadonly;
        }
    }
}
