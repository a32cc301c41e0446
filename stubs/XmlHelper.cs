// Stand-in for the GUI/data library's XML helpers (namespace TradeIdeas.XML), which cannot be had here.
// Only the members that the add-in calls; a null node gives null, the default, or nothing.
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace TradeIdeas.XML {
    public static class XmlHelper {
        /// <summary>
        /// The child element of that name.
        /// </summary>
        public static XmlNode Node(XmlNode node, string name) {
            return Enum(node).FirstOrDefault(child => child.Name == name);
        }

        /// <summary>
        /// The index-th child element; an XML declaration or comment is not counted.
        /// </summary>
        public static XmlNode Node(XmlNode node, int index) {
            return Enum(node).ElementAtOrDefault(index);
        }

        /// <summary>
        /// That child of the first node in the list that has it.
        /// </summary>
        public static XmlNode Node(List<XmlNode> nodes, string name) {
            return nodes.Select(node => Node(node, name)).FirstOrDefault(child => null != child);
        }

        /// <summary>
        /// The child elements only.
        /// </summary>
        public static IEnumerable<XmlNode> Enum(XmlNode node) {
            if (null == node) {
                return Enumerable.Empty<XmlNode>();
            }
            return node.ChildNodes.OfType<XmlElement>();
        }

        public static string Property(XmlNode node, string name, string defaultValue) {
            XmlAttribute attribute = node?.Attributes?[name];
            return null == attribute ? defaultValue : attribute.Value;
        }

        public static bool Property(XmlNode node, string name, bool defaultValue) {
            return bool.TryParse(Property(node, name, (string)null), out bool value) ? value : defaultValue;
        }

        public static int Property(XmlNode node, string name, int defaultValue) {
            return int.TryParse(Property(node, name, (string)null), out int value) ? value : defaultValue;
        }

        /// <summary>
        /// Like Property; the files here hold one text for every culture.
        /// </summary>
        public static string PropertyForCulture(XmlNode node, string name, string defaultValue) {
            return Property(node, name, defaultValue);
        }
    }
}
