/*
 * Shows a DataTable in a DataGridView, binding it at once when it has at most 200 rows and
 * otherwise showing a 100-row virtual preview until the grid is entered or scrolled vertically. In
 * the preview, unbound columns named after the table columns are filled on demand by
 * CellValueNeeded from the table row with the same index. The first Enter or vertical Scroll
 * triggers DataGridView_Clean and then DataGridView_FullLoad, which binds the table, sets
 * DataLoaded and removes the three handlers, so the switch happens only once. DataGridView_Clean
 * saves each column's header text and visibility by name before clearing, and
 * DataGridView_FullLoad puts them back on the bound columns with the same names.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;

namespace jaltelio
{
    public class DGV_VirtualMode
    {
        /// <summary>
        /// The grid and table given to the constructor; both are used by the handlers long after
        /// the constructor returns.
        /// </summary>
        private DataGridView dataGridView1;
        private DataTable dt;
        private int numberOfRows;
        /// <summary>
        /// Set only by DataGridView_FullLoad; the handlers check it so the full load is not
        /// repeated.
        /// </summary>
        private bool DataLoaded = false;
        /// <summary>
        /// Number of placeholder rows created in virtual mode; e.g. a table of 5000 rows shows only
        /// its first 100 rows until the full load.
        /// </summary>
        private int initialSize = 100;
        /// <summary>
        /// Tables with more rows than this start in virtual mode; e.g. 200 rows are bound at once,
        /// while 201 rows start in virtual mode.
        /// </summary>
        private int rowLimit = 200;
        /// <summary>
        /// Header text and visibility saved by column name before columns are cleared, so settings
        /// made on the grid beforehand come back after binding.
        /// </summary>
        private Dictionary<string, string> ColumnNameHeadersText = new Dictionary<string, string>();
        private Dictionary<string, bool> ColumnVisible = new Dictionary<string, bool>();
        public DGV_VirtualMode(DataGridView dataGridView1, DataTable dt)
        {
            this.dataGridView1 = dataGridView1;
            this.dt = dt;
            DataLoaded = false;
            numberOfRows = dt.Rows.Count;
            if (numberOfRows > rowLimit)
            {
                DataGridView_Clean();
                dataGridView1.Scroll += new ScrollEventHandler(dataGridView1_Scroll);
                dataGridView1.CellValueNeeded += new DataGridViewCellValueEventHandler(dataGridView1_CellValueNeeded);
                dataGridView1.Enter += new EventHandler(dataGridView1_Enter);
                dataGridView1.VirtualMode = true;
                dataGridView1.AllowUserToDeleteRows = false;
                for (int i = 0; i < dt.Columns.Count; i++)
                    dataGridView1.Columns.Add(dt.Columns[i].ColumnName, dt.Columns[i].ColumnName);
                // Adds unbound placeholder rows; in VirtualMode their values come from
                // dataGridView1_CellValueNeeded.
                dataGridView1.Rows.Add(initialSize);
            }
            else
            {
                if (!DataLoaded)
                {
                    DataGridView_Clean();
                    DataGridView_FullLoad();
                }
            }
        }

        private void dataGridView1_Enter(object sender, EventArgs e)
        {
            if (!DataLoaded)
            {
                DataGridView_Clean();
                DataGridView_FullLoad();
            }
        }

        private void dataGridView1_Scroll(object sender, ScrollEventArgs e)
        {
            // Horizontal scrolling is ignored; only vertical scrolling leads to the full load.
            if (e.ScrollOrientation == ScrollOrientation.VerticalScroll && !DataLoaded)
            {
                DataGridView_Clean();
                DataGridView_FullLoad();
            }

        }

        private void dataGridView1_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            // The row index is checked against the table, so a placeholder row beyond the table's
            // last row stays empty instead of throwing.
            if (dt.Rows.Count > e.RowIndex)
            {
                e.Value = dt.Rows[e.RowIndex][e.ColumnIndex];
            }
        }

        /// <summary>
        /// Sets the wait cursor, which DataGridView_FullLoad sets back to the default; clears
        /// unbound rows and columns after saving column settings, and always leaves DataSource
        /// null, even after an exception.
        /// </summary>
        private void DataGridView_Clean()
        {
            try
            {
                System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
                if (dataGridView1.Rows.Count > 0 && dataGridView1.DataSource == null) // piesaistītas tabulas rindas nevar notīrīt
                {
                    dataGridView1.Rows.Clear();
                }
                if (dataGridView1.Columns.Count > 0)
                {
                    for (int idx = 0; idx < dataGridView1.Columns.Count; idx++)
                    {
                        // Only the first value seen for a name is kept, so a later call does not
                        // overwrite settings saved earlier.
                        if (!ColumnNameHeadersText.ContainsKey(dataGridView1.Columns[idx].Name)) ColumnNameHeadersText.Add(dataGridView1.Columns[idx].Name, dataGridView1.Columns[idx].HeaderText);
                        if (!ColumnVisible.ContainsKey(dataGridView1.Columns[idx].Name)) ColumnVisible.Add(dataGridView1.Columns[idx].Name, dataGridView1.Columns[idx].Visible);
                    }
                    dataGridView1.Columns.Clear(); // pēc tam dgv zaudē attiecīgās kolonu īpašības, kuras nav noklusētā vērtībā
                }
                dataGridView1.DataSource = null;
            }
            catch
            {
                dataGridView1.DataSource = null;
            }
        }

        private void DataGridView_FullLoad()
        {
            lock (this)
            {
                // Virtual mode is switched off before binding so cell values come from the
                // DataTable and not from CellValueNeeded.
                dataGridView1.VirtualMode = false;
                dataGridView1.DataSource = dt;
                DataLoaded = true;
                // Removing with new delegate instances works because delegates are equal when they
                // have the same target and method.
                dataGridView1.Scroll -= new ScrollEventHandler(dataGridView1_Scroll);
                dataGridView1.CellValueNeeded -= new DataGridViewCellValueEventHandler(dataGridView1_CellValueNeeded);
                dataGridView1.Enter -= new EventHandler(dataGridView1_Enter);
                // Restores saved header text and visibility on the bound columns whose names
                // match; columns without a saved entry keep their defaults.
                for (int idx = 0; idx < dataGridView1.Columns.Count; idx++)
                {
                    if (ColumnNameHeadersText.ContainsKey(dataGridView1.Columns[idx].Name))
                        dataGridView1.Columns[idx].HeaderText = ColumnNameHeadersText[dataGridView1.Columns[idx].Name];
                    if (ColumnVisible.ContainsKey(dataGridView1.Columns[idx].Name))
                        dataGridView1.Columns[idx].Visible = ColumnVisible[dataGridView1.Columns[idx].Name];
                }
                System.Windows.Forms.Cursor.Current = Cursors.Default;
            }
        }
    }
}
