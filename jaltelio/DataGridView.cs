/*
 * Static helpers for a DataGridView bound to a DataTable or DataSet: they move the current row
 * through the grid's CurrencyManager, hide, style and replace columns, and commit or discard edits
 * through DDL. Saving and discarding both call EndEditRow first, so a cell still being edited
 * reaches the table before DDL sees it. AddStandartEvents ties a grid to an accept and a reject
 * button in both directions: the grid's Tag holds a List<ToolStripButton> with accept at index 0
 * and reject at index 1, and each button's Tag holds the grid. The static handlers use those Tags
 * to enable both buttons when data may have changed and to disable them after a discard or when
 * the data source changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace jaltelio
{
    public class DGV
    {
        /// <summary>
        /// Sets the CurrencyManager position, which the grid follows as its current row; RowToGo is
        /// an index into the bound list as currently sorted and filtered, not a row ID.
        /// </summary>
        public static void GoToRow(DataGridView dgv, int RowToGo)
        {
            CurrencyManager cr = (CurrencyManager)dgv.BindingContext[dgv.DataSource];
            cr.Position = RowToGo;
        }
        /// <summary>
        /// Returns the CurrencyManager position, or 0 when the grid has no data source.
        /// </summary>
        public static int GetCurrRowNum(DataGridView dgv)
        {
            if (dgv.DataSource == null) return 0;
            CurrencyManager cr = (CurrencyManager)dgv.BindingContext[dgv.DataSource];
            // A position of -1 (no current row) is folded into 0 here, so callers cannot tell "no
            // current row" from "first row".
            if (cr.Position > 0) return cr.Position;
            return 0;
        }
        /// <summary>
        /// Finds the first view row whose "id" column equals ID and makes it current, returning
        /// true; returns false for ID 0, for no data source, for no match, or for any exception.
        /// </summary>
        public static bool GoToID(DataGridView dgv, int ID)
        {
            int idx = -1;
            if (dgv.DataSource == null || ID == 0)
            {
                return false;
            }
            try
            {
                if (dgv.DataSource is DataTable)
                {
                    // Searches DefaultView rather than Rows, so only rows that pass the view's
                    // filter can be found, and they are found in sort order.
                    foreach (DataRowView dr in ((DataTable)dgv.DataSource).DefaultView)
                    {
                        // The DBNull check comes first because Convert.ToInt32 throws on DBNull;
                        // e.g. a new row with an empty id is skipped.
                        if (!(dr["id"] is DBNull) && Convert.ToInt32(dr["id"]) == ID)
                        {
                            // The index is looked up in the CurrencyManager's list, because
                            // GoToRow needs the position in the bound list and not in the table's
                            // Rows.
                            idx = ((CurrencyManager)dgv.BindingContext[dgv.DataSource]).List.IndexOf(dr);
                            break;
                        }
                    }
                    if (idx >= 0)
                    {
                        GoToRow(dgv, idx);
                        return true;
                    }
                    else return false;
                }
                else throw new NotImplementedException("dgv.DataSource!=DataTable");
            }
            catch
            {
                // This also catches the NotImplementedException thrown for non-DataTable sources
                // and a missing "id" column, so every failure ends as false.
                return false;
            }
        }
        /// <summary>
        /// Works like GoToID but matches the given column name; a value of 0 is rejected in the
        /// same way, so rows whose value is 0 cannot be reached.
        /// </summary>
        public static bool GoToRow(DataGridView dgv, string column, int value)
        {
            int idx = -1;
            if (dgv.DataSource == null || value == 0)
            {
                return false;
            }
            try
            {
                if (dgv.DataSource is DataTable)
                {
                    foreach (DataRowView dr in ((DataTable)dgv.DataSource).DefaultView)
                    {
                        if (!(dr[column] is DBNull) && Convert.ToInt32(dr[column]) == value)
                        {
                            idx = ((CurrencyManager)dgv.BindingContext[dgv.DataSource]).List.IndexOf(dr);
                            break;
                        }
                    }
                    if (idx >= 0)
                    {
                        GoToRow(dgv, idx);
                        return true;
                    }
                    else return false;
                }
                else throw new NotImplementedException("dgv.DataSource!=DataTable");
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Commits the cell editor with EndEdit, then the row with EndCurrentEdit, so the value
        /// reaches the DataRow and its RowState changes; without both steps, GetChanges may not yet
        /// see the edit.
        /// </summary>
        public static void EndEditRow(DataGridView dgv)
        {
            if (dgv != null)
                if (dgv.DataSource != null)
                {
                    dgv.EndEdit();
                    dgv.BindingContext[dgv.DataSource].EndCurrentEdit();
                }
        }
        public static void BeginEditRow(DataGridView dgv)
        {
            dgv.BeginEdit(true);
        }
        /// <summary>
        /// RowIndex indexes the table's Rows collection, which can differ from the grid row index
        /// when the view is sorted or filtered.
        /// </summary>
        public static void SetRowModified(DataGridView dgv, int RowIndex)
        {
            if(dgv.DataSource is DataTable)
                if (((DataTable)dgv.DataSource).Rows.Count>RowIndex)
                {
                    // SetModified is only valid on Unchanged rows and throws on others, so Added,
                    // Modified and Deleted rows are left alone.
                    if(((DataTable)dgv.DataSource).Rows[RowIndex].RowState==DataRowState.Unchanged)
                        ((DataTable)dgv.DataSource).Rows[RowIndex].SetModified();
                }
                    
        }
        /// <summary>
        /// Saves and then reloads the data, with the same effect as ReloadDataTable.
        /// </summary>
        public static void ApplyChanges2(DataGridView dgv)
        {
            ApplyChanges(dgv, true);
        }
        /// <summary>
        /// Commits pending edits, saves them through DDL and, for a DataTable with a
        /// NpgsqlDataAdapter stored under "DataAdapter", refills the table from it; any exception
        /// goes to MSG.ShowMsg instead of the caller.
        /// </summary>
        public static void ApplyChanges(DataGridView dgv, bool ReloadData)
        {
            try
            {
                DGV.EndEditRow(dgv);
                // The row position is read before saving and refilling, so it can be restored
                // afterwards by index; e.g. position 5 before the refill becomes position 5 after
                // it, whatever row now sits there.
                int currRow = DGV.GetCurrRowNum(dgv);
                if (dgv.DataSource is DataTable)
                {
                    DDL.ApplyChanges((DataTable)dgv.DataSource);
                    if (ReloadData)//If some column's have "expression" property like "fo_summa/3" load data again
                    {
                        DataTable dt = dgv.DataSource as DataTable;
                        // A reload happens only when the adapter is stored in the table's extended
                        // properties; otherwise the table is saved but not refilled.
                        if (dt.ExtendedProperties["DataAdapter"] is Npgsql.NpgsqlDataAdapter)
                        {
                            // Keeps a reference to the property collection so the three keys can
                            // be written back if the table's own collection is empty after the
                            // refill.
                            PropertyCollection tmp = dt.ExtendedProperties;
                            Npgsql.NpgsqlDataAdapter da = (Npgsql.NpgsqlDataAdapter)tmp["DataAdapter"];
                            dt.Clear();
                            da.Fill(dt);
                            // Only "TableName", "DisplayName" and "DataAdapter" are restored; any
                            // other extended property is not.
                            if (dt.ExtendedProperties.Count == 0 && tmp.Count > 0)
                            {
                                dt.ExtendedProperties.Add("TableName", tmp["TableName"]);
                                dt.ExtendedProperties.Add("DisplayName", tmp["DisplayName"]);
                                dt.ExtendedProperties.Add("DataAdapter", tmp["DataAdapter"]);
                            }
                            GoToRow(dgv, currRow);
                        }
                    }
                }
                else if (dgv.DataSource is DataSet)
                {
                    DDL.ApplyChanges((DataSet)dgv.DataSource);
                }
                else { MSG.ShowMsg("ApplyChanges: DataGridView.DataSource not DataSet and not DataTable!"); }
            }
            catch (Exception ex)
            {
                MSG.ShowMsg(ex.Message);
            }
        }
        /// <summary>
        /// Commits the pending cell edit so it is part of the changes DDL discards, then shows any
        /// error through MSG.ShowMsg.
        /// </summary>
        public static void RejectChanges(DataGridView dgv)
        {
            try
            {
                DGV.EndEditRow(dgv);
                if (dgv.DataSource is DataTable)
                {
                    DDL.RejectChanges((DataTable)dgv.DataSource);
                }
                else if (dgv.DataSource is DataSet)
                {
                    DDL.RejectChanges((DataSet)dgv.DataSource);
                }
                else { MSG.ShowMsg("RejectChanges: DataGridView.DataSource not DataSet and not DataTable!"); }
            }
            catch (Exception ex)
            {
                MSG.ShowMsg(ex.Message);
            }
        }
        /// <summary>
        /// Slēpj kolonnas, kuras satur <code>StartsWith</code>
        /// </summary>
        /// <param name="dgv"></param>
        /// <param name="StartsWith"></param>
        public static void HideColumns(DataGridView dgv, string StartsWith)
        {
            foreach (DataGridViewColumn dgvc in dgv.Columns)
            {
                // The comparison is case-sensitive, so the prefix "fo_" does not hide a column
                // named "FO_summa".
                if (dgvc.Name.StartsWith(StartsWith))
                {
                    dgv.Columns[dgvc.Name].Visible = false;
                }
            }
        }
        /// <summary>
        /// Kommatātā virknē noradītās kolonnas tiks paslēptas.
        /// </summary>
        /// <param name="dgv"></param>
        /// <param name="ComaSeperatedColumnNames"></param>
        public static void HideMultiColumns(DataGridView dgv, string ComaSeperatedColumnNames)
        {
            foreach (DataGridViewColumn dgvc in dgv.Columns)
            {
                // Uses StrInStr, so names match ignoring case and surrounding spaces; e.g. "id,
                // Name" hides the columns "ID" and "name".
                if (DGV.StrInStr(ComaSeperatedColumnNames, dgvc.Name))
                {
                    dgv.Columns[dgvc.Name].Visible = false;
                }
            }
        }
        /// <summary>
        /// Visas kolonnas izņemot tās, kuras ir noradītas. Noradīt tās caur komatu.
        /// </summary>
        /// <param name="dgv"></param>
        /// <param name="ExceptComaSeperatedColNames"></param>
        public static void HideAllColumnsExcept(DataGridView dgv, string ExceptComaSeperatedColNames)
        {
            foreach (DataGridViewColumn dgvc in dgv.Columns)
            {
                // The reverse of HideMultiColumns: any column not in the list is hidden, and
                // listed columns keep whatever visibility they already had.
                if (!StrInStr(ExceptComaSeperatedColNames, dgvc.Name))
                {
                    dgv.Columns[dgvc.Name].Visible = false;
                }
            }
        }
        /// <summary>
        /// Uses AllCells autosizing; the overload below takes the autosize mode as a parameter.
        /// </summary>
        public static void SetDefaultStyle(DataGridView dgv)
        {
            dgv.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            dgv.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgv.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            dgv.RowHeadersWidth = 24;
            dgv.AllowUserToResizeRows = false;
        }
        public static void SetDefaultStyle(DataGridView dgv, DataGridViewAutoSizeColumnsMode AutoSizeColumnsMode)
        {
            dgv.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            dgv.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgv.AutoSizeColumnsMode = AutoSizeColumnsMode;
            dgv.RowHeadersWidth = 24;
            dgv.AllowUserToResizeRows = false;
        }
        /// <summary>
        /// Šī metode noorganizē DataGridView, lai tas būtu tikai tabulas attēlojums.
        /// </summary>
        /// <param name="dgv">DataGridView</param>
        public static void SetDefaultReadOnlyStyle(DataGridView dgv, DataGridViewAutoSizeColumnsMode AutoSizeColumnsMode)
        {
            dgv.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            dgv.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgv.AutoSizeColumnsMode = AutoSizeColumnsMode;
            dgv.RowHeadersWidth = 24;
            dgv.AllowUserToResizeRows = false;
            dgv.ReadOnly = true;
            dgv.AllowUserToAddRows = false;
            dgv.AllowUserToDeleteRows = false;
        }
        /// <summary>
        /// Tabulas kolonu headera teksts tiek novietots centrā.
        /// </summary>
        /// <param name="dgv"></param>
        public static void SetDefaultHeaderStyle(DataGridView dgv)
        {
            for (int i = 0; i < dgv.Columns.Count; i++)
            {
                //Centre align each column
                dgv.Columns[i].HeaderCell.Style.Alignment = DataGridViewContentAlignment.TopCenter;
            }
            // Builds a bold font from the grid's current font, so changing the grid font later
            // does not update the headers.
            dgv.ColumnHeadersDefaultCellStyle.Font = new Font(dgv.Font, FontStyle.Bold);
            dgv.ColumnHeadersDefaultCellStyle.ForeColor = Color.Black;
        }
        /// <summary>
        /// Noformātē tabulu tā, lai tikai redzētos kolonas un vērtības. Paslēpj kolonu un rindu
        /// virsrakstus, kā arī noliedz redaktēt tabulu.
        /// </summary>
        /// <param name="dgv"></param>
        public static void SetMinimalStyle(DataGridView dgv)
        {
            dgv.RowHeadersVisible = false;
            dgv.ColumnHeadersVisible = false;

            dgv.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            dgv.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;

            dgv.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dgv.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None;
            dgv.ReadOnly = true;
            dgv.AllowUserToAddRows = false;
            dgv.AllowUserToDeleteRows = false;
            dgv.AllowUserToResizeRows = false;
            dgv.AllowUserToResizeColumns = false;
            dgv.MultiSelect = false;
            dgv.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        }
        /// <summary>
        /// Aizstāj kolonu ar kombobox kolonu. Automātiski pieraksta attiecīgi izvēlēto ID
        /// </summary>
        /// <param name="dgv">Data Grid View</param>
        /// <param name="ReplaceColumn">Aizvietojamās kolonas nosaukums</param>
        /// <param name="NewColumnTitle">Kolonas virs</param>
        /// <param name="dt">Tabula, kuras vērtības tiks ievietotas combobox</param>
        /// <param name="dtValueColumn">Kolonas nosaukums, kura satur vērtības, kuras tiks atsauktās</param>
        /// <param name="dtDisplayColumn">Kolonas nosaukums, kura tiks parādīts</param>
        public static void ReplaceColumn2Combobox(DataGridView dgv, string ReplaceColumn
            , string NewColumnTitle, DataTable dt, string dtValueColumn, string dtDisplayColumn)
        {
            // Any exception, such as a bad value or display column, is reported through
            // MSG.ShowMsg and the grid may be left without the removed column.
            try
            {
                // Stays 0 when no column has the given name, so the combo box column is then added
                // as the first column.
                int columnIdx = 0;
                DataGridViewColumn toRmColumn = null;
                for (int i = 0; i < dgv.Columns.Count; i++)
                {
                    if (dgv.Columns[i].Name == ReplaceColumn)
                    {
                        columnIdx = dgv.Columns[i].Index;
                        toRmColumn = dgv.Columns[i];
                    }
                }
                // If several columns share the name, the loop has kept the last one, and only that
                // one is removed.
                if (toRmColumn != null) dgv.Columns.Remove(toRmColumn);

                DataGridViewComboBoxColumn dgvBox = new DataGridViewComboBoxColumn();
                dgvBox.Name = ReplaceColumn;
                // Name and DataPropertyName are the same as the old column's, so the new column
                // binds to the same data field and later lookups by name still work.
                dgvBox.DataPropertyName = ReplaceColumn;
                dgvBox.HeaderText = NewColumnTitle;
                dgvBox.MaxDropDownItems = 20;
                dgvBox.FlatStyle = FlatStyle.Flat;
                dgvBox.AutoComplete = true;
                dgvBox.DataSource = dt;
                dgvBox.ValueMember = dtValueColumn;
                dgvBox.DisplayMember = dtDisplayColumn;
                dgvBox.SortMode = DataGridViewColumnSortMode.Automatic;
                // Inserted at the old column's index so the column order seen by the user is
                // unchanged.
                dgv.Columns.Insert(columnIdx, dgvBox);
            }
            catch (Exception ex) { MSG.ShowMsg("ReplaceColumn2Combobox: " + ex.Message); }
        }
        /// <summary>
        /// Replaces the named column with a CalendarColumn bound to the same field, keeping its
        /// position and setting its width to 100.
        /// </summary>
        public static void ReplaceColumn2Date(DataGridView dgv, string ReplaceColumn, string NewColumnTitle)
        {
            try
            {
                int columnIdx = 0;
                DataGridViewColumn toRmColumn = null;
                foreach (DataGridViewColumn dgvC in dgv.Columns)
                {
                    if (dgvC.Name == ReplaceColumn)
                    {
                        columnIdx = dgvC.Index;
                        toRmColumn = dgvC;
                    }
                }
                if (toRmColumn != null) dgv.Columns.Remove(toRmColumn);
                CalendarColumn dgvDate = new CalendarColumn();
                dgvDate.Name = ReplaceColumn;
                dgvDate.DataPropertyName = ReplaceColumn;
                dgvDate.HeaderText = NewColumnTitle;
                dgvDate.SortMode = DataGridViewColumnSortMode.Automatic;
                dgv.Columns.Insert(columnIdx, dgvDate);
                dgv.Columns[columnIdx].Width = 100;
            }
            catch (Exception ex) { MSG.ShowMsg(ex.Message); }
        }
        /// <summary>
        /// Šī metode ir priekš SQL kodiem, kas radīti lai noformētu rezultātu.
        /// Paņem vērā NOSAUKUMS lauciņu, bet ne kolonas virsrakstu. Novērš atšķirības,
        /// kuru ir iespējams rast.
        /// </summary>
        /// <param name="dgv"></param>
        /// <param name="dt"></param>
        public static void SetColumnTitle(DataGridView dgv, DataTable dt)
        {
            string SAISINAJUMS_COL = "saisinajums";
            string NOSAUKUMS_COL = "nosaukums";

            foreach (DataGridViewColumn dgvC in dgv.Columns)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // Names are compared ignoring case; if several rows match one column, the last
                    // row's text is the one that stays.
                    if (dgvC.Name.ToLower() == dr[SAISINAJUMS_COL].ToString().ToLower())
                    {
                        dgv.Columns[dgvC.Name].HeaderText = dr[NOSAUKUMS_COL].ToString();
                    }
                }
            }
        }
        /// <summary>
        /// Vai kommatā atdalītas virknes, noteiktā virkne atrodas?
        /// </summary>
        /// <param name="str"></param>
        /// <param name="search"></param>
        /// <returns></returns>
        public static bool StrInStr(string str, string search)
        {
            string[] arr = str.Split(',');
            foreach (string s in arr)
            {
                if (s.ToLower().Trim().Equals(search.ToLower().Trim())) return true;
            }
            return false;
        }

        /// <summary>
        /// Standarta notikumi</br>
        /// DataGrvieView notikums Leave tiek piesaistīts pārbudei vai datatabula ir modificēta</br>
        /// Datatabula tiek pievienota tag propertijai</br>
        /// ToolStripButton tb_accept saglabā datus</br>
        /// ToolStripButton tb_reject atceļ datu izmaiņas.
        /// </summary>
        /// <param name="dgv">Datu tabula</param>
        /// <param name="tb_accept">ToolStripButton (Apstiprināt)</param>
        /// <param name="tb_reject">ToolStripButton (Atcelt)</param>
        public static void AddStandartEvents(DataGridView dgv, ToolStripButton tb_accept, ToolStripButton tb_reject)
        {
            // Each call adds another subscription to the grid's and buttons' events, so one grid
            // should be set up once.
            List<ToolStripButton> tsBtn = new List<ToolStripButton>();

            //DataGridView pievieno atsevišķas metodes
            dgv.Leave += new EventHandler(dgv_Leave);
            dgv.CellBeginEdit += new DataGridViewCellCancelEventHandler(dgv_CellBeginEdit);
            dgv.DataSourceChanged += new EventHandler(dgv_DataSourceChanged);
            dgv.UserDeletedRow += new DataGridViewRowEventHandler(dgv_UserDeletedRow);
            dgv.RowsRemoved += new DataGridViewRowsRemovedEventHandler(dgv_RowsRemoved);

            //Pievieno och iestāda ToolStripButton tekstus
            tb_accept.Tag = dgv;
            tb_accept.Text = "Apstiprināt";
            tb_reject.Tag = dgv;
            tb_reject.Text = "Atcelt";

            //Pievieno katru ToolStripButton atsevišķas metodes pie notikumiem (click)
            tb_accept.Click += new EventHandler(tb_accept_Click);
            tb_reject.Click += new EventHandler(tb_reject_Click);

            // The order matters: every handler treats list[0] as the accept button and list[1] as
            // the reject button.
            tsBtn.Add(tb_accept);
            tsBtn.Add(tb_reject);
            //Pievieno ToolStripButton sarakstu datu tabulā
            dgv.Tag = tsBtn;
        }

        /// <summary>
        /// Saves pending changes and reloads from the stored adapter; despite the name, unsaved
        /// edits are saved first, not discarded.
        /// </summary>
        public static void ReloadDataTable(DataGridView dgv)
        {
            ApplyChanges(dgv, true);//reload data
        }
        #region handling
        /// <summary>
        /// After rows are removed, both buttons are enabled only if the data source has pending
        /// changes.
        /// </summary>
        static void dgv_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
        {
            DataGridView dgv = sender as DataGridView;
            if (dgv != null)
            {
                DGV.EndEditRow(dgv);
                // DataSourceHasChanges only looks at a DataTable or a DataSet with one table, so
                // other sources never enable the buttons here.
                if (DataSourceHasChanges(dgv))
                {
                    if (dgv.Tag != null)
                    {
                        if (dgv.Tag is List<ToolStripButton>)
                        {
                            List<ToolStripButton> list = (List<ToolStripButton>)dgv.Tag;
                            list[0].Enabled = true;
                            list[1].Enabled = true;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// A row deleted by the user always enables both buttons, without checking the data source
        /// for changes.
        /// </summary>
        static void dgv_UserDeletedRow(object sender, DataGridViewRowEventArgs e)
        {
            DataGridView dgv = sender as DataGridView;
            DGV.EndEditRow(dgv);
            if (dgv.Tag != null)
            {
                if (dgv.Tag is List<ToolStripButton>)
                {
                    List<ToolStripButton> list = (List<ToolStripButton>)dgv.Tag;
                    list[0].Enabled = true;
                    list[1].Enabled = true;
                }
            }
        }
        /// <summary>
        /// A new data source has no edits yet, so both buttons are disabled.
        /// </summary>
        static void dgv_DataSourceChanged(object sender, EventArgs e)
        {
            if ((sender as DataGridView).Tag != null)
            {
                if ((sender as DataGridView).Tag is List<ToolStripButton>)
                {
                    List<ToolStripButton> list = (List<ToolStripButton>)(sender as DataGridView).Tag;
                    list[0].Enabled = false;
                    list[1].Enabled = false;
                }
            }
        }
        /// <summary>
        /// Starting a cell edit enables both buttons even if the edit is later cancelled.
        /// </summary>
        static void dgv_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            if ((sender as DataGridView).Tag != null)
            {
                if ((sender as DataGridView).Tag is List<ToolStripButton>)
                {
                    List<ToolStripButton> list = (List<ToolStripButton>)(sender as DataGridView).Tag;
                    list[0].Enabled = true;
                    list[1].Enabled = true;
                }
            }
        }
        /// <summary>
        /// When focus leaves the grid with pending changes, it asks the user whether to save; yes
        /// saves and reloads, no discards them.
        /// </summary>
        static void dgv_Leave(object sender, EventArgs e)
        {
            DataGridView dgv = sender as DataGridView;
            DGV.EndEditRow(dgv);
            if (DataSourceHasChanges(dgv))
            {
                // A DataSet source reaches this line only if it has exactly one table, because
                // DataSourceHasChanges returns false otherwise.
                DataTable dt = (dgv.DataSource as DataTable) ?? ((DataSet)dgv.DataSource).Tables[0];
                // Uses the "DisplayName" extended property as the caption whenever the table has
                // any extended properties, otherwise the table name.
                string dtCaption = dt.ExtendedProperties.Count > 0 ? dt.ExtendedProperties["DisplayName"].ToString() : dt.TableName;

                if (MSG.Dialog("Datu apstiptināšana", "Tabulas '" + dtCaption + "' dati tika modificēti" +
                    "\nvai vēlaties apstiprināt izmaiņas?"))
                {
                    ApplyChanges(dgv, true);//reload data
                }
                else
                {
                    RejectChanges(dgv);
                }

            }
            // Button state is recomputed from the data, so it stays enabled if saving failed and
            // the changes are still pending.
            if (dgv.Tag is List<ToolStripButton>)
            {
                List<ToolStripButton> list = (List<ToolStripButton>)dgv.Tag;
                list[0].Enabled = DataSourceHasChanges(dgv);
                list[1].Enabled = DataSourceHasChanges(dgv);
            }
        }
        /// <summary>
        /// Discards the grid's changes and disables both buttons; the button's Tag holds the grid,
        /// as set by AddStandartEvents.
        /// </summary>
        static void tb_reject_Click(object sender, EventArgs e)
        {
            if ((sender as ToolStripButton).Tag is DataGridView)
            {
                DataGridView dgv;
                dgv = (sender as ToolStripButton).Tag as DataGridView;
                RejectChanges(dgv);
                if (dgv.Tag != null)
                {
                    if (dgv.Tag is List<ToolStripButton>)
                    {
                        List<ToolStripButton> list = (List<ToolStripButton>)dgv.Tag;
                        list[0].Enabled = false;
                        list[1].Enabled = false;
                    }
                }
            }
        }
        /// <summary>
        /// Saves and reloads, then enables the buttons only if changes are still pending.
        /// </summary>
        static void tb_accept_Click(object sender, EventArgs e)
        {
            if ((sender as ToolStripButton).Tag is DataGridView)
            {
                DataGridView dgv;
                dgv = (sender as ToolStripButton).Tag as DataGridView;
                ApplyChanges(dgv, true);
                if (dgv.Tag != null)
                {
                    if (dgv.Tag is List<ToolStripButton>)
                    {
                        List<ToolStripButton> list = (List<ToolStripButton>)dgv.Tag;
                        list[0].Enabled = DataSourceHasChanges(dgv); // ja saglabāt neizdevās, izmaiņas paliek
                        list[1].Enabled = DataSourceHasChanges(dgv);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns true when the single table has any added, modified or deleted row; GetChanges
        /// returns null when no row has that state.
        /// </summary>
        private static bool DataSourceHasChanges(DataGridView dgv)
        {
            DataTable dt;
            if (dgv.DataSource is DataTable)
            {
                dt = (DataTable)dgv.DataSource;
                // Non-short-circuit | runs all three GetChanges calls; the result is the same as
                // with ||.
                return dt.GetChanges(DataRowState.Added) != null |
                     dt.GetChanges(DataRowState.Modified) != null |
                     dt.GetChanges(DataRowState.Deleted) != null;
            }
            else if (dgv.DataSource is DataSet)
            {
                DataSet ds = (DataSet)dgv.DataSource;
                // A DataSet with zero tables or with several tables is reported as having no
                // changes.
                if (ds.Tables.Count == 1)
                {
                    dt = ds.Tables[0];
                    return dt.GetChanges(DataRowState.Added) != null |
                         dt.GetChanges(DataRowState.Modified) != null |
                         dt.GetChanges(DataRowState.Deleted) != null;
                }
                else { return false; }
            }
            else return false;
        }

        /// <summary>
        /// Asks for a file name and passes the bound DataTable to DB_UTILITE.PrintDataTable2File;
        /// cancelling the dialog writes nothing.
        /// </summary>
        public static void Save2File(DataGridView dgv)
        {
            if (dgv != null)
            {
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.Filter = "CSV File (UNICODE, UTF8)|*.xls";
                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    // The cast requires the data source to be a DataTable; another source type
                    // throws InvalidCastException here.
                    DB_UTILITE.PrintDataTable2File((DataTable)dgv.DataSource, sfd.FileName);
                }
            }
        }
    }
}
