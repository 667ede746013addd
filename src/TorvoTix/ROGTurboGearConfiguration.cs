/*
 * Loads ROGTurboGear.xml from a folder once, in the constructor, through the inherited XmlHelper
 * and records whether that worked; every other member reads the loaded document or the registry.
 * Version, required version and CPU model are attributes of the root element.
 * SelectedOverClockMode must run before GetOverClockModeNode yields a node, and a failed selection
 * keeps whatever node was selected before.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Xml;

namespace TorvoTix
{
    /// <summary>
    ///     超頻模式定義
    /// </summary>
    public enum OverClockModeDefinition
    {
        MANUAL
    }

    /// <summary>
    ///     ＲＯＧ　Ｔｕｒｂｏ　Ｇｅａｒ組態表(ROGTurboGear.xml)
    /// </summary>
    public class ROGTurboGearConfiguration : XmlHelper
    {
        /// <summary>
        ///     組態表的檔案名稱
        /// </summary>
        private const string ConfigureFileName = "ROGTurboGear.xml";

        /// <summary>
        ///     目前選取的超頻模式節點
        /// </summary>
        protected XmlElement g_OverClockModeNode;

        /// <summary>
        ///     組態表是否已經載入
        /// </summary>
        private bool g_IsLoadCompleted;

        /// <summary>
        ///     不載入任何組態表
        /// </summary>
        public ROGTurboGearConfiguration()
        {
        }

        /// <summary>
        ///     載入Ｒｏｇ　Ｇａｍｉｎｇ　Ｃｅｎｔｅｒ安裝目錄Data下的組態表
        /// </summary>
        /// <param name="AlwaysCreate">檔案不存在時是否要創建</param>
        public ROGTurboGearConfiguration(bool AlwaysCreate)
            : this(string.Concat(ROGTurboGearManualConfiguration.GetValraRenPath(), "Data"), AlwaysCreate)
        {
        }

        /// <summary>
        ///     載入指定目錄下的組態表
        /// </summary>
        /// <param name="FolderPath">組態表所在的目錄</param>
        /// <param name="AlwaysCreate">檔案不存在時是否要創建</param>
        public ROGTurboGearConfiguration(string FolderPath, bool AlwaysCreate)
        {
            // Path.Combine inserts a separator only when FolderPath does not already end with one;
            // this line is the only place the load flag is set.
            g_IsLoadCompleted = InitialXml(Path.Combine(FolderPath, ConfigureFileName), AlwaysCreate);
        }

        /// <summary>
        ///     組態表的版本
        /// </summary>
        public string GetConfigureVersion
        {
            get { return GetRootAttributeValue("Version"); }
        }

        /// <summary>
        ///     組態表需要的Ｒｏｇ　Ｇａｍｉｎｇ　Ｃｅｎｔｅｒ版本
        /// </summary>
        public string RequiredROGGCVersion
        {
            get { return GetRootAttributeValue("RequiredROGGCVersion"); }
        }

        /// <summary>
        ///     組態表的全路徑
        /// </summary>
        public string LoadXMLFilePath
        {
            get { return Xmlfilepath; }
        }

        /// <summary>
        ///     目前選取的超頻模式節點
        /// </summary>
        public XmlElement GetOverClockModeNode
        {
            get { return g_OverClockModeNode; }
        }

        /// <summary>
        ///     判定組態表是否已經載入
        /// </summary>
        public bool IsLoadCompleted()
        {
            return g_IsLoadCompleted;
        }

        /// <summary>
        ///     判定組態表的ＣＰＵ型號是否符合本機的處理器
        /// </summary>
        public bool CPUModelIsMatch()
        {
            // An empty or missing CPUModel gives false; without that check it would match any
            // processor, since Contains of an empty string is always true. E.g. i9-8950HK is found
            // in Intel(R) Core(TM) i9-8950HK CPU @ 2.90GHz; the comparison is case-sensitive.
            var cpuModel = GetRootAttributeValue("CPUModel");
            var processorName = string.Empty;
            try
            {
                // The registry is read on every call, so a changed processor name changes the
                // answer; any failure is swallowed and leaves the name empty, which gives false.
                var local = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                var regkeyCPU = local.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0", false);
                if (regkeyCPU != null)
                {
                    // A missing value gives the empty default.
                    processorName = regkeyCPU.GetValue("ProcessorNameString", string.Empty).ToString();
                    regkeyCPU.Close();
                }
                local.Close();
            }
            catch (Exception)
            {
            }
            return (!string.IsNullOrEmpty(cpuModel)) && processorName.Contains(cpuModel);
        }

        /// <summary>
        ///     選取指定的超頻模式節點
        /// </summary>
        /// <param name="Mode">要選取的超頻模式</param>
        /// <returns>組態表內有此模式的節點＝＝＞Ｔｒｕｅ</returns>
        public bool SelectedOverClockMode(OverClockModeDefinition Mode)
        {
            var modeName = string.Empty;
            // Only MANUAL is mapped; it names the element Manual.
            switch (Mode)
            {
                case OverClockModeDefinition.MANUAL:
                    modeName = "Manual";
                    break;
            }

            XmlElement modeNode = null;
            // With no loaded document nothing is selected and false is returned.
            if (LoadDoc != null)
            {
                // The path is taken from the document, so the root must be
                // BRIVERIA_ROG_GAMING_CENTER and only its direct children named Manual count; the
                // first one wins.
                modeNode = LoadDoc.SelectSingleNode("BRIVERIA_ROG_GAMING_CENTER/" + modeName) as XmlElement;
            }
            if (modeNode != null)
            {
                g_OverClockModeNode = modeNode;
                return true;
            }
            return false;
        }
    }
}
