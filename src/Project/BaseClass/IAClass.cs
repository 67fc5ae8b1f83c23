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
            Attribute = new IAAttribute[0];
            XmlNode = new IAXmlNode[0];
        }
        public void AddAttribute(IAAttribute att)
        {
            int snap = Attribute.Length;
            IAAttribute[] new1 = new IAAttribute[snap + 1];
            System.Array.Copy(Attribute, 0, new1, 0, snap);
            new1[snap] = att;
            Attribute = new1;
        }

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
            return XmlNode;
        }

        public void AddChildNode(IAXmlNode node)
        {
            int x = XmlNode.Length;
            IAXmlNode[] arr1 = new IAXmlNode[x + 1];
            Array.Copy(XmlNode, 0, arr1, 0, x);
            arr1[x] = node;
            XmlNode = arr1;
        }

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
