/*
 * Derives a machine identifier from WMI, using the processor ID and the baseboard serial number;
 * each is replaced by a logical-disk volume serial when empty. GetMyID hashes each source with
 * MD5, keeps the first 8 hex characters of each, and formats the resulting 16 characters in groups
 * of four. Each hardware getter caches a non-empty result, so WMI is queried again only while the
 * value is still empty. When a query returns several instances, the value that sorts last
 * case-insensitively is chosen.
 */
using System;
using System.Text;
using System.Management;
using System.Security.Cryptography;
using System.Linq;

namespace DgnValidatorAgent
{
    /// <summary>
    /// Klase, kura nodrošina unikālā datora ID noteikšanas funkcijas
    /// </summary>
    public class RegID
    {
        /// <summary>
        /// An empty value means not found yet, so a getter that found nothing queries WMI again on
        /// its next read.
        /// </summary>
        private string _cpu_id = "";
        private string _bbo_id = "";
        private string _hdd_id = "";
        private string _ins_id = "";

        /// <summary>
        /// When true, the getters write each WMI value and each caught error to the console.
        /// </summary>
        private bool DEBUG = true;

        /// <summary>
        /// Klases inicializācija
        /// </summary>
        public RegID()
        {

        }

        /// <summary>
        /// Example: if ProcessorId is empty, _CPU takes the volume serial. If the board serial is
        /// empty too, both halves hash the same disk value and are equal. The result has the form
        /// XXXX-XXXX-XXXX-XXXX, 19 characters.
        /// </summary>
        public string GetMyID
        {
            get
            {
                string result;
                // Each getter is read up to twice here; after a successful first read the cached
                // field answers the second.
                string _CPU = this.GetCPUID != null && this.GetCPUID.Trim() != String.Empty ? this.GetCPUID : this.GetHDDID;
                string _BBO = this.GetBBOID != null && this.GetBBOID.Trim() != String.Empty ? this.GetBBOID : this.GetHDDID;
                // Each getter returns a string or string.Empty, never null. Invalid-ID comes only
                // when the disk fallback is empty as well.
                if (_CPU != String.Empty && _BBO != String.Empty)
                    result = GetPrettyCode(GetMD5(_CPU).Substring(0, 8) + GetMD5(_BBO).Substring(0, 8));
                else result = "Invalid-ID";
                return result;
            }
        }

        /// <summary>
        /// Iegūt datora identifikatoru - CPU ID
        /// </summary>
        public string GetCPUID
        {
            get
            {
                if (_cpu_id != null && _cpu_id.Length > 0) return _cpu_id;

                var arr = new System.Collections.Generic.List<string>();
                try
                {
                    ManagementClass mc = new ManagementClass("Win32_Processor");
                    if (mc == null)
                    {
                        Console.WriteLine("GetCPUID.ManagementClass==NULL");
                        return string.Empty;
                    }
                    ManagementObjectCollection moc = mc.GetInstances();
                    if (moc == null)
                    {
                        Console.WriteLine("GetCPUID.ManagementObjectCollection==NULL");
                        return string.Empty;
                    }

                    foreach (ManagementObject mo in moc)
                    {
                        // ProcessorId is read through the property collection first and through
                        // the indexer otherwise. Instances without a value are skipped.
                        if (mo != null && mo.Properties != null && mo.Properties["ProcessorId"] != null && mo.Properties["ProcessorId"].Value != null)
                        {
                            arr.Add(mo.Properties["ProcessorId"].Value.ToString());
                            if (DEBUG) Console.WriteLine(string.Format("Win32_Processor-ProcessorId: {0}", mo["ProcessorId"].ToString()));
                        }
                        else if (mo != null && mo["ProcessorId"] != null)
                        {
                            arr.Add(mo["ProcessorId"].ToString());
                            if (DEBUG) Console.WriteLine(string.Format("Win32_Processor-ProcessorId: {0}", mo["ProcessorId"].ToString()));
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (DEBUG) Console.WriteLine(string.Format("GetCPUID: {0}\n{1}", ex.Message, ex.StackTrace));
                    return string.Empty;
                }

                // With several processor instances, descending order by lowercased text picks one
                // value that stays the same from run to run. For example ["ab12","CD34"] yields
                // "CD34".
                _cpu_id = arr.Count > 0 ? arr.OrderByDescending(x => x.ToLower()).FirstOrDefault() : string.Empty;
                // A reported "0" counts as no ID, so GetMyID falls back to the disk value.
                if (_cpu_id == "0") _cpu_id = string.Empty;
                return _cpu_id;
            }
        }

        /// <summary>
        /// Iegūt datora identifikatoru - pamatplates sērijas numurs
        /// </summary>
        public string GetBBOID
        {
            get
            {
                if (_bbo_id != null && _bbo_id.Length > 0)
                    return _bbo_id;

                var arr = new System.Collections.Generic.List<string>();
                try
                {
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard");
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        // A null SerialNumber throws here, and the catch turns that into an empty
                        // result for the whole board query.
                        arr.Add(obj["SerialNumber"].ToString());
                        if (DEBUG) Console.WriteLine(string.Format("Win32_BaseBoard-SerialNumber: {0}", obj["SerialNumber"].ToString()));
                    }
                }
                catch (Exception ex)
                {
                    if (DEBUG) Console.WriteLine(string.Format("GetCPUID: {0}\n{1}", ex.Message, ex.StackTrace));
                    return string.Empty;
                }

                _bbo_id = arr.Count > 0 ? arr.OrderByDescending(x => x.ToLower()).FirstOrDefault() : string.Empty;
                if (_bbo_id == "0") _bbo_id = string.Empty;
                return _bbo_id;
            }
        }

        /// <summary>
        /// Iegūt datora identifikatoru - HDD ID
        /// </summary>
        public string GetHDDID
        {
            get
            {
                if (_hdd_id != null && _hdd_id.Length > 0)
                    return _hdd_id;

                var arr = new System.Collections.Generic.List<string>();
                try
                {
                    // Unlike the other getters, the catch below does not return, so values
                    // collected before an exception are still used.
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"SELECT VolumeSerialNumber FROM win32_logicaldisk");
                    foreach (ManagementObject wmi_HD in searcher.Get())
                    {
                        arr.Add(wmi_HD["VolumeSerialNumber"].ToString());
                        if (DEBUG) Console.WriteLine(string.Format("win32_logicaldisk-VolumeSerialNumber: {0}", wmi_HD["VolumeSerialNumber"].ToString()));
                    }
                }
                catch (Exception ex)
                {
                    if (DEBUG) Console.WriteLine(string.Format("GetHDDID: {0}\n{1}", ex.Message, ex.StackTrace));
                }

                // The largest serial among all volumes is chosen, so attaching a drive with a
                // higher serial can change the result.
                _hdd_id = arr.Count > 0 ? arr.OrderByDescending(x => x.ToLower()).FirstOrDefault() : string.Empty;
                if (_hdd_id == "0") _hdd_id = string.Empty;
                return _hdd_id;
            }
        }

