using System.Windows.Forms;
using Npgsql;

namespace jaltelio
{
    /// <summary>
    /// Datu tabulas īpašību klase
    /// </summary>
    public struct DataTableAttributes
    {
        /// <summary>
        /// Value type, so each copy holds its own fields; editing one leaves others unchanged.
        /// </summary>
        public string TableName;
        public string DisplayName;
        public string SequenceName;
    }
}
