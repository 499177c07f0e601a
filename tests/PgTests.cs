/*
 * Runs PG, PgConn and the DGV save, reload and reject helpers against a PostgreSQL server given by
 * PG_CONN_STRING or a local default. The constructor writes that string into the test's Config.xml
 * before creating PG. It then recreates testi_darbinieki with three rows (ids 1 to 3 from its
 * serial) and binds the grid to it. Names renders the table as name:date pairs in id order, with -
 * for a null date, to compare database state.
 */
using System;
using System.Data;
using System.Windows.Forms;
using jaltelio;
using Xunit;

namespace Tests
{
    /// <summary>
    /// PostgreSQL darbi (PG, PgConn, DGV.ApplyChanges/RejectChanges) pret .ci/run palaisto serveri;
    /// savienojuma teksts no Config.xml, kā to lasa CONFIG
    /// </summary>
    public class PgTests : IDisposable
    {
        public static readonly string ConnString = Environment.GetEnvironmentVariable("PG_CONN_STRING")
            ?? "Host=127.0.0.1;Port=5432;Username=jaltelio;Password=jaltelio;Database=jaltelio";

        private readonly TempFolder temp = new TempFolder();
        private readonly Form form = new Form();
        private readonly DataGridView dgv = new DataGridView { AllowUserToAddRows = false };
        private readonly PG pg;

        public PgTests()
        {
            // Written before new PG(), which then connects with this string.
            XML.NewXMLValue(XML.FileName, "pg_conn_string", ConnString);
            pg = new PG();
            pg.ExecNonQuery("DROP TABLE IF EXISTS testi_darbinieki; CREATE TABLE testi_darbinieki (id serial PRIMARY KEY, vards text, dzimis date)");
            pg.ExecNonQuery("INSERT INTO testi_darbinieki (vards, dzimis) VALUES ('Jānis', '1980-05-01'), ('Anna', '1992-11-23'), ('Zane', NULL)");
            form.Controls.Add(dgv);
            form.Show();
            dgv.DataSource = pg.getData("SELECT * FROM testi_darbinieki ORDER BY id", "testi_darbinieki", "Darbinieki");
        }

        public void Dispose()
        {
            form.Dispose();
            pg.CloseConnection();
            temp.Dispose();
        }

        private string Names()
        {
            return pg.ExecScalar("SELECT string_agg(vards || ':' || coalesce(dzimis::text, '-'), ',' ORDER BY id) FROM testi_darbinieki").ToString();
        }

        [Fact]
        public void ApplyChangesSavesAddedChangedAndDeletedRows()
        {
            DataTable dt = (DataTable)dgv.DataSource;
            dt.Rows[0]["vards"] = "Pēteris";
            dt.Rows[2]["dzimis"] = new DateTime(2001, 2, 3);
            dt.Rows[1].Delete();
            DataRow dr = dt.NewRow();
            dr["vards"] = "Ilze";
            dt.Rows.Add(dr);

            // One name update, one date update, one delete and one insert are all written, and the
            // table ends with no pending changes. The new row takes id 4 from the sequence after
            // ids 1 to 3.
            DGV.ApplyChanges(dgv, false);

            Assert.Equal("Pēteris:1980-05-01,Zane:2001-02-03,Ilze:-", Names());
            Assert.Null(dt.GetChanges());
            Assert.Equal(4, pg.GetLastInsertID("testi_darbinieki_id_seq"));
        }

        [Fact]
        public void ReloadDataTableSavesThenReadsTheTableAgain()
        {
            DataTable dt = (DataTable)dgv.DataSource;
            dt.Rows[1]["vards"] = "Anete";
            pg.ExecNonQuery("UPDATE testi_darbinieki SET vards = 'Zenta' WHERE vards = 'Zane'");

            // The unsaved local edit Anete is written first. The table is then read again into the
            // same DataTable, which picks up Zenta and keeps its DisplayName.
            DGV.ReloadDataTable(dgv);

            Assert.Equal("Jānis:1980-05-01,Anete:1992-11-23,Zenta:-", Names());
            Assert.Equal("Zenta", dt.Rows[2]["vards"]);
            Assert.Equal("Darbinieki", dt.ExtendedProperties["DisplayName"]);
        }

        [Fact]
        public void RejectChangesRestoresTheGridAndLeavesTheDatabase()
        {
            DataTable dt = (DataTable)dgv.DataSource;
            dt.Rows[0]["vards"] = "Pēteris";
            dt.Rows[1].Delete();

            // Only the in-memory table is rolled back: the edit and the delete are undone, and the
            // database still holds the original three rows.
            DGV.RejectChanges(dgv);

            Assert.Null(dt.GetChanges());
            Assert.Equal("Jānis", dt.Rows[0]["vards"]);
            Assert.Equal(3, dt.Rows.Count);
            Assert.Equal("Jānis:1980-05-01,Anna:1992-11-23,Zane:-", Names());
        }

        [Fact]
        public void ExecNonQueryTellsWhetherTheCommandWasDone()
        {
            Assert.True(pg.ExecNonQuery("UPDATE testi_darbinieki SET vards = 'Anete' WHERE vards = 'Anna'"));
            using (MessageBoxCloser closer = new MessageBoxCloser())
            {
                // A command naming a missing column returns false and shows a box titled Info,
                // while the earlier successful update stays.
                Assert.False(pg.ExecNonQuery("UPDATE testi_darbinieki SET nav_tadas = 1"));
                Assert.Equal(new[] { "Info" }, closer.Texts);
            }
            Assert.Equal("Jānis:1980-05-01,Anete:1992-11-23,Zane:-", Names());
        }

        [Fact]
        public void PgConnConnectsWithTheConfiguredString()
        {
            PgConn conn = new PgConn();

            // A new PgConn opens at once from the configured string, and Close clears ready.
            Assert.True(conn.ready);
            Assert.Equal(ConnectionState.Open, conn.pg_conn.State);
            using (var cmd = new Npgsql.NpgsqlCommand("SELECT vards FROM testi_darbinieki WHERE id = 1", conn.pg_conn))
                Assert.Equal("Jānis", cmd.ExecuteScalar());
            conn.Close();
            Assert.False(conn.ready);
        }
    }
}