        /// <summary>
        /// Iegūt programmatūras licences identifikatoru
        /// </summary>
        public string GetSoftID
        {
            // GetMyID does not use this value. There is no try/catch, so WMI errors propagate.
            // With no license rows the result is null, and the next read queries again.
            get
            {
                if (_ins_id != null && _ins_id.Length > 0)
                    return _ins_id;

                var arr = new System.Collections.Generic.List<string>();

                ManagementScope scope = new ManagementScope(@"\\.\ROOT\cimv2");
                scope.Connect();

                string oQueryColName = "ProductKeyID";
                ObjectQuery oQuery = new ObjectQuery(
                        String.Format("SELECT {0} FROM SoftwareLicensingProduct",
                        oQueryColName));

                ManagementObjectSearcher searcher =
                        new ManagementObjectSearcher(scope, oQuery);

                foreach (ManagementObject queryObj in searcher.Get())
                {
                    if (queryObj[oQueryColName] != null)
                    {
                        arr.Add(queryObj[oQueryColName].ToString());
                        if (DEBUG) Console.WriteLine(string.Format("SoftwareLicensingProduct-{0}: {1}", oQueryColName, queryObj[oQueryColName].ToString()));
                    }
                }

                _ins_id = arr.OrderByDescending(x => x.ToLower()).FirstOrDefault();
                return _ins_id;
            }
        }

        /// <summary>
        /// Funkcija, kas iegūst teksta vērtības MD5 hash
        /// </summary>
        /// <param name="source"></param>
        /// <returns>MD5 hash sources teksta vērtībai</returns>
        private string GetMD5(string source)
        {
            try
            {
                System.Text.Encoder enc = System.Text.Encoding.ASCII.GetEncoder();
                // The ASCII encoder writes one byte per character and turns non-ASCII characters
                // into '?', so a buffer sized by Length always fits.
                byte[] ba = new byte[source.Length];
                enc.GetBytes(source.ToCharArray(), 0, source.Length, ba, 0, true);
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                // Produces 32 uppercase hex characters, of which GetMyID keeps the first 8.
                return BitConverter.ToString(md5.ComputeHash(ba)).Replace("-", "").ToUpper();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Koda imitējošās simbolu ķēdes izveidošanas funkcija - imitē CPU ID un HDD ID ķēdes
        /// </summary>
        /// <param name="code"></param>
        /// <param name="DivideBy"></param>
        /// <returns>Imitēta ķēde</returns>
        private string GetPrettyCode(string code, int DivideBy = 4)
        {
            // Inserts '-' before every DivideBy-th character except the first, so "ABCDEFGH" with
            // 4 becomes "ABCD-EFGH".
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < code.Length; i++)
            {
                if ((i % DivideBy) == 0 && (i > 0))
                    sb.Append('-');
                sb.Append(code[i]);
            }
            return sb.ToString();
        }
    }
}
