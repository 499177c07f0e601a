/*
 * Tests jaltelio's static grid helpers DGV, the XML and MSG utilities and DB_UTILITE against a
 * real DataGridView inside a shown form. Darbinieki builds the sample table that most tests bind.
 * ScrollGrid exposes the protected OnScroll and OnLeave so tests can raise scroll and leave events
 * on the grid.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using jaltelio;
using Xunit;

namespace Tests
{
    /// <summary>
    /// jaltelio DataGridView, XML, MSG un DB_UTILITE darbi ar tabulu formā (Xvfb)
    /// </summary>
    public class GridTests : IDisposable
    {
        private readonly TempFolder temp = new TempFolder();
        private readonly Form form = new Form();
        private readonly ScrollGrid dgv = new ScrollGrid();

        public class ScrollGrid : DataGridView
        {
            public void ScrollDown()
            {
                OnScroll(new ScrollEventArgs(ScrollEventType.SmallIncrement, 0, 1, ScrollOrientation.VerticalScroll));
            }

            public void LeaveGrid()
            {
                OnLeave(EventArgs.Empty);
            }
        }

        public GridTests()
        {
            // With no new-row placeholder, Rows.Count equals the number of data rows, which the
            // virtual mode test relies on.
            dgv.AllowUserToAddRows = false;
            form.Controls.Add(dgv);
            form.Show();
        }

        public void Dispose()
        {
            form.Dispose();
            temp.Dispose();
        }

        /// <summary>
        /// Row i gets id i*10 (10, 20, ...), the name Vārds i and the date 1980-01-01 plus i days.
        /// AcceptChanges leaves the rows Unchanged, so only later edits count as changes.
        /// </summary>
        public static DataTable Darbinieki(int count)
        {
            DataTable dt = new DataTable("darbinieki");
            dt.Columns.Add("id", typeof(int));
            dt.Columns.Add("vards", typeof(string));
            dt.Columns.Add("dzimis", typeof(DateTime));
            for (int i = 1; i <= count; i++)
                dt.Rows.Add(i * 10, "Vārds " + i, new DateTime(1980, 1, 1).AddDays(i));
            dt.AcceptChanges();
            return dt;
        }

        [Fact]
        public void GoToIdAndGoToRowMoveToTheRowWithThatValue()
        {
            dgv.DataSource = Darbinieki(5);

            // With ids 10, 20 and 30 first, id 30 sits at row index 2. Ids 35 and 0 are absent:
            // they return false and leave the current row at 2.
            Assert.True(DGV.GoToID(dgv, 30));
            Assert.Equal(2, DGV.GetCurrRowNum(dgv));
            Assert.False(DGV.GoToID(dgv, 35));
            Assert.False(DGV.GoToID(dgv, 0));
            Assert.Equal(2, DGV.GetCurrRowNum(dgv));
            Assert.True(DGV.GoToRow(dgv, "id", 50));
            Assert.Equal(4, DGV.GetCurrRowNum(dgv));

            // lietotājs sakārtojis tabulu pēc kolonnas: pozīcija ir sakārtotajā skatā
            dgv.Sort(dgv.Columns["id"], ListSortDirection.Descending);
            Assert.True(DGV.GoToID(dgv, 20));
            Assert.Equal(20, ((DataRowView)dgv.BindingContext[dgv.DataSource].Current)["id"]);
            Assert.True(DGV.GoToRow(dgv, "id", 50));
            Assert.Equal(50, ((DataRowView)dgv.BindingContext[dgv.DataSource].Current)["id"]);
            dgv.DataSource = null;
            Assert.Equal(0, DGV.GetCurrRowNum(dgv));
        }

        [Fact]
        public void HideColumnsByPrefixListAndExceptList()
        {
            dgv.DataSource = Darbinieki(1);

            // Matching ignores case and surrounding spaces, and nav, which names no column, is
            // ignored, so only vards is hidden.
            DGV.HideMultiColumns(dgv, " VARDS ,nav");
            Assert.Equal(new[] { true, false, true }, dgv.Columns.Cast<DataGridViewColumn>().Select(x => x.Visible));
            // id stays visible and dzimis is hidden; vards, hidden by the previous call, stays
            // hidden.
            DGV.HideAllColumnsExcept(dgv, "id,Vards");
            Assert.Equal(new[] { true, false, false }, dgv.Columns.Cast<DataGridViewColumn>().Select(x => x.Visible));
            // A lone i is enough to hide id, while StrInStr does not match vards against the list
            // item vards2.
            DGV.HideColumns(dgv, "i");
            Assert.False(dgv.Columns["id"].Visible);
            Assert.False(DGV.StrInStr("vards2,id", "vards"));
        }

        [Fact]
        public void ReplaceColumn2DateGivesCalendarColumnInPlace()
        {
            dgv.DataSource = Darbinieki(2);

            // The bound dzimis column is swapped for a CalendarColumn at the same index 2 with the
            // new header, and each cell keeps its DateTime. Row 0 (January 2) shows as 1980.01.02.
            DGV.ReplaceColumn2Date(dgv, "dzimis", "Dzimšanas datums");

            DataGridViewColumn column = dgv.Columns["dzimis"];
            Assert.IsType<CalendarColumn>(column);
            Assert.Equal(2, column.Index);
            Assert.Equal("Dzimšanas datums", column.HeaderText);
            Assert.IsType<CalendarCell>(dgv.Rows[0].Cells[2]);
            Assert.Equal(new DateTime(1980, 1, 2), dgv.Rows[0].Cells[2].Value);
            Assert.Equal("1980.01.02", dgv.Rows[0].Cells[2].FormattedValue);

            // nepiesaistīta datuma šūna bez vērtības
            dgv.DataSource = null;
            dgv.Columns.Clear();
            dgv.Columns.Add(new CalendarColumn());
            dgv.Rows.Add();
            dgv.CurrentCell = dgv.Rows[0].Cells[0];
            // An unbound calendar cell with no value must still enter edit mode.
            Assert.True(dgv.BeginEdit(false));
        }

        [Fact]
        public void LeavingAModifiedGridBoundToADataSetAsksAndRejectsOnNo()
        {
            DataSet ds = new DataSet();
            ds.Tables.Add(Darbinieki(2));
            dgv.DataSource = ds;
            dgv.DataMember = "darbinieki";
            ToolStripButton accept = new ToolStripButton(), reject = new ToolStripButton();
            DGV.AddStandartEvents(dgv, accept, reject);
            ds.Tables[0].Rows[0]["vards"] = "Labots";

            using (MessageBoxCloser closer = new MessageBoxCloser())
            {
                // Leaving the modified grid raises a box titled Datu apstiptināšana. After the
                // closer dismisses it, the edit is expected to be rolled back to Vārds 1.
                dgv.LeaveGrid();
                Assert.Equal(new[] { "Datu apstiptināšana" }, closer.Texts);
            }
            Assert.Equal("Vārds 1", ds.Tables[0].Rows[0]["vards"]);
        }

        [Fact]
        public void PrintDataTable2FileWritesHeaderAndRowsInUtf8()
        {
            DataTable dt = Darbinieki(2);
            // Deleting row 0 leaves one live row, so the file holds the tab-separated header plus
            // one line starting with 20, read back as UTF-8.
            dt.Rows[0].Delete();
            string file = temp.File("tabula.xls");

            DB_UTILITE.PrintDataTable2File(dt, file);

            string[] lines = File.ReadAllLines(file, System.Text.Encoding.UTF8);
            Assert.Equal(2, lines.Length);
            Assert.Equal("id\tvards\tdzimis", lines[0]);
            Assert.StartsWith("20\tVārds 2\t", lines[1]);
        }

        [Fact]
        public void VirtualModePastRowLimitLoadsFullyOnScroll()
        {
            DataTable dt = Darbinieki(201);

            // 201 rows switch the grid to virtual mode with 100 rows, and a scroll then binds the
            // table itself with all 201 rows. A 200-row table never uses virtual mode.
            new DGV_VirtualMode(dgv, dt);
            Assert.True(dgv.VirtualMode);
            Assert.Equal(100, dgv.Rows.Count);

            dgv.ScrollDown();
            Assert.False(dgv.VirtualMode);
            Assert.Same(dt, dgv.DataSource);
            Assert.Equal(201, dgv.Rows.Count);

            new DGV_VirtualMode(dgv, Darbinieki(200));
            Assert.False(dgv.VirtualMode);
            Assert.Equal(200, dgv.Rows.Count);
        }

        [Fact]
        public void XmlValuesAreWrittenAndReadBackWithDefaults()
        {
            XML.NewXMLValue(XML.FileName, "skaitlis", "42");
            // Writing the same key again replaces 42 with 43.
            XML.NewXMLValue(XML.FileName, "skaitlis", "43");
            XML.NewXMLValue(XML.FileName, "ieslegts", "1");
            XML.NewXMLValue(XML.FileName, "izslegts", "jā");

            Assert.Equal(43, XML.GetIntValue("skaitlis"));
            Assert.Equal(7, XML.GetIntValue("nav", 7));
            Assert.Equal(43.0, XML.GetDoubleValue("skaitlis"));
            Assert.True(XML.GetBoolValue("ieslegts"));
            // The present value jā reads as false despite the default true, while the missing key
            // returns the default.
            Assert.False(XML.GetBoolValue("izslegts", true));
            Assert.True(XML.GetBoolValue("nav", true));
            Assert.True(XML.RemoveXMLValue(XML.FileName, "skaitlis"));
            Assert.Equal("noklusētā", XML.GetStringValue("skaitlis", "noklusētā"));
        }

        [Fact]
        public void WriteMsgAppendsToTheLogFile()
        {
            MSG.WriteMsg("noklusētais žurnāls"); // blakus programmai, faila vārdā šodienas datums
            Assert.True(File.Exists(MSG.LogFileName));
            File.Delete(MSG.LogFileName);

            MSG.LogFileName = temp.File("AutoUpdate.log");

            MSG.WriteMsg("pirmā ziņa");
            // Message adds source, title and text after the same separator, giving a second line.
            MSG.Message("Virsraksts", "otrā ziņa", "GridTests");

            string[] lines = File.ReadAllLines(MSG.LogFileName);
            Assert.Equal(2, lines.Length);
            Assert.EndsWith(" | pirmā ziņa", lines[0]);
            Assert.EndsWith(" | GridTests | Virsraksts | otrā ziņa", lines[1]);
        }
    }
}
