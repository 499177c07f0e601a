// jaltelio bibliotēkas piemērs: PostgreSQL tabula DataGridView tabulā.
// jaltelio_piemers.exe TABULA [DATUMA_KOLONA]
// Savienojuma teksts - pg_conn_string failā Config.xml blakus programmai.
using System;
using System.Windows.Forms;
using jaltelio;

namespace jaltelio_piemers
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // With no arguments, only the usage text is shown and the program exits before any
            // window is created.
            if (args.Length == 0)
            {
                MSG.ShowMsg("jaltelio_piemers.exe TABULA [DATUMA_KOLONA]");
                return;
            }
            Application.EnableVisualStyles();
            // The second argument is optional, so with one argument the date column is null and
            // the form skips the column replacement.
            Application.Run(new fmrTabula(args[0], args.Length > 1 ? args[1] : null));
        }
    }

    public class fmrTabula : Form
    {
        private DataGridView dgv = new DataGridView();
        private ToolStrip toolStrip = new ToolStrip();
        private ToolStripButton tbAccept = new ToolStripButton();
        private ToolStripButton tbReject = new ToolStripButton();
        private ToolStripButton tbSave = new ToolStripButton("Saglabāt failā");

        public fmrTabula(string table, string dateColumn)
        {
            Text = "Tabula " + table;
            Width = 800;
            Height = 400;
            dgv.Dock = DockStyle.Fill;
            dgv.AllowUserToAddRows = false; // Mono tabula bez šīs rindas pēc datu pārlādes rāda visas rindas
            toolStrip.Items.AddRange(new ToolStripItem[] { tbAccept, tbReject, tbSave });
            Controls.Add(dgv);
            // The grid is added before the tool strip so the strip docks first at the top and the
            // Fill grid gets only the remaining area.
            Controls.Add(toolStrip);

            DGV.AddStandartEvents(dgv, tbAccept, tbReject);
            tbSave.Click += (s, e) => DGV.Save2File(dgv);
            // The query runs on Load, after construction, when the form is first shown.
            Load += (s, e) =>
            {
                // For the table name "klienti" the query is "SELECT * FROM klienti ORDER BY 1",
                // sorted by its first column.
                dgv.DataSource = new PG().getData("SELECT * FROM " + table + " ORDER BY 1", table);
                if (dateColumn != null)
                    DGV.ReplaceColumn2Date(dgv, dateColumn, dateColumn);
                DGV.SetDefaultStyle(dgv);
            };
        }
    }
}
