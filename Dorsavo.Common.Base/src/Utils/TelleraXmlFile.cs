/*
 * Wraps an XmlDocument that is loaded from, or created for, one file path, and offers helpers to
 * read and write element text, attributes and child elements. The constructors fill the shared
 * document field and remember the path. Every helper then reads or changes that in-memory
 * document, and nothing reaches disk until Save or SaveAs is called. Path-based overloads resolve
 * their node through GetXPathNode and then hand it to the node-based overloads. GetXPathNode
 * either runs an XPath query from the root element or walks child elements by name, creating them
 * if asked.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Text;

namespace Dorsavo.Utils
{
	/// <summary>
	/// This a XmlFileExtend class，扩展了XmlDocument类的一些功能。
	/// </summary>
	public class TelleraXmlFile: IDisposable
	{
		#region 定义私有变量

		/// <summary>
		/// Format string whose placeholder receives the missing file's path.
		/// </summary>
		private static string sFileNoExists = "XML文件 \"{0}\" 不存在！";
		private static string sRootNoExists = "XML中根节点名不能为空！";

		/// <summary>
		/// Holds the document for the object's lifetime; Dispose sets it to null.
		/// </summary>
		private XmlDocument xmlDoc;
		/// <summary>
		/// Target path of Save, set once by the constructors.
		/// </summary>
		private string xmlFile;

		#endregion

		#region 构造函数

		/// <summary>
		/// 根据给定的XML文档的全路径，构造XmlFileExtend对象
		/// </summary>
        /// <param name="filePath">XML文档的全路径</param>
		public TelleraXmlFile(string filePath)
		{
            // This constructor needs an existing file; the two-argument constructor can start
            // without one.
            if (!File.Exists(filePath))
                throw new ArgumentException(string.Format(sFileNoExists, filePath));
			xmlDoc = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while loading.
            xmlDoc.XmlResolver = null;
			// Whitespace text nodes are kept, so a later save writes back the original indentation
			// and spacing.
			xmlDoc.PreserveWhitespace = true;
			
            // 使用StringReader加载XML文档是为了解决XmlDocument.Load有锁定文件的问题
            TextReader txtreader = new StringReader(File.ReadAllText(filePath));
            xmlDoc.Load(txtreader);
			// RootNode reads the loaded document's element, and a document without one is
			// rejected.
			if(RootNode == null)
                throw new TelleraException(sRootNoExists);

            this.xmlFile = filePath;
		}

        /// <summary>
        /// 根据给定的XML文档的全路径，构造XmlFileExtend对象
        /// </summary>
        /// <param name="filePath">XML文档的全路径</param>
        /// <param name="rootName">文件不存在时，XML文档根名称</param>
        public TelleraXmlFile(string filePath, string rootName)
        {
            // This constructor does not preserve whitespace, so the formatting text between
            // elements is dropped on load.
            xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            if (File.Exists(filePath))
            {
                // 使用StringReader加载XML文档是为了解决XmlDocument.Load有锁定文件的问题
                TextReader txtreader = new StringReader(File.ReadAllText(filePath));
                xmlDoc.Load(txtreader);
            }
            // Runs when the file is missing or has no root: it builds a document with a UTF-8
            // declaration and an element named rootName, and the file is written only on Save.
            if (RootNode == null)
            {
                if (string.IsNullOrEmpty(rootName))
                    throw new ArgumentNullException(sRootNoExists);
                XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", Encoding.UTF8.BodyName, string.Empty);
                xmlDoc.AppendChild(xmldecl);
                XmlNode root = xmlDoc.CreateNode(XmlNodeType.Element, rootName, string.Empty);
                xmlDoc.AppendChild(root);
            }
            this.xmlFile = filePath;
        }

		#endregion

		#region 实现IDisposable接口

		public void Dispose()
		{
			// Only drops the document reference; nothing is written, so unsaved changes are lost.
			xmlDoc = null;
		}

		#endregion

		#region 定义一些公共函数及属性

		public void Save()
		{
			// Writes to the constructor's path; SaveAs never changes it, so a later Save still
			// targets the original file.
			SaveAs(xmlFile);
		}

		public void SaveAs(string filePath)
		{
			xmlDoc.Save(filePath);
		}

		/// <summary>
		/// 取得当前XmlFile的XmlDocument对象
		/// </summary>
		public XmlDocument XmlDoc
		{
			get{ return xmlDoc; }
		}

		/// <summary>
		/// 取得XmlDocument的根节点
		/// </summary>
		public XmlNode RootNode
		{
			// The document element, which is null only while the document has none.
			get{ return xmlDoc.DocumentElement; }
		}
		
		#endregion

		#region 获得节点名/节点值/属性值

		/// <summary>
		/// 获得节点的名称
		/// </summary>
		public string GetName(XmlNode node)
		{
			string value = string.Empty;
			if(node == null) return value;
			
			value = node.Name;

			if(value == null) value = string.Empty;

			return value;
		}

		/// <summary>
		/// 获得节点的值
		/// </summary>
		public string GetValue(XmlNode node)
		{
			string value = string.Empty;
			if(node == null) return value;
			
			XmlNode firstNode = node.FirstChild;
			// Only a text node that is the first child counts: for <a>x</a> the value is x, while
			// <a><b/>x</a> or a CDATA first child gives an empty string.
			if(firstNode != null && firstNode.NodeType == XmlNodeType.Text)
			{
				value = firstNode.Value;
			}

			if(value == null) value = string.Empty;

			return value;
		}

		public string GetValue(string nodePath)
		{
			XmlNode node = GetXPathNode(nodePath);

			return GetValue(node);
		}

		/// <summary>
		/// 设置节点的值
		/// </summary>
		public void SetValue(XmlNode node, string value)
		{
			if(node != null)
			{
				XmlNode firstNode = node.FirstChild;
				// A childless node gets a new text node holding the value; a node whose first
				// child is not a text node is left unchanged.
				if(firstNode == null)
				{
					firstNode = xmlDoc.CreateTextNode(value);
					node.AppendChild(firstNode);
				}
				if(firstNode.NodeType == XmlNodeType.Text)
				{
					firstNode.Value = value;
				}
			}
		}

		/// <summary>
		/// 设置节点的值
		/// </summary>
		/// <param name="nodePath">节点路径，如 /TelleraConfig/Memo</param>
		/// <param name="value">节点的值</param>
		/// <param name="noExistsCreate">当节点不存在时是否创建该节点，True为创建</param>
		public void SetValue(string nodePath, string value, bool noExistsCreate)
		{
			XmlNode node = GetXPathNode(nodePath, noExistsCreate);

			SetValue(node, value);
		}

		/// <summary>
		/// 获取节点的属性
		/// </summary>
		public string GetAttribute(XmlNode node, string attrName)
		{
			string attrValue = string.Empty;
			if(node == null) return attrValue;
			
			// A missing attribute yields an empty string rather than null.
			if(node.Attributes[attrName] != null)
			{
				attrValue = node.Attributes[attrName].Value;
			}

			if(attrValue == null) attrValue = string.Empty;

			return attrValue;
		}

		/// <summary>
		/// 获取节点的属性
		/// </summary>
		public Dictionary<string, string> GetAttributes(XmlNode node)
		{
			// Keys compare ignoring case, so two attributes whose names differ only in case make
			// Add throw ArgumentException.
			Dictionary<string, string> attrs = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
			if(node != null)
			{
				foreach(XmlAttribute attr in node.Attributes)
				{
					attrs.Add(attr.Name, attr.Value);
				}
			}
			return attrs;
		}

		/// <summary>
		/// 设置
		/// </summary>
		public void SetAttribute(XmlNode node, string attrName, string attrValue)
		{
			// The cast needs an element; any other node type throws InvalidCastException.
			if(node != null)
			{
				((XmlElement)node).SetAttribute(attrName, attrValue);
			}
		}
		/// <summary>
		/// 设置
		/// </summary>
		public void SetAttribute(string nodePath, string attrName, string attrValue, bool noExistsCreate)
		{
			// With noExistsCreate false and a missing path, node is null and nothing is set.
			XmlNode node = GetXPathNode(nodePath, noExistsCreate);

			SetAttribute(node, attrName, attrValue);
		}

		#endregion

        /// <summary>
        /// 从父节点中获取指定名称的子节点
        /// </summary>
        /// <param name="parentNode">父节点</param>
        /// <param name="childName">子节点名</param>
        /// <returns>子节点</returns>
		public XmlNode GetChild(XmlNode parentNode, string childName)
		{
			XmlNode retNode = null;
			if(parentNode != null)
			{
				XmlNode childNode = parentNode.FirstChild;
				while(childNode != null)
				{
					// Names compare case-sensitively, only direct children are searched, and the
					// first match in document order wins.
					if(childName.Equals(childNode.Name))
					{
						retNode = childNode;
						break;
					}
					childNode = childNode.NextSibling;
				}
			}
			return retNode;
		}

        /// <summary>
        /// 获取父节点中指定名称的子节点的值
        /// </summary>
        /// <param name="parentNode">父节点</param>
        /// <param name="childName">子节点名</param>
        /// <returns>子节点的值</returns>
		public string GetChildValue(XmlNode parentNode, string childName)
		{
			// Null means the parent itself was null; an empty string means no child matched or the
			// match has no leading text.
			string retValue = null;
			if(parentNode != null)
			{
				retValue = string.Empty;
				XmlNode childNode = parentNode.FirstChild;
				while(childNode != null)
				{
					if(childName.Equals(childNode.Name))
					{
						retValue = GetValue(childNode);
						break;
					}
					childNode = childNode.NextSibling;
				}
			}
			return retValue;
		}

        /// <summary>
        /// 设置父节点中指定名称的子节点的值
        /// </summary>
        /// <param name="parentNode">父节点</param>
        /// <param name="childName">子节点名</param>
        /// <param name="childValue">子节点的值</param>
        public void SetChildValue(XmlNode parentNode, string childName, string childValue)
		{
			if(parentNode != null)
			{
				// A missing child is created and appended as the parent's last child before its
				// text is set.
				XmlNode childNode = GetChild(parentNode, childName);
				if(childNode == null)
				{
					childNode = xmlDoc.CreateNode(XmlNodeType.Element, childName, string.Empty);
					parentNode.AppendChild(childNode);
				}
				if(childNode.FirstChild == null)
				{
					XmlNode newNode = xmlDoc.CreateTextNode(childValue);
					childNode.AppendChild(newNode);
				}
				// As in SetValue, a child whose first node is not text keeps its content.
				if(childNode.FirstChild.NodeType == XmlNodeType.Text)
					childNode.FirstChild.Value = childValue;
			}
		}

        /// <summary>
        /// 获得与当前节点名称相同的下一个节点。
        /// </summary>
        /// <param name="current">当前节点</param>
        /// <returns>与当前节点名称相同的下一个节点</returns>
		public XmlNode GetNext(XmlNode current)
		{
			XmlNode next = null;
			if(current != null)
			{
				string nodeName = current.Name;
				// Scans only the following siblings and skips those with other names, so repeated
				// calls visit all same-named siblings in order.
				XmlNode thenext = current.NextSibling;
				if(thenext != null)
				{
					XmlNode siblingNode = thenext;
					while(siblingNode != null)
					{
						if(nodeName.Equals(siblingNode.Name))
						{
							next = siblingNode;
							break;
						}
						siblingNode = siblingNode.NextSibling;
					}
				}
			}
			return next;
		}

		/// <summary>
		/// 以路径取XmlDocument中对节点(不存在返回Null)
		/// </summary>
		public XmlNode GetXPathNode(string nodePath)
		{
			// The XPath runs with the root element as context, so a relative path such as Memo
			// finds a child of the root, while a path starting with / is evaluated from the
			// document itself.
			return RootNode.SelectSingleNode(nodePath);
		}

        /// <summary>
        /// 以路径取XmlDocument中对节点
        /// </summary>
        /// <param name="nodePath">节点路径，如 /TelleraConfig/Memo</param>
        /// <param name="noExistsCreate">节点不存在是否创建</param>
        /// <returns>取得的节点，如果noExistsCreate为false时可能返回Null</returns>
		public XmlNode GetXPathNode(string nodePath, bool noExistsCreate)
		{
			XmlNode parentNode = RootNode;
			XmlNode retNode = null;
			// Segments are plain element names, not XPath; empty segments from leading, trailing
			// or doubled slashes are dropped, and an empty path leaves retNode null.
			string[] paths = nodePath.Split(new char[]{'/'}, StringSplitOptions.RemoveEmptyEntries);
			if(paths != null)
			{
				foreach(string path in paths)
				{
					// The walk starts below the root element: for a/b it looks for child a of the
					// root, then child b of a.
					retNode = GetChild(parentNode, path);
					if(retNode == null)
					{
						if(!noExistsCreate)
						{
							//实际相当于return retNode = null;
							break;
						}
						else
						{
							// Each missing segment is created and appended, so the following
							// segments build on the new element.
							retNode = XmlDoc.CreateNode(XmlNodeType.Element, path, string.Empty);
							parentNode.AppendChild(retNode);
						}
					}
					parentNode = retNode;
				}
			}
			return retNode;
		}

        /// <summary>
        /// 获取指定父节点中指定名称的多个节点值集合
        /// </summary>
        /// <param name="parentNode">父节点</param>
        /// <param name="nodeName">节点名</param>
        /// <returns>值集合</returns>
        public List<string> GetValueList(XmlNode parentNode, string nodeName)
		{
			List<string> valueList = new List<string>();
			if(parentNode != null)
			{
				//使用GetChild方法是为了得到第一个nodeName相关的子节点
				XmlNode node = GetChild(parentNode, nodeName);
				// GetNext jumps to the next following sibling with the same name, so values come
				// back in document order even when other elements lie between them.
				while(node != null)
				{
					//使用GetValue取得node的值
					valueList.Add(GetValue(node));
                    //得到下一个nodeName相关的子节点
					node = GetNext(node);
				}
			}
			return valueList;
		}

        /// <summary>
        /// 获取指定父节点中的所有子节点集合
        /// </summary>
        /// <param name="parentNode">父节点</param>
        /// <returns>子节点值集合</returns>
        public List<XmlNode> GetNodeList(XmlNode parentNode)
        {
            List<XmlNode> valueList = new List<XmlNode>();
            if (parentNode != null)
            {
                XmlNodeList _nodeList = parentNode.ChildNodes;
                XmlNode _currentNode = null;

                for (int i = 0; i < _nodeList.Count; i++)
                {
                    _currentNode = _nodeList.Item(i);

                    // Only element children are kept; text, comments and other node types are
                    // skipped.
                    if (_currentNode.NodeType == XmlNodeType.Element)
                    {
                        valueList.Add(_currentNode);
                    }
                }
            }
            return valueList;
        }

	}
}
