using System;
using System.Data;
using Npgsql;

namespace jaltelio
{
    /// <summary>
    /// Datu tabulu izmaiņu saglabāšana datu bāzē vai atcelšana
    /// </summary>
    public class DDL
    {
        /// <summary>
        /// Ieraksta datu bāzē tabulas pievienotās, labotās un dzēstās rindas caur
        /// NpgsqlDataAdapter, ar kuru tabula tika aizpildīta (PG.getData), un tās apstiprina.
        /// </summary>
        /// <param name="dt">Datu tabula</param>
        public static void ApplyChanges(DataTable dt)
        {
            NpgsqlDataAdapter da = dt.ExtendedProperties["DataAdapter"] as NpgsqlDataAdapter;
            if (da == null) throw new Exception("ApplyChanges: tabulai '" + dt.TableName + "' nav DataAdapter!");

            // Constructing the builder attaches it to the adapter, which then generates the
            // INSERT, UPDATE and DELETE commands. The variable is never read, but creating the
            // builder is what makes Update work.
            NpgsqlCommandBuilder cb = new NpgsqlCommandBuilder(da);
            // Each row that is written successfully is accepted. If a row fails, the exception
            // stops the update and the remaining rows keep their pending state.
            da.Update(dt);
        }

        public static void ApplyChanges(DataSet ds)
        {
            // Tables are saved in collection order. A table without a DataAdapter throws, and no
            // tables after it are saved.
            foreach (DataTable dt in ds.Tables)
            {
                ApplyChanges(dt);
            }
        }

        /// <summary>
        /// Atceļ visas tabulas izmaiņas kopš pēdējās apstiprināšanas
        /// </summary>
        /// <param name="dt">Datu tabula</param>
        public static void RejectChanges(DataTable dt)
        {
            dt.RejectChanges();
        }

        public static void RejectChanges(DataSet ds)
        {
            ds.RejectChanges();
        }
    }
}
