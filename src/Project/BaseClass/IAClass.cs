/*
 * Groups two simple data holders used elsewhere. TableType pairs a section and table name with a
 * result set and a validity flag, which are set by separate calls after construction. IAXmlNode is
 * a small in-memory tree with a name, a value, an attribute array and a child array. Adding to
 * either array copies it into a new array one slot larger. Lookups scan children by exact name, or
 * attributes by their stored index.
 */
using System;

namespace Evritra.TELREVEX.IA.IA
{
    /// <summary>
    /// Table类型
    /// </summary>
    public class TableType
    {
        public string SectionName = null;
        public string TableName = null;
        public Parser.Relative.IResultSet ResultSet = null;
        public bool IsValid = false;
        public TableType(string strSectionName, string strTableName)
        {
            SectionName = strSectionName;
            TableName = strTableName;
        }

        public void AddResultSet(Parser.Relative.IResultSet rs)
        {
            ResultSet = rs;
        }

        public void SetStatus(bool bIsValid)
        {
            IsValid = bIsValid;
        }
    }

    public class IAXmlNode
    {
        public string Name;
        public string Value;
        public IAAttribute[] Attribute;
        public IAXmlNode[] XmlNode;

        public IAXmlNode()
        {
            Name = "";
            Value = "";
            // Both arrays start empty rather than null, so the loops below run safely on a new
            // node.
            Attribute = new IAAttribute[0];
            XmlNode = new IAXmlNode[0];
        }
        public void AddAttribute(IAAttribute att)
        {
            // Each add copies the whole array, so adding n items costs about n²/2 element copies
            // in total.
            int count = Attribute.Length;
            IAAttribute[] newAttributes = new IAAttribute[count + 1];
            System.Array.Copy(Attribute, 0, newAttributes, 0, count);
            newAttributes[count] = att;
            Attribute = newAttributes;
        }

        /// <summary>
        /// Matches the attribute's own index field, not its array position, and returns the first
        /// match or null.
        /// </summary>
        public IAAttribute GetAttribute(int index)
        {
            for (int i = 0; i < Attribute.Length; i++)
            {
                if (Attribute[i].index == index)
                {
                    return Attribute[i];
                }
            }
            return null;
        }

        public IAXmlNode[] ChildNodes()
        {
            // Returns the live array, but AddChildNode swaps in a new array, so a held reference
            // misses later additions.
            return XmlNode;
        }

        public void AddChildNode(IAXmlNode node)
        {
            int count = XmlNode.Length;
            IAXmlNode[] newNodes = new IAXmlNode[count + 1];
            Array.Copy(XmlNode, 0, newNodes, 0, count);
            newNodes[count] = node;
            XmlNode = newNodes;
        }

        /// <summary>
        /// The first pass counts matches to size the result exactly, and the second fills it in
        /// child order; no match yields an empty array.
        /// </summary>
        public IAXmlNode[] SelectNodes(string Name)
        {
            int n = 0;
            int m = 0;
            for (int i = 0; i < XmlNode.Length; i++)
            {
                if (XmlNode[i].Name == Name)
                {
                    n++;
                }
            }
            IAXmlNode[] retXmlNode = new IAXmlNode[n];
            for (int i = 0; i < XmlNode.Length; i++)
            {
                if (XmlNode[i].Name == Name)
                {
                    retXmlNode[m] = XmlNode[i];
                    m++;
                }
            }
            return retXmlNode;
        }

        /// <summary>
        /// Uses ordinal, case-sensitive string equality and returns the first match or null.
        /// </summary>
        public IAXmlNode SelectSingleNode(string Name)
        {
            for (int i = 0; i < XmlNode.Length; i++)
            {
                if (XmlNode[i].Name == Name)
                {
                    return XmlNode[i];
                }
            }
            return null;
        }
    }

    public class IAAttribute
    {
        public int index;
        public string Name;
        public string Value;
    }
}
