using System;
using System.Data;
using Npgsql;

namespace jaltelio
{
    /// <summary>
    /// Class that maintains a persistent database connection...
    /// </summary>
    public class PgConn
    {
        /// <summary>
        /// Created on first Open and reused afterwards. Close only closes it; it never discards it.
        /// </summary>
        private NpgsqlConnection _pg_conn;
        private Boolean _ready = false; // Vai pieslēgšanās bija veiksmīga
        
        /// <summary>
        /// Connects immediately. A failure shows a message box and leaves ready false instead of
        /// throwing.
        /// </summary>
        public PgConn()
        {
             Open();
        }


        public bool ready
        {
            get
            {
                return _ready;
            }
        }


        public NpgsqlConnection pg_conn
        {
            get
            {
                // Every read tries to open the connection and yields null when that fails, so
                // callers must check for null.
                Open();//Pieslēdzas datu bāzei

                if (ready)
                    return _pg_conn;
                else
                    return null;
            }
        }



        public void Close()
        {
            try
            {
                // _ready is reset only when a connection is actually closed, so the next Open runs
                // SET NAMES again.
                if (_pg_conn != null)
                    if (_pg_conn.State != ConnectionState.Closed) { _pg_conn.Close(); _ready = false; }
            }
            catch (Exception e)
            {
                MSG.WriteMsg("ERROR", e.Message, "PgConn.Close()");
            }
        }

        public bool Open()
        {
            if (_pg_conn == null) // ja nav veel izveidots - izveidojam
            {
                _pg_conn = new NpgsqlConnection(ConnectionString());
            }
            try
            {
                if (_pg_conn.State == ConnectionState.Closed) // ja aizvērts - atveram
                _pg_conn.Open(); // atveram savienojumu

                if (_pg_conn.State == ConnectionState.Open)
                {
                    // The _ready guard makes SET NAMES run once per opening rather than on every
                    // Open call.
                    if (!_ready)
                    {
                        _ready = true;

                        // Lai datus varētu nolasīt pareizā kodējumā. Savādāk grūti parādīt latvisko šifrējumu.
                        NpgsqlCommand Cmd = new NpgsqlCommand("SET NAMES 'UTF-8'", _pg_conn);// kodejums LATIN 7
                        Cmd.CommandType = CommandType.Text;
                        Cmd.ExecuteNonQuery();
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                _ready = false;
                MSG.ShowMsg("Kļūda pieslēdzoties serverim: " + ex.Message);
                return false;
            }
        }


        /// <summary>
        /// Vienas PostgreSQL servera pieslēguma string
        /// </summary>
        /// <returns></returns>
        public string ConnectionString()
        {
            return CONFIG.GetPgConnString();
        }


        /// <summary>
        /// Atgriež pieslēgumu gatavu darbam. Pieslēdzas, ja nepieciešams!
        /// </summary>
        /// <returns></returns>
        private NpgsqlConnection GetPgConn()
        {
            
            Open();//Pieslēdzas datu bāzei

            if (ready)
                return pg_conn;
            else
                return null;

        }
    }
}
