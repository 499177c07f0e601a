/*
 * Reads and writes single named elements in an XML settings file kept next to the executable. The
 * typed getters all read through GetXMLValue on FileName, trim the text, and fall back to the
 * caller's default when it is empty or will not parse. NewXMLValue uses ExistXMLElement to choose
 * between updating an element in place and appending a new one. Each method loads the file fresh
 * and saves it again, so no document is held between calls, and every lookup takes the first
 * element with that tag anywhere in the tree.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
using System.Windows.Forms;

namespace jaltelio
{
    public class XML
    {
        /// <summary>
        /// Executable directory with a trailing backslash, so file names can be appended by plain
        /// concatenation.
        /// </summary>
        public static string ExeFilePath = Path.GetDirectoryName(Application.ExecutablePath) + "\\";
        //=== KONFIGURĀCIJAS VĀRDU DEFINĪCIJAS ====
        public static string FileName = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Config.xml");
        
        public static string GetStringValue(string Element, string DefaultValue = "")
        {
            // An empty result stands for a missing file, a missing element or an empty value
            // alike, and all of them give DefaultValue.
            string s = XML.GetXMLValue(XML.FileName, Element).Trim();
            if (s.Length > 0) return s; else return DefaultValue;
        }
        public static int GetIntValue(string Element, int DefaultValue = 0)
        {
            string s = XML.GetXMLValue(XML.FileName, Element).Trim();
            int i = DefaultValue;
            // TryParse sets i to 0 when it fails, so the else branch is what returns the default:
            // "abc" with default 5 gives 5, not 0.
            if (Int32.TryParse(s, out i)) return i; else return DefaultValue;
        }

        public static double GetDoubleValue(string Element, double DefaultValue = 0)
        {
            string s = XML.GetXMLValue(XML.FileName, Element).Trim();
            double v = DefaultValue;
            // Double.TryParse uses the current culture, so whether "1.5" parses depends on that
            // culture's decimal separator.
            if (Double.TryParse(s, out v)) return v; else return DefaultValue;
        }
        

        /// <summary>
        /// Atgriež 
        /// </summary>
        /// <param name="Element"></param>
        /// <returns>FALSE (0) / true (SET) / default param</returns>
        public static bool GetBoolValue(string Element, bool DefaultValue = false)
        {
            string s = XML.GetXMLValue(XML.FileName, Element).Trim();

            // Any non-empty text other than "true" (any case) or "1" gives false, e.g. "yes" or
            // "0", and the default is used only for empty text.
            if (s.Length > 0)
                return (s.Equals("true", StringComparison.OrdinalIgnoreCase) || s.Equals("1"));
            else
                return DefaultValue;
        }

        public static bool NewXMLValue(string FileName, string Element, string Value)
        {
            try
            {
                // Updating an existing element instead of always inserting keeps a tag from
                // appearing twice; lookups read only the first match.
                if (ExistXMLElement(FileName, Element))
                {
                    SetXMLValue(FileName, Element, Value);
                }
                else
                {
                    InsertXMLValue(FileName, Element, Value);
                }

                return true;
            }
            catch (FileNotFoundException)
            {
                // A missing file is created by InsertXMLValue, but the call still reports false.
                InsertXMLValue(FileName, Element, Value);
                return false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Always appends a new child to the root element without checking for an existing element
        /// of the same name.
        /// </summary>
        static bool InsertXMLValue(string FileName, string Element, string Value)
        {
            try
            {
                XmlDocument document = new XmlDocument();
                // With no resolver, external DTDs and entities are not fetched while the file
                // loads.
                document.XmlResolver = null;
                XmlNode node;
                XmlElement menuItem;

                try
                {
                    document.Load(FileName);
                }
                catch (FileNotFoundException)
                {
                    // izvedojam failu ar sakotnējo konfigurāciju
                    XmlTextWriter textWriter = new XmlTextWriter(FileName, System.Text.Encoding.UTF8);
                    textWriter.Formatting = Formatting.Indented;

                    textWriter.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
                    textWriter.WriteStartElement("Settings");
                    // Closing the writer ends the open Settings element, leaving an empty root
                    // that the next Load can read.
                    textWriter.Close();

                    document.Load(FileName);
                }

                node = document.DocumentElement;
                menuItem = document.CreateElement(Element);

                menuItem.InnerText = Value;
                node.AppendChild(menuItem);
                document.Save(FileName);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return false;
            }
        }

        static bool SetXMLValue(string FileName, string Element, string Value)
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            string documentContent;
            try
            {
                document.Load(FileName);
            }
            catch (FileNotFoundException)
            {
                documentContent = string.Empty;
                MessageBox.Show("[ERROR] File not Found: " + FileName);
                return false;
            }
            try
            {
                XmlNodeList xmlNodes = document.GetElementsByTagName(Element);
                // If no element matches, the indexer returns null and the NullReferenceException
                // goes to the catch below, which shows it and returns false.
                xmlNodes[0].InnerText = Value;

                document.Save(FileName);

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return false;
            }
        }

        public static bool RemoveXMLValue(string FileName, string Element)
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            string documentContent;
            try
            {
                document.Load(FileName);
            }
            catch (FileNotFoundException)
            {
                documentContent = string.Empty;
                MessageBox.Show("[ERROR] File not Found: " + FileName);
                return false;
            }
            try
            {
                XmlNodeList xmlNodes = document.GetElementsByTagName(Element);

                // Only the first matching element is removed; later duplicates stay in the file.
                xmlNodes[0].ParentNode.RemoveChild(xmlNodes[0]);

                document.Save(FileName);

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return false;
            }
        }


        public static string GetXMLValue(string FileName, string Element)
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            try
            {
                document.Load(FileName);
            }
            catch (FileNotFoundException)
            {
                // Reading from a missing file creates it with a creation-time element, so the
                // first lookup on a fresh install also writes the config file.
                InsertXMLValue(FileName, "ConfigFileCreatedDateTime", DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString());
                return string.Empty;
            }
            catch
            {
                // Any other load failure, such as malformed XML, is treated like a missing value.
                return string.Empty;
            }

            try
            {
                XmlNodeList xmlNodes = document.GetElementsByTagName(Element);

                // A missing element makes xmlNodes[0] null, and the resulting exception is turned
                // into an empty string.
                return xmlNodes[0].InnerText;
            }
            catch
            {
                return string.Empty;
            }
        }
        
        public static bool ExistXMLElement(string FileName, string Element)
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;

            try
            {
                // Only a missing file is caught here; a malformed file throws out of this method
                // to the caller.
                document.Load(FileName);
            }
            catch (FileNotFoundException)
            {
                return false;
            }

            try
            {
                XmlNodeList xmlNodes = document.GetElementsByTagName(Element);

                // GetElementsByTagName already matches on name, so any node found gives true and
                // no match ends in the catch.
                if (xmlNodes[0].Name == Element) return true; else return false;
            }
            catch
            {
                return false;
            }
        }

    }
}
