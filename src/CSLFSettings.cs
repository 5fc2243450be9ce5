/*
 * Keeps the program's settings as one XML document that is read from a file on first use and
 * written back on request. A single shared instance owns the document, and all forms read and edit
 * it through that instance. Callers first get an element through one of the element properties,
 * which create missing elements on demand. They then read or write typed attributes through the
 * static helpers, each of which takes a default for attributes that are absent. Nothing reaches
 * the file until saveSettings writes out the whole document.
 */
using System;
using System.Xml;
using System.IO;

namespace SyncLastFiles
{
    public class CSLFSettings
    {

        /// <summary>
        /// This is a relative name, so both load and save resolve it against the current working
        /// directory.
        /// </summary>
        public const string strSettingsFileName = "SyncLastFiles.xml";
        public const string strDocumentElementName = "Settings";

        public const string strCaption = "Caption";
        public const string strLeftPaneFolder = "LeftPaneFolder";
        public const string strRightPaneFolder = "RightPaneFolder";
        public const string strLeftPaneBackupFolder = "LeftPaneBackupFolder";
        public const string strRightPaneBackupFolder = "RightPaneBackupFolder";
        public const string strSelectDays = "SelectDays";
        public const string strProject = "Project";
        //---form settings---
        public const string strMainForm = "MainForm";
        public const string strLeft = "Left";
        public const string strTop = "Top";
        public const string strWidth = "Width";
        public const string strHeight = "Height";
        public const string strMaximized = "Maximized";
        //----sync form---
        public const string strSyncForm = "SyncForm";
        public const string strLeftPaneWidth = "LeftPaneWidth";
        //--listview columns--
        public const string strColumnFileNameWidth = "FileNameWidth";
        public const string strColumnFilePathWidth = "FilePathWidth";
        public const string strColumnDTWidth = "DTWidth";
        public const string strColumnFileSizeWidth = "FileSizeWidth";
        public const string strLeftFilesPane = "LeftFilesPane";
        public const string strRightFilesPane = "RightFilesPane";


        /// <summary>
        /// The constructor loads the settings at once, so the instance is usable as soon as
        /// getSettingsSingleton returns it.
        /// </summary>
        private CSLFSettings()
        {
            loadSettings();
        }
        //singleton
        private static CSLFSettings settingsSingleton;
        /// <summary>
        /// The instance is created lazily on the first call. Every caller then shares the same
        /// XmlDocument, so edits made by one form are included when any caller saves.
        /// </summary>
        public static CSLFSettings getSettingsSingleton()
        {
            if (settingsSingleton == null)
                settingsSingleton = new CSLFSettings();
            return settingsSingleton;
        }

        private XmlDocument doc;
        /// <summary>
        /// Each call replaces doc with a new document. Elements fetched before a reload stay
        /// attached to the discarded one.
        /// </summary>
        public void loadSettings()
        {
            doc = new XmlDocument();
            // With the resolver cleared, external resources such as DTDs referenced by the file
            // are not fetched while loading.
            doc.XmlResolver = null;
            if (File.Exists(strSettingsFileName))
            {
                TextReader tr = File.OpenText(strSettingsFileName);
                try
                {
                    // A malformed file makes Load throw, and the exception propagates out of the
                    // constructor; the finally block still closes the reader.
                    doc.Load(tr);
                }
                finally
                {
                    tr.Close();
                }
            }
            else
            {
                doc.CreateXmlDeclaration("1.0", System.Text.Encoding.Unicode.EncodingName, "yes");
                // A new document gets an empty root element so that DocumentElement is never null
                // for the element accessors.
                doc.AppendChild(doc.CreateElement(strDocumentElementName));
            }

        }

        public void saveSettings()
        {
            // CreateText creates the file or truncates an existing one, and the whole shared
            // document is then written.
            TextWriter tw = File.CreateText(strSettingsFileName);
            try
            {
                doc.Save(tw);
            }
            finally
            {
                tw.Close();
            }
        }

        public XmlDocument Settings
        {
            get
            {
                // The root must be named Settings; a file with any other root is rejected here
                // rather than at load time.
                if (doc.DocumentElement.LocalName != strDocumentElementName)
                    throw new Exception("Wrong document element:" + doc.DocumentElement.LocalName);
                return doc;
            }
        }

        //helpers
        public static string getAttribute(XmlElement element, string attrname, string defvalue)
        {
            // The default is used only when the attribute is absent; an attribute that exists but
            // is empty returns an empty string.
            XmlAttribute attrValue = element.GetAttributeNode(attrname);
            if (attrValue == null)
                return defvalue;
            return attrValue.Value;
        }
        public static int getAttribute(XmlElement element, string attrname, int defvalue)
        {
            // The integer default goes through its string form. A stored value that is not a valid
            // integer, including an empty one, makes Convert.ToInt32 throw FormatException.
            return Convert.ToInt32(getAttribute(element, attrname, Convert.ToString(defvalue)));
        }

        public static bool getAttribute(XmlElement element, string attrname, bool defvalue)
        {
            // Convert.ToString(bool) yields True or False, which Convert.ToBoolean parses back
            // without regard to case.
            return Convert.ToBoolean(getAttribute(element, attrname, Convert.ToString(defvalue)));
        }

        public static void setAttribute(XmlElement element, string attrname, string newvalue)
        {
            XmlAttribute attrValue = element.GetAttributeNode(attrname);
            if (attrValue == null)
            {
                // The new attribute is created from the shared document, so the element must
                // belong to that same document for the append to succeed.
                attrValue = getSettingsSingleton().doc.CreateAttribute(attrname);
                element.Attributes.Append(attrValue);
            }
            attrValue.Value = newvalue;
        }

        public static void setAttribute(XmlElement element, string attrname, int newvalue)
        {
            setAttribute(element, attrname, Convert.ToString(newvalue));
        }

        public static void setAttribute(XmlElement element, string attrname, bool newvalue)
        {
            setAttribute(element, attrname, Convert.ToString(newvalue));
        }



        //project specific settings

        public static int getSelectDaysAttribute(XmlElement Project)
        {
            // The default is 2 when the project has no SelectDays attribute.
            return getAttribute(Project, CSLFSettings.strSelectDays, 2);
        }

        public static void setSelectDaysAttribute(XmlElement Project, int NewValue)
        {
            setAttribute(Project, CSLFSettings.strSelectDays, NewValue);
        }

		//returns existing element / creates new if missing
		public XmlElement Element(XmlElement parent, string elementname)
		{
			// GetElementsByTagName searches all descendants, not just direct children, and the
			// first match in document order is returned. A missing element is appended, so even a
			// read changes the document.
			XmlNodeList nodes=parent.GetElementsByTagName(elementname);
			if (nodes.Count==0)
			{
				XmlElement el=doc.CreateElement(elementname);
				parent.AppendChild(el);
				return el;
			}
			else
				return (XmlElement)nodes.Item(0);
		}

        public XmlElement MainFormElement
        {
			get
			{
				return Element(doc.DocumentElement, CSLFSettings.strMainForm);
			}
		}
		public XmlElement SyncFormElement
		{
			get
			{
				return Element(doc.DocumentElement, CSLFSettings.strSyncForm);
			}
		}
		public XmlElement SyncLeftPaneElement
		{
			get
			{
				// This element is nested under the SyncForm element and is created along with it
				// if needed.
				return Element(SyncFormElement, CSLFSettings.strLeftFilesPane);
			}
		}
		public XmlElement SyncRightPaneElement
		{
			get
			{
				return Element(SyncFormElement, CSLFSettings.strRightFilesPane);
			}
		}
    }
}
