/*
 * Loads, builds and saves an XML file of manual-mode settings that is kept on disk with each child
 * of its root element encrypted by Triple DES. The constructor looks for the file in a Data folder
 * under an install directory read from the registry. It decrypts the file in memory and picks out
 * the Manual element. If any of that fails, it calls CreateManualFile, which copies the manual
 * node out of a freshly built base configuration into a new document. SaveConfigureFileWithEncrypt
 * writes an encrypted clone, so LoadDoc stays readable for further edits.
 * TrippleDESDocumentEncryption derives its key and IV from a name string and swaps each child
 * element for an EncryptedData element and back.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace TorvoTix
{
    /// <summary>
    /// Xmlfilepath, LoadDoc and g_OverClockModeNode are not declared here, so they are inherited. A
    /// non-null g_OverClockModeNode marks a usable document.
    /// </summary>
    public class ROGTurboGearManualConfiguration : ROGTurboGearConfiguration
    {
        /// <summary>
        ///     利用登錄檔取得Ｒｏｇ　Ｇａｍｉｎｇ　Ｃｅｎｔｅｒ的路徑
        /// </summary>
        /// <returns>Ｒｏｇ　Ｇａｍｉｎｇ　Ｃｅｎｔｅｒ的路徑</returns>
        public static string GetValraRenPath()
        {
            // Stays empty when the key or its value is missing or when any registry call throws,
            // so callers get an empty string rather than an exception.
            var installedDir = string.Empty;
            try
            {
                //Regedit ..
                //取得Ｒｏｇ　Ｇａｍｉｎｇ　Ｃｅｎｔｅｒ的路徑
                var local = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                if (local != null)
                {
                    //BRIVERIA SOFTWARE
                    var regkeyBRIVERIA = local.OpenSubKey(@"SOFTWARE\BRIVERIA\ROG Gaming Center", false);
                    if (regkeyBRIVERIA != null)
                    {
                        // GetValue falls back to the empty string when the value is absent. The
                        // constructor appends "Data" to the result with no separator, so a stored
                        // directory is expected to end with a backslash.
                        installedDir = regkeyBRIVERIA.GetValue("InstalledDir", string.Empty).ToString();
                        regkeyBRIVERIA.Close();
                    }
                    local.Close();
                }
            }
            catch (Exception)
            {
            }
            return installedDir;
        }

        /// <summary>
        ///     Ｒｏｇ　Ｔｕｒｂｏ　Ｇｅａｒ　Ｍａｎｕａｌ
        /// </summary>
        public ROGTurboGearManualConfiguration()
        {
            try
            {
                //讀取ROG Turbo Gear模式組態Xml檔 路徑C:\Program Files (x86)\Asus\ROG Gaming Center\Data\     
                var CreateDataFolderPath = string.Concat(GetValraRenPath(), "Data");

                //如果檔案目錄不存在，則創建目錄
                var dataFolderInfo = new DirectoryInfo(CreateDataFolderPath);

                // Reset first so that every failure path reaching the finally block sees null and
                // rebuilds the file.
                g_OverClockModeNode = null;
                if (!dataFolderInfo.Exists)
                {
                    dataFolderInfo.Create();
                }
                Xmlfilepath = string.Format("{0}\\ROGTurboGearManual.xml", CreateDataFolderPath);
                if (File.Exists(Xmlfilepath))
                {
                    var docmanual = new XmlDocument();
                    // A null resolver keeps Load from fetching external DTDs or entities
                    // referenced by the file.
                    docmanual.XmlResolver = null;
                    docmanual.Load(Xmlfilepath);
                    // The same name string is used when saving, so the key and IV match the ones
                    // the file was written with.
                    var docdecrypt = new TrippleDESDocumentEncryption(docmanual, "ROGManualParameter");
                    // DecryptAll returns false when the document has more than one top-level node,
                    // such as an XML declaration beside the root. A child element that is not
                    // valid EncryptedData throws, and the exception lands in the catch below.
                    if (docdecrypt.DecryptAll())
                    {
                        // Clear disposes the Triple DES instance once decryption is done. This
                        // helper object is not used again.
                        docdecrypt.Clear();
                        LoadDoc = docmanual;
                        // Stays null if the decrypted document has no Manual element under the
                        // root, and that also triggers recreation.
                        g_OverClockModeNode =
                            (XmlElement) LoadDoc.SelectSingleNode("BRIVERIA_ROG_GAMING_CENTER/Manual");
                    }
                }
            }
            catch (Exception)
            {
                //載入或接收檔案不存在時，另創建一個ＲＯＧ　Ｔｕｒｂｏ　Ｇｅａｒ　Ｍａｎｕａｌ　Ｘｍｌ檔
                g_OverClockModeNode = null;
            }
            finally
            {
                // Runs after success and failure alike. A missing file, failed decryption, load
                // error or absent Manual node all end here and rebuild the file.
                if (g_OverClockModeNode == null)
                {
                    CreateManualFile(Xmlfilepath);
                }
            }
        }

        /// <summary>
        ///     判定初始化是否已經完成
        /// </summary>
        public bool IsInitialization
        {
            // True once the constructor has either loaded a Manual node or had CreateManualFile
            // build one.
            get { return g_OverClockModeNode != null; }
        }

        /// <summary>
        ///     表示儲存並加密
        /// </summary>
        public void SaveConfigureFileWithEncrypt()
        {
            // Encrypts a deep clone of LoadDoc and writes it to Xmlfilepath, so the in-memory
            // document stays plain and can be edited and saved again. The key is cleared only when
            // the save reports success.
            var enctyptor = new TrippleDESDocumentEncryption(LoadDoc, "ROGManualParameter");
            if (enctyptor.EncryptAllWithSave(Xmlfilepath))
            {
                enctyptor.Clear();
            }
        }

        /// <summary>
        ///     表示創建使用者手動模式資料檔
        /// </summary>
        /// <param name="XmlfilePath">目前產生手動模式的Ｘｍｌ檔路徑</param>
        /// <returns>
        /// Ｔｒｕｅ ＝＝＞表示成功
        /// Ｆａｌｓｅ＝＝＞表示失敗
        /// </returns>
        public bool CreateManualFile(string XmlfilePath)
        {
            // The path used is the Xmlfilepath field. Any exception, or a base configuration that
            // fails either check, returns false with the old file already deleted and
            // g_OverClockModeNode left unchanged.
            try
            {
                //先移除所有檔案
                if (File.Exists(Xmlfilepath))
                {
                    File.Delete(Xmlfilepath);
                }


                // A separate base configuration supplies the node that is copied below.
                var configuration = new ROGTurboGearConfiguration(true);

                //判定原本的ＣＰＵ　ＯＣ　Ｍｏｄｅ是否能進行複製
                if ((configuration.CPUModelIsMatch()) && (configuration.SelectedOverClockMode(OverClockModeDefinition.MANUAL)))
                {
                    // A new document replaces LoadDoc, holding the root element with the copied
                    // node as its only child. This is the shape the constructor looks for on the
                    // next load.
                    LoadDoc = new XmlDocument();
                    XmlNode newRootNode = LoadDoc.CreateElement("BRIVERIA_ROG_GAMING_CENTER");
                    LoadDoc.AppendChild(newRootNode);
                    // ImportNode with deep set to true is needed because the source node belongs
                    // to another document, and AppendChild would throw for a foreign node.
                    var importedNode = LoadDoc.ImportNode(configuration.GetOverClockModeNode, true);
                    newRootNode.AppendChild(importedNode);

                    // Setting this makes IsInitialization true before the encrypted save runs.
                    g_OverClockModeNode = (XmlElement) importedNode;
                    SaveConfigureFileWithEncrypt();
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
    }

    /// <summary>
    /// Encrypts or decrypts, in place, each direct child of a document's single top-level node. The
    /// top-level node itself always stays readable.
    /// </summary>
    internal class TrippleDESDocumentEncryption
    {
        /// <summary>
        /// Formatted with the mode name. The result must be at least 31 characters long, or the
        /// Substring calls in the constructor throw.
        /// </summary>
        private static string KeyFormate = "{0}_ENCRYPTION_KEY_SEED_PLACEHOLDER";

        /// <summary>
        /// One algorithm instance serves every Encrypt and Decrypt call on this object until Clear.
        /// </summary>
        protected TripleDES algValue = new TripleDESCryptoServiceProvider();
        protected XmlDocument docValue;

        public TrippleDESDocumentEncryption(XmlDocument Doc, string NBModeName)
        {
            docValue = Doc;
            var seedStr = string.Format(KeyFormate, NBModeName);
            // The key is the first 24 ASCII characters, a 192-bit three-key Triple DES key. The IV
            // is the 8 characters starting at index 23, so character 23 appears in both. ASCII
            // encoding turns any non-ASCII character in the name into '?'.
            algValue.Key = Encoding.ASCII.GetBytes(seedStr.Substring(0, 24));
            algValue.IV = Encoding.ASCII.GetBytes(seedStr.Substring(23, 8));
        }

        /// <summary>
        ///     釋放TripleDES的資源
        /// </summary>
        public void Clear()
        {
            // Clear disposes the algorithm, so later Encrypt or Decrypt calls on this object fail.
            if (algValue != null)
            {
                algValue.Clear();
            }
        }

        /// <summary>
        ///     表示加密整個Ｘｍｌ檔
        /// </summary>
        public bool EncryptAll()
        {
            var IsEncryptOK = false;
            XmlNode mainNode = null;
            // Requires exactly one top-level node. An XML declaration or comment next to the root
            // makes this return false with no changes made.
            if ((docValue != null) && (docValue.ChildNodes.Count == 1))
            {
                mainNode = docValue.ChildNodes[0];
            }

            if (mainNode != null)
            {
                //開始進行加密：逐一加密所有子節點
                for (var index = 0; index < mainNode.ChildNodes.Count; index++)
                {
                    // Each child element is swapped for its EncryptedData element at the same
                    // position, so the index still reaches the next sibling.
                    Encrypt(mainNode.ChildNodes[index]);
                }
                IsEncryptOK = true;
            }
            return IsEncryptOK;
        }

        /// <summary>
        ///     表示加密整個Ｘｍｌ檔
        /// </summary>
        /// <param name="SavePath">儲存路徑</param>
        public bool EncryptAllWithSave(string SavePath)
        {
            var IsEncryptOK = false;
            XmlNode mainNode = null;
            XmlDocument newSaveFileDoc = null;
            if ((docValue != null) && (docValue.ChildNodes.Count == 1))
            {
                // Cloning leaves docValue untouched; only the clone is encrypted and saved.
                newSaveFileDoc = (XmlDocument) docValue.CloneNode(true);
                mainNode = newSaveFileDoc.ChildNodes[0];
            }

            if ((mainNode != null) && (newSaveFileDoc != null))
            {
                //開始進行加密：逐一加密所有子節點
                for (var index = 0; index < mainNode.ChildNodes.Count; index++)
                {
                    Encrypt(mainNode.ChildNodes[index]);
                }
                // Save exceptions, such as a missing folder or no write access, pass up to the
                // caller.
                newSaveFileDoc.Save(SavePath);

                IsEncryptOK = true;
            }
            return IsEncryptOK;
        }

        /// <summary>
        ///     加密目前選到的XML Element
        /// </summary>
        /// <param name="Element">要加密的XML Element</param>
        public void Encrypt(XmlNode Element)
        {
            // With content set to false, the whole element including its tag is encrypted, and
            // Type is set to the Element URI to match. Decrypt therefore restores the full
            // element.
            var nodeBuf = Element as XmlElement;

            // During a save, the element belongs to the clone rather than docValue. EncryptData
            // only serializes the element, and ReplaceElement works through the element's own
            // parent.
            var xmlDesEncrypt = new EncryptedXml(docValue);
            var encryptedElement = xmlDesEncrypt.EncryptData(nodeBuf, algValue, false);
            var encryptedData = new EncryptedData();
            encryptedData.Type = EncryptedXml.XmlEncElementUrl;
            encryptedData.EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncTripleDESUrl);
            encryptedData.CipherData = new CipherData();
            encryptedData.CipherData.CipherValue = encryptedElement;
            EncryptedXml.ReplaceElement(nodeBuf, encryptedData, false);
        }

        /// <summary>
        ///     解密整個Ｘｍｌ檔
        /// </summary>
        /// <returns>傳回解密整個Ｘｍｌ檔成功或失敗</returns>
        public bool DecryptAll()
        {
            var IsDecryptOK = false;
            XmlNode mainNode = null;
            // Returns true whenever the single-top-node check passes. Non-element children such as
            // whitespace or comments are skipped by Decrypt, while an element that is not valid
            // EncryptedData throws.
            if ((docValue != null) && (docValue.ChildNodes.Count == 1))
            {
                mainNode = docValue.ChildNodes[0];
            }

            if (mainNode != null)
            {
                //開始進行解密：逐一解密所有子節點
                for (var index = 0; index < mainNode.ChildNodes.Count; index++)
                {
                    Decrypt(mainNode.ChildNodes[index]);
                }
                IsDecryptOK = true;
            }
            return IsDecryptOK;
        }

        /// <summary>
        ///     解密指定名稱的XML Element
        /// </summary>
        /// <param name="ElementName">要取得的XML Element名稱</param>
        /// <returns>傳回解密成功的XML Element其他為Ｎｕｌｌ</returns>
        public XmlElement Decrypt(string ElementName)
        {
            // Decrypts every child, not only the named one, and keeps looking after a match. With
            // duplicate names the last match wins. Returns null when nothing matches or the shape
            // check fails.
            XmlElement decryptedELement = null;
            XmlNode mainNode = null;
            if ((docValue != null) && (docValue.ChildNodes.Count == 1))
            {
                mainNode = docValue.ChildNodes[0];
            }

            if (mainNode != null)
            {
                //開始進行解密：逐一解密所有子節點
                for (var index = 0; index < mainNode.ChildNodes.Count; index++)
                {
                    Decrypt(mainNode.ChildNodes[index]);
                    if (mainNode.ChildNodes[index].Name == ElementName)
                    {
                        decryptedELement = mainNode.ChildNodes[index] as XmlElement;
                    }
                }
            }
            return decryptedELement;
        }

        /// <summary>
        ///     解密目前選到的XML Element
        /// </summary>
        /// <param name="Element">要解密的XML Element</param>
        public void Decrypt(XmlNode Element)
        {
            var encryptedElement = Element as XmlElement;

            if (encryptedElement != null)
            {
                var ed = new EncryptedData();
                // LoadXml reads the cipher value from the element. The key always comes from
                // algValue, not from the file.
                ed.LoadXml(encryptedElement);

                var exD = new EncryptedXml();
                var decryptedData = exD.DecryptData(ed, algValue);
                // ReplaceData puts the decrypted element where the EncryptedData element was, in
                // the same document.
                exD.ReplaceData(encryptedElement, decryptedData);
            }
        }
    }
}
