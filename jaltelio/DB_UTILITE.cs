using System.Data;
using System.IO;
using System.Text;

namespace jaltelio
{
    public class DB_UTILITE
    {
        /// <summary>
        /// Ieraksta datu tabulu teksta failā (UTF8): pirmajā rindā kolonu nosaukumi,
        /// tālāk pa vienai tabulas rindai, vērtības atdalītas ar tabulāciju.
        /// </summary>
        /// <param name="dt">Datu tabula</param>
        /// <param name="FileName">Faila nosaukums</param>
        public static void PrintDataTable2File(DataTable dt, string FileName)
        {
            // Overwrites any existing file.
            using (StreamWriter s = new StreamWriter(FileName, false, Encoding.UTF8))
            {
                // One buffer is reused for the header and every row.
                string[] row = new string[dt.Columns.Count];
                for (int i = 0; i < dt.Columns.Count; i++)
                    row[i] = dt.Columns[i].ColumnName;
                s.WriteLine(string.Join("\t", row));

                foreach (DataRow dr in dt.Rows)
                {
                    // Values of deleted rows cannot be read, so those rows are skipped.
                    if (dr.RowState == DataRowState.Deleted) continue;
                    for (int i = 0; i < dt.Columns.Count; i++)
                        row[i] = dr[i].ToString();
                    s.WriteLine(string.Join("\t", row));
                }
            }
        }
    }
}
