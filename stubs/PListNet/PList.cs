// Stand-in for the PListNet package (not served here): PList.Load/Save, PListFormat and the
// node types the code calls. Parsing and writing are done by plist-cil.
using System.Xml;
using Claunia.PropertyList;
using PListNet.Nodes;

namespace PListNet
{
    public enum PListFormat
    {
        Xml
    }

    public static class PList
    {
        /// <summary>Reads a property list; a malformed one throws XmlException.</summary>
        public static PNode Load(Stream stream)
        {
            try
            {
                using var memory = new MemoryStream();
                stream.CopyTo(memory);
                return PNode.From(PropertyListParser.Parse(memory.ToArray()));
            }
            catch (Exception e) when (e is not XmlException)
            {
                throw new XmlException("Malformed property list: " + e.Message, e);
            }
        }

        public static void Save(PNode rootNode, Stream stream, PListFormat format)
        {
            // The format argument is ignored and XML is always written; real PListNet also offers
            // PListFormat.Binary and writes binary when asked, which this enum cannot request.
            PropertyListParser.SaveAsXml(rootNode.ToNSObject(), stream);
        }
    }
}

namespace PListNet.Nodes
{
    public class PNode
    {
        private readonly NSObject value;

        protected PNode() { }

        private PNode(NSObject value) => this.value = value;

        internal virtual NSObject ToNSObject() => value;

        internal static PNode From(NSObject value) => value switch
        {
            NSDictionary dictionary => new DictionaryNode(dictionary),
            NSString text => new StringNode(text.Content),
            _ => new PNode(value)
        };
    }

    public class StringNode(string value) : PNode
    {
        public string Value { get; set; } = value;

        internal override NSObject ToNSObject() => new NSString(Value);
    }

    public class DictionaryNode : PNode
    {
        private readonly Dictionary<string, PNode> nodes = new();

        public DictionaryNode() { }

        internal DictionaryNode(NSDictionary dictionary)
        {
            foreach (var (key, item) in dictionary)
                nodes[key] = From(item);
        }

        public PNode this[string key]
        {
            get => nodes[key];
            set => nodes[key] = value;
        }

        public bool ContainsKey(string key) => nodes.ContainsKey(key);

        internal override NSObject ToNSObject()
        {
            var dictionary = new NSDictionary();
            foreach (var (key, node) in nodes)
                dictionary[key] = node.ToNSObject();
            return dictionary;
        }
    }
}
