using System;
using System.Data;
using Npgsql;

namespace jaltelio
{

    /// <summary>
    /// Holds one lazily opened connection. _cmd and _da are replaced on every call, so one instance
    /// must not serve concurrent callers.
    /// </summary>
    public class PG
    {
        private NpgsqlConnection _conn = null;
        private NpgsqlCommand _cmd = null;
        private NpgsqlDataAdapter _da = null;
        private string _DSN;  // Data Source Name (szveda datu baze)

        public PG() // konstruktors bez argumentiem
        {
            _DSN = CONFIG.GetPgConnString();
        }

        public PG(string PgConnString) // konstruktors ar 1 argumentu (savienojuma nosaukums)
        {
            _DSN = PgConnString;
        }

        /// <summary>
        /// Opens the connection whenever it isn't Open and runs SET NAMES after each open. An open
        /// failure throws to the caller.
        /// </summary>
        public NpgsqlConnection getConnection()
        {
            if (_conn == null)
            {
                _conn = new NpgsqlConnection(_DSN);
            }

            if (!(_conn.State == ConnectionState.Open))
            {
                _conn.Open();
                // ExecNonQuery calls getConnection again. The state is already Open by then, so
                // this does not recurse. If the statement fails, only a message box is shown and
                // the connection stays open.
                ExecNonQuery("SET NAMES 'UTF-8'");
            }
            return _conn;
        }

        /// <summary>
        /// Aizver savienojumu
        /// </summary>
        /// <returns></returns>
        public void CloseConnection()
        {
            if (_conn != null)
                if (_conn.State != ConnectionState.Closed) _conn.Close();
        }

        /// <summary>
        /// Atgriez datu tabulu
        /// </summary>
        /// <param name="SelectCMD">SQL Select tipa pieprasijums, kas atgriez rezultatu</param>
        /// <returns></returns>
        public DataTable getData(string SelectCMD, string TableName)
        {
            return getData(SelectCMD, TableName, TableName);
        }

        /// <summary>
        /// Atgriez datu tabulu
        /// </summary>
        /// <param name="SelectCMD">SQL Select tipa pieprasijums, kas atgriez rezultatu</param>
        /// <returns></returns>
        public DataTable getData(string SelectCMD, string TableName, string DisplayName)
        {
            DataTable dt = new DataTable(TableName);

            try
            {
                // An empty TableName skips the query. The table comes back empty, and its
                // "DataAdapter" property holds whatever adapter the previous call left (null on a
                // fresh instance).
                if (TableName.Length > 0)
                {
                    _cmd = new NpgsqlCommand(SelectCMD, getConnection());
                    _da = new NpgsqlDataAdapter(_cmd);
                    _da.Fill(dt);
                }
                dt.ExtendedProperties.Add("DataAdapter", _da);

                dt.ExtendedProperties.Add("TableName", TableName);
                dt.ExtendedProperties.Add("DisplayName", DisplayName);
                return dt;
            }
            catch (Exception ex)
            {
                // If Fill throws, the ExtendedProperties entries are never added. The caller gets
                // the table as far as it was filled, with no DataAdapter, TableName or DisplayName
                // properties.
                MSG.ShowMsg(ex.Message);
                return dt;
            }
        }

        /// <summary>
        /// Atgriez datu tabulu
        /// </summary>
        /// <param name="SelectCMD">SQL Select tipa pieprasijums, kas atgriez rezultatu</param>
        /// <returns></returns>
        public void FillDataTable(string SelectCMD, string TableName, DataTable dt)
        {
            // Unlike the other members, FillDataTable lets database errors propagate to the
            // caller.
            if (dt == null) throw new Exception("FillDataTable(string SelectCMD, string TableName, string DisplayName, DataTable dt); dt=null");

            // Clear drops earlier rows but keeps the columns, so the new rows are loaded into the
            // existing schema.
            dt.Clear();
            dt.TableName = TableName;

            _cmd = new NpgsqlCommand(SelectCMD, getConnection());
            _da = new NpgsqlDataAdapter(_cmd);

            _da.Fill(dt);
        }

        /// <summary>
        /// null means either an error (after a message box) or a query with no rows. A SQL NULL
        /// comes back as DBNull.
        /// </summary>
        public object ExecScalar(string SqlCMD)
        {
            try
            {
                _cmd = new NpgsqlCommand(SqlCMD, getConnection());
                return _cmd.ExecuteScalar();
            }
            catch (Exception ex)
            {
                MSG.ShowMsg(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Izpilda nevajadzīgas atgriezenas vērtības ieslēgušanas sql pieprasījumu
        /// UPDATE vaicājumi; INSERT vaicājumi; DELETE vaicājumi
        /// </summary>
        /// <param name="SqlCMD"></param>
        /// <returns></returns>
        public bool ExecNonQuery(string SqlCMD)
        {
            // true only means no exception occurred. It says nothing about how many rows were
            // affected.
            try
            {
                _cmd = new NpgsqlCommand(SqlCMD, getConnection());
                _cmd.ExecuteNonQuery();
                return true;
            }
            catch (Exception ex)
            {
                MSG.ShowMsg(ex.Message);
                return false;
            }
        }



        /// <summary>
        /// Returns the integer ID of the table specified in the parameter, after a new item 
        /// is inserted to it. This operates on the basis of SEQUENCE name.
        /// Lai iegūtu pēdējā ievieto datu ar Sequence funkciju... vajag izmantot
        /// šo funkciju un padot kā parametu tabulas nosaukumu.
        /// </summary>
        /// <param name="SequenceName"></param>
        /// <returns></returns>
        public int GetLastInsertID(string SequenceName)
        {
            // currval is per session: nextval must already have run for this sequence on this same
            // connection, or PostgreSQL raises an error, which propagates. The name is passed as a
            // parameter value, not spliced into the SQL.
            _cmd = new NpgsqlCommand("SELECT currval(@seq)", getConnection());
            _cmd.Parameters.AddWithValue("seq", SequenceName);
            // currval returns bigint. Going through a string, values above int.MaxValue
            // (2147483647) make Convert throw OverflowException.
            return Convert.ToInt32(_cmd.ExecuteScalar().ToString());
        }

        public Int64 GetLastInsertLongID(string SequenceName)
        {
            _cmd = new NpgsqlCommand("SELECT currval(@seq)", getConnection());
            _cmd.Parameters.AddWithValue("seq", SequenceName);
            // The direct unboxing works only because currval yields a boxed long. A null result
            // would make the cast throw.
            return (Int64)_cmd.ExecuteScalar();
        }
    }


}
