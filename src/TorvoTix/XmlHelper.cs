/*
 * Keeps one XML document with a fixed top-level element name, a selected child of that root, and
 * the path the document is saved to. Callers load it either through the FileName constructor,
 * which looks in a Data folder beside the running executable, or through InitialXml with a full
 * path. Either way can instead start an empty root, which is written only when FlushXml runs.
 * SelectElement or AddElement choose the child that GetAttributeValue and SetAttributeValue then
 * work on, while the Root methods read and write attributes on the root itself. Files are read and
 * written as plain XML.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace TorvoTix
{
    /// <summary>
    /// 作為XML輔助處理器(延展)
    /// </summary>
    public class XmlHelper
    {
        /// <summary>
        /// 目前持有的記錄檔全名
        /// </summary>
        protected string Xmlfilepath;

        /// <summary>
        /// 已經載入的XML文件
        /// </summary>
        protected XmlDocument LoadDoc;


        /// <summary>
        /// 持有的根Ｘｍｌ
        /// </summary>
        private XmlNode rootNode;

        /// <summary>
        /// 取得目前記錄檔內的個數
        /// </summary>
        public int Count
        {
            // A value of -1 means no root is held, which is distinct from 0 for a root with no
            // children.
            get
            {
                if (rootNode != null)
                {
                    return rootNode.ChildNodes.Count;
                }
                return -1;
            }
        }

        /// <summary>
        /// 目前選取的XMLElement
        /// </summary>
        private XmlElement g_SelectedElement;

        /// <summary>
        /// 目前選取的元素所在的位置編號
        /// </summary>
        protected int SelectedElementIndex
        {
            get { return g_SelectedIndex; }
            set
            {
                // An index at or past the end is ignored and the old selection is kept. The cast
                // throws InvalidCastException if the child at that index is a comment or another
                // non-element node.
                if ((rootNode != null) && (rootNode.ChildNodes.Count > value))
                {
                    g_SelectedElement = (XmlElement) rootNode.ChildNodes[value];
                    g_SelectedIndex = value;
                }
            }
        }

        /// <summary>
        /// 目前選取的XML元素的編號
        /// </summary>
        private int g_SelectedIndex = (-1);

        /// <summary>
        /// XML檔輔助元件
        /// </summary>
        protected XmlHelper()
        {
        }

        /// <summary>
        ///  XML檔輔助元件
        /// </summary>
        /// <param name="FileName">XML檔案名稱</param>
        protected XmlHelper(string FileName)
        {
            try
            {
                //取得執行檔的目錄
                var execAssmeblyDire = Path.GetDirectoryName(Process.GetCurrentProcess().Modules[0].FileName) + @"\Data";
                if (!Directory.Exists(execAssmeblyDire))
                {
                    Directory.CreateDirectory(execAssmeblyDire);
                }

                LoadDoc = new XmlDocument();
                // A null resolver keeps Load from fetching external DTDs or entities.
                LoadDoc.XmlResolver = null;

                Xmlfilepath = execAssmeblyDire + @"\" + FileName;

                // When the file is absent, rootNode stays null and the finally block creates an
                // empty root. Nothing reaches disk until FlushXml.
                if (File.Exists(Xmlfilepath))
                {
                    LoadDoc.Load(Xmlfilepath);
                    rootNode = LoadDoc.SelectSingleNode("BRIVERIA_ROG_GAMING_CENTER");
                }
            }
            catch (Exception)
            {
                rootNode = null;
            }
            finally
            {
                // Runs whether the try completed or threw.
                if (rootNode == null)
                {
                    if (LoadDoc == null)
                    {
                        LoadDoc = new XmlDocument();
                    }
                    //創建新的XML資料文件，供稍候使用
                    rootNode = LoadDoc.CreateElement("BRIVERIA_ROG_GAMING_CENTER");
                    LoadDoc.AppendChild(rootNode);
                }
            }
        }

        /// <summary>
        /// 初始化目前的會話指標
        /// </summary>
        /// <param name="filePath">要指定的Ｘｍｌ路徑(全路徑)</param>
        /// <param name="AlwaysCreate">是否要創建檔案:Ｔｒｕｅ：＝＝＞表示會創建檔案如果指定的檔不存在：Ｆａｌｓｅ＝＝＞反之</param>
        protected bool InitialXml(string filePath, bool AlwaysCreate)
        {
            // Returns true when a file was loaded or an empty root was started.
            var isloadsuccess = false;
            try
            {
                //判定檔案是否存在：存在＝＝＞進行讀取
                if (File.Exists(filePath))
                {
                    //初始化相關變數
                    LoadDoc = new XmlDocument();
                    LoadDoc.XmlResolver = null;
                    LoadDoc.Load(filePath);
                    rootNode = LoadDoc.SelectSingleNode("BRIVERIA_ROG_GAMING_CENTER");
                    isloadsuccess = true;
                    // Xmlfilepath is set only after a successful load, and the finally block
                    // depends on that.
                    Xmlfilepath = filePath;
                }
            }
            catch (Exception)
            {
                // A failed load leaves both fields null, so Count returns -1 and FlushXml and
                // RemoveAll do nothing.
                rootNode = null;
                LoadDoc = null;
            }
            finally
            {
                if (rootNode == null)
                {
                    // An empty document is created only when requested and when no earlier call
                    // has set a path. Example: a first call on a missing file with AlwaysCreate
                    // true returns true, starts a new root and records filePath. The same call
                    // after a file was loaded returns false with rootNode null. A loaded file
                    // without the expected root returns true with rootNode null.
                    if (AlwaysCreate && (string.IsNullOrEmpty(Xmlfilepath)))
                    {
                        //創建新的XML Ｒｏｏｔ文件，供稍候使用
                        LoadDoc = new XmlDocument();
                        rootNode = LoadDoc.CreateElement("BRIVERIA_ROG_GAMING_CENTER");
                        LoadDoc.AppendChild(rootNode);

                        isloadsuccess = true;
                        Xmlfilepath = filePath;
                    }
                }
            }
            return isloadsuccess;
        }

        /// <summary>
        /// 選取指定名稱的節點
        /// </summary>
        /// <param name="NodeName">要指定的節點名稱</param>
        /// <returns>選取的節點在ＸｍｌＲｏｏｔ內的編號</returns>
        protected int SelectElement(string NodeName)
        {
            // Returns the index of the first child with that name, and selects it. If none exists,
            // a new child is added and selected. The result is -1 only when no root is held.
            var myret = (-1);
            if (rootNode != null)
            {
                for (var nodeIndex = 0; nodeIndex < rootNode.ChildNodes.Count; nodeIndex++)
                {
                    //判定是否找到有名稱是 NodeName 的節點 ...
                    if (rootNode.ChildNodes[nodeIndex].Name == NodeName)
                    {
                        SelectedElementIndex = nodeIndex;
                        myret = nodeIndex;
                        break;
                    }
                }

                //判定是否找到指定的節點?沒==＞進行新增指定的節點
                if (myret == (-1))
                {
                    myret = AddElement(NodeName, true);
                }
            }
            return myret;
        }

        /// <summary>
        /// 新增指定名稱的元素
        /// </summary>
        /// <param name="NodeName">要新增的節點名稱</param>
        /// <param name="IsSelectElement">是否要選取此新增的節點進行後續的操作</param>
        /// <returns>剛剛新增節點的編號</returns>
        protected int AddElement(string NodeName, bool IsSelectElement)
        {
            var mysel = (-1);
            if (rootNode != null)
            {
                // Duplicates are allowed. The new element is always appended last, so its index is
                // the child count minus one.
                var createReturnElement = LoadDoc.CreateElement(NodeName);
                rootNode.AppendChild(createReturnElement);
                mysel = rootNode.ChildNodes.Count - 1;

                //設定新選取的節點
                if (IsSelectElement)
                {
                    SelectedElementIndex = mysel;
                }
            }
            return mysel;
        }

        /// <summary>
        /// 取得目前選取的XML元素屬性值
        /// </summary>
        /// <param name="AttributeName">要指定的屬性名稱</param>
        /// <returns>傳回取得到的XML屬性值</returns>
        protected string GetAttributeValue(string AttributeName)
        {
            var strRet = string.Empty;
            if (g_SelectedElement != null)
            {
                // GetAttribute returns the empty string for a missing attribute, so callers cannot
                // tell a missing attribute from no selection.
                strRet = g_SelectedElement.GetAttribute(AttributeName);
            }
            return strRet;
        }

        /// <summary>
        /// 設定目前選取的XML元素屬性值
        /// </summary>
        /// <param name="AttributeName">要指定的屬性名稱</param>
        /// <param name="AttributeValue">要指定的屬性值</param>
        protected void SetAttributeValue(string AttributeName, string AttributeValue)
        {
            // Without a selection, the value is silently dropped.
            if (g_SelectedElement != null)
            {
                g_SelectedElement.SetAttribute(AttributeName, AttributeValue);
            }
        }

        /// <summary>
        ///  取得到目前的Ｘｍｌ最大ＲＯＯＴ下內的屬性
        /// </summary>
        /// <param name="AttributeName">指定的屬性名稱</param>
        /// <returns>傳回取得的最大ＲＯＯＴ下屬性</returns>
        protected string GetRootAttributeValue(string AttributeName)
        {
            var strRet = string.Empty;

            XmlElement mSelectedElement = null;

            if (rootNode != null)
            {
                // Works on the root element itself rather than the selected child. The result is
                // the empty string when no root is held.
                mSelectedElement = rootNode as XmlElement;
            }

            if (mSelectedElement != null)
            {
                strRet = mSelectedElement.GetAttribute(AttributeName);
            }

            return strRet;
        }

        /// <summary>
        ///  設定目前的Ｘｍｌ最大ＲＯＯＴ下內的屬性
        /// </summary>
        /// <param name="AttributeName">指定的屬性名稱</param>
        /// <param name="AttributeValue">指定的屬性值</param>
        protected void SetRootAttributeValue(string AttributeName, string AttributeValue)
        {
            XmlElement mSelectedElement = null;
            if (rootNode != null)
            {
                mSelectedElement = rootNode as XmlElement;
            }

            if (mSelectedElement != null)
            {
                // Changes stay in memory until FlushXml.
                mSelectedElement.SetAttribute(AttributeName, AttributeValue);
            }
        }

        /// <summary>
        ///  提交目前開啟的XML檔寫入
        /// </summary>
        public void FlushXml()
        {
            if (LoadDoc != null)
            {
                // Saves the whole document as plain XML to Xmlfilepath, overwriting the file.
                LoadDoc.Save(Xmlfilepath);
            }
        }

        /// <summary>
        /// 清除目前ＲＯＯＴ底下的所有節點
        /// </summary>
        public void RemoveAll()
        {
            if (LoadDoc != null)
            {
                // Clears every child, including any declaration, and a fresh empty root takes
                // their place. The selected element and index are left as they were.
                LoadDoc.RemoveAll();
                rootNode = LoadDoc.CreateElement("BRIVERIA_ROG_GAMING_CENTER");
                LoadDoc.AppendChild(rootNode);
            }
        }

        /// <summary>
        /// 清除目前的ＸＭＬ資料
        /// </summary>
        public void Close()
        {
            // Only the document is dropped. rootNode and the selection still refer to the old
            // nodes, and FlushXml and RemoveAll do nothing afterwards.
            LoadDoc = null;
        }
    }
}
