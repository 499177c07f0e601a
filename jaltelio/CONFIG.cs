/*
 * Holds the proxy settings and author text as static fields whose initial values serve as
 * defaults, and moves the proxy settings to and from an XML file through the XML helper. GetConfig
 * overwrites each field with its stored value, falling back to the current one. It returns false
 * when either proxy flag is absent so the caller can rewrite the file. SetConfig backs up an
 * existing file and then writes all six proxy keys.
 */
namespace jaltelio
{
    using System;

    public class CONFIG
    {
        #region CONFIG
        public static string autoru_email = "author.one@example.com; author.two@example.com";
        public static string autortiesibas = "Autortiesības © 2005-2017 Author One & Author Two";

        //PROXY
        public static bool use_proxy = false;
        public static bool use_proxy_defaults = true;
        public static string proxy_address = "http://proxy_server_address";
        public static string proxy_port = "3128";
        public static string proxy_username = "proxy_user";
        public static string proxy_passwd = "proxy_passwd";
        #endregion

        public static bool GetConfig()
        {
            try
            {
                use_proxy = XML.GetBoolValue("use_proxy", use_proxy);
                use_proxy_defaults = XML.GetBoolValue("use_proxy_defaults", use_proxy_defaults);
                proxy_address = XML.GetStringValue("proxy_address", proxy_address);
                proxy_port = XML.GetStringValue("proxy_port", proxy_port);
                proxy_username = XML.GetStringValue("proxy_username", proxy_username);
                proxy_passwd = XML.GetStringValue("proxy_passwd", proxy_passwd);

                // Reads the raw file value rather than the defaulted field, so an empty result
                // reveals a missing key even though the field already holds a default.
                if (XML.GetXMLValue(XML.FileName, "use_proxy").Length == 0 || XML.GetXMLValue(XML.FileName, "use_proxy_defaults").Length == 0)
                {
                    return false;
                }
                return true;
            }
            catch (Exception xcp)
            {
                MSG.ShowMsg("Neizdevās nolasīt konfigurācijas failu!\n\n[" + xcp.Message + "]");
                return false;
            }
        }
        public static bool SetConfig()
        {
            try
            {

                // The previous file is kept as FileName plus ".backup", and that copy is
                // overwritten on each save.
                if (System.IO.File.Exists(XML.FileName))
                    System.IO.File.Copy(XML.FileName, XML.FileName + ".backup", true);

                XML.NewXMLValue(XML.FileName, "use_proxy", use_proxy ? "true" : "false");
                XML.NewXMLValue(XML.FileName, "use_proxy_defaults", use_proxy_defaults ? "true" : "false");
                XML.NewXMLValue(XML.FileName, "proxy_address", proxy_address);
                XML.NewXMLValue(XML.FileName, "proxy_port", proxy_port);
                XML.NewXMLValue(XML.FileName, "proxy_username", proxy_username);
                XML.NewXMLValue(XML.FileName, "proxy_passwd", proxy_passwd);
                return true;
            }
            catch (Exception xcp)
            {
                MSG.ShowMsg("Neizdevās izveidot konfigurācijas failu!\n\n[" + xcp.Message + "]");
                return false;
            }
        }

        /// <summary>
        /// Reads pg_conn_string, a key that SetConfig does not write.
        /// </summary>
        public static string GetPgConnString()
        {
            return XML.GetStringValue("pg_conn_string");
        }

    }
}
