/*
 * Window that lists available updates from a GARVETEC instance, downloads their files and runs
 * their install commands. The constructor builds the GARVETEC object from the command-line
 * arguments, and Load renders the update list as coloured text. The first toolbar button downloads
 * each update's files into a folder named after its upd_hash. The second runs each update's cmd
 * file from that folder and then deletes the folder. update_step and update_progress are shared by
 * these steps to drive a progress bar running from 0 to 1000.
 */
namespace AutoUpdateClient
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Windows.Forms;
    using System.Drawing;
    using System.IO;
    using jaltelio;
	
	public class fmrMain : System.Windows.Forms.Form
	{
        private string App;
        private string Ver;
        private string HostID;
        /// <summary>
        /// Null unless a fifth command-line element is given; File.Exists returns false for null,
        /// so the parent-launch and auto-close steps are then skipped.
        /// </summary>
        private string ParentApp;
        /// <summary>
        /// Stays null when the argument count is neither 4 nor 5; Program only creates the form in
        /// those two cases.
        /// </summary>
        public GARVETEC garvetec;

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton toolStripButton2;
        private System.Windows.Forms.ToolStripButton toolStripButton3;
        private System.Windows.Forms.RichTextBox richTextBox1;
        private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar1;

        bool install_ok = true;
        /// <summary>
        /// Progress-bar units per downloaded file or installed update; it starts at 1000, the bar
        /// maximum, and is divided by the item count.
        /// </summary>
        double update_step = 1000;
        double update_progress = 0;

   	
		#region Constructor
		public fmrMain()
		{
			InitializeComponent();
            
            if (Environment.GetCommandLineArgs().Length == 4) {
                App = Environment.GetCommandLineArgs()[1];
                Ver = Environment.GetCommandLineArgs()[2];
                HostID = Environment.GetCommandLineArgs()[3];
                garvetec = new GARVETEC(App, Ver, HostID);
            }
            if (Environment.GetCommandLineArgs().Length == 5)
            {
                App = Environment.GetCommandLineArgs()[1];
                Ver = Environment.GetCommandLineArgs()[2];
                HostID = Environment.GetCommandLineArgs()[3];
                ParentApp = Path.Combine(Environment.CurrentDirectory, Environment.GetCommandLineArgs()[4]);
                garvetec = new GARVETEC(App, Ver, HostID);
            }

            // The list is fetched again by ShowUpdates during Load; an error here is only reported
            // and the form still opens.
            try {
                garvetec.GetUpdates();
            } catch (Exception xcp) {
                MSG.ShowMsg(xcp.Message);
            }
		}
		#endregion

        #region garvetecUpdate
        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            ShowUpdates();
        }
        /// <summary>
        /// Resets progress, reloads the list and writes one block per update: a bold blue heading
        /// with the version, a gray line with added and total_size, then the description. The rows
        /// need the columns version, added, total_size, describtion and files_count from the
        /// server's header line.
        /// </summary>
        private void ShowUpdates()
        {
            try
            {
                update_step = 1000;
                update_progress = 0;
                toolStripProgressBar1.Maximum = Convert.ToInt32(update_step);
                toolStripProgressBar1.Minimum = 0;

                richTextBox1.Text = String.Empty;
                garvetec.GetUpdates();
                if (garvetec.Updates == null || garvetec.Updates.Rows.Count == 0)
                {
                    richTextBox1.Text = "Šai versijai atjauninājumi nav pieejami!";
                    return;
                }
                int files_total = 0;

                for (int i = 0; i < garvetec.Updates.Rows.Count; i++)
                {
                    // Turns <br> tags into newlines; AcceptChanges afterwards marks these edits as
                    // unchanged.
                    garvetec.Updates.Rows[i]["describtion"] = garvetec.Updates.Rows[i]["describtion"].ToString().Replace("<br>", "\n");
                    files_total += Convert.ToInt32(garvetec.Updates.Rows[i]["files_count"]);
                }
                garvetec.Updates.AcceptChanges();
                // Splits the bar evenly over all files: 3 updates with 2, 3 and 5 files give 1000
                // / 10 = 100 units per downloaded file.
                update_step = update_step / files_total;
                toolStripButton2.Enabled = garvetec.Updates.Rows.Count > 0;
                toolStripButton3.Enabled = false;

                string ver;
                string added_size_str;
                string describtion;
                float label_font_size = 8.8F;
                List<TextColor> Coloring = new List<TextColor>();

                for (int update_num = 0; update_num < garvetec.Updates.Rows.Count; update_num++)
                {
                    ver = "Versija " + garvetec.Updates.Rows[update_num]["version"] + "";
                    added_size_str = " - " + garvetec.Updates.Rows[update_num]["added"] + " [" + garvetec.Updates.Rows[update_num]["total_size"] + "]\n";
                    describtion = garvetec.Updates.Rows[update_num]["describtion"].ToString() + "\n";

                    // Start is read before the text is appended, so it is the offset where that
                    // piece begins.
                    Coloring.Add(new TextColor(richTextBox1.Text.Length, ver, Color.Blue, new Font(richTextBox1.Font.FontFamily, label_font_size, FontStyle.Bold)));
                    richTextBox1.Text += ver;
                    Coloring.Add(new TextColor(richTextBox1.Text.Length, added_size_str, Color.Gray, new Font(richTextBox1.Font.FontFamily, label_font_size, FontStyle.Regular)));
                    richTextBox1.Text += added_size_str;
                    Coloring.Add(new TextColor(richTextBox1.Text.Length, describtion, Color.Black, new Font(richTextBox1.Font.FontFamily, label_font_size, FontStyle.Regular)));
                    richTextBox1.Text += describtion;
                }
                // Each run then selects its recorded range and receives its color and font,
                // working from the last run to the first.
                Coloring.Reverse();
                foreach (TextColor tc in Coloring)
                {
                    richTextBox1.Select(tc.Start, tc.Length);
                    richTextBox1.SelectionColor = tc.Color;
                    richTextBox1.SelectionFont = tc.Font;
                }
                // HideSelection is false, so without this the last formatted run would stay
                // highlighted.
                richTextBox1.Select(0, 0);
            }
            catch (Exception xcp) {
                MSG.ShowException(xcp);
            }
	    }
        /// <summary>
        /// Fetches the update list again and then each update's file list, saving every file as
        /// upd_hash/name under the current directory. Each file advances the bar by the update_step
        /// computed in ShowUpdates.
        /// </summary>
        private void toolStripButton2_Click(object sender, EventArgs e)
        {
            update_progress = 0;
            toolStripProgressBar1.Visible = true;
            foreach (DataRow dr in garvetec.GetUpdates().Rows) {
            	garvetec.GetUpdateFileList(dr["upd_hash"].ToString());
                foreach (DataRow fdr in garvetec.UpdateFileList.Rows)
                {
                    string path = fdr["upd_hash"].ToString() + "/" + fdr["name"].ToString();
                    string hash = fdr["file_hash"].ToString();
                    if (!Directory.Exists(fdr["upd_hash"].ToString()))
                        Directory.CreateDirectory(fdr["upd_hash"].ToString());
                    garvetec.GetFile(hash, path);
                    update_progress += update_step;
                    // Setting Value outside Minimum..Maximum throws ArgumentOutOfRangeException,
                    // so such a sum resets the bar to 0 instead; adding fractional steps can land
                    // slightly past 1000.
                    toolStripProgressBar1.Value = (update_progress >= toolStripProgressBar1.Minimum && update_progress <= toolStripProgressBar1.Maximum) ? Convert.ToInt32(update_progress) : 0;
                }
            }
            
            toolStripButton2.Enabled = true;
            // Install is enabled from the file list of the last update processed.
            toolStripButton3.Enabled = garvetec.UpdateFileList.Rows.Count > 0;

            // Leaves the full bar visible briefly before it is reset and hidden; the UI thread is
            // blocked meanwhile.
            System.Threading.Thread.Sleep(200);
            toolStripProgressBar1.Value = 0;
            toolStripProgressBar1.Visible = false;
        }  	
        /// <summary>
        /// Removes an update folder after its installer ran. If the recursive delete throws, it
        /// deletes the top-level files one by one and retries, and a second failure is ignored so
        /// the install loop goes on.
        /// </summary>
        private void Delete(string WorkingDir)
        {
            try
            {
                Directory.Delete(WorkingDir, true);
            }
            catch (Exception)
            {
                // Try delete files
                try
                {
                    DirectoryInfo di = new DirectoryInfo(WorkingDir);
                    FileInfo[] fis = di.GetFiles();
                    for (int i = 0; i < fis.Length; i++)
                    {
                        File.Delete(fis[i].FullName);
                    }
                    Directory.Delete(WorkingDir, true);
                }
                catch { }
            }
        }
        /// <summary>
        /// Runs each update's cmd file from its upd_hash folder, waiting for it to exit before
        /// deleting the folder and moving on. A missing cmd file marks the whole install as failed,
        /// but later updates still run.
        /// </summary>
        private void toolStripButton3_Click(object sender, EventArgs e)
        {
            update_step = 1000;
            update_progress = 0;
            toolStripProgressBar1.Maximum = Convert.ToInt32(update_step);
            toolStripProgressBar1.Minimum = 0;
            toolStripProgressBar1.Visible = true;
            install_ok = true;
            // The list is fetched only when none is loaded; otherwise the rows shown by
            // ShowUpdates are used.
            if (garvetec.Updates == null)
                garvetec.GetUpdates();
            // Here the bar advances per update, not per file: 4 updates give 250 units each.
            update_step = update_step / garvetec.Updates.Rows.Count;
            foreach (DataRow dr in garvetec.Updates.Rows)
            {
                string install_file = Path.Combine(Environment.CurrentDirectory, dr["upd_hash"].ToString(), dr["cmd"].ToString());
                string WorkingDir = Path.Combine(Environment.CurrentDirectory, dr["upd_hash"].ToString());
                if (File.Exists(install_file))
                {
                    System.Diagnostics.Process pr = new System.Diagnostics.Process();
                    pr.StartInfo.FileName = install_file;
                    pr.StartInfo.WorkingDirectory = WorkingDir;
                    pr.Start();
                    pr.WaitForExit();
                    Delete(WorkingDir);
                }
                else
                {
                    install_ok = false;
                }
                update_progress += update_step;
                toolStripProgressBar1.Value = (update_progress >= toolStripProgressBar1.Minimum && update_progress <= toolStripProgressBar1.Maximum) ? Convert.ToInt32(update_progress) : 0;
            }
            // After success both buttons stay disabled; after a failure both are enabled again so
            // download and install can be repeated.
            toolStripButton2.Enabled = !install_ok;
            toolStripButton3.Enabled = !install_ok;

            richTextBox1.Text = install_ok ? "Jauninājumu uzstādīšana pabeigta!" : "Kļūda jauninājumu uzstādīšanā...";
            richTextBox1.SelectAll();
            richTextBox1.SelectionColor = install_ok ? Color.Green : Color.Red;
            richTextBox1.Select(0, 0);
            
            System.Threading.Thread.Sleep(200);
            toolStripProgressBar1.Value = 0;
            toolStripProgressBar1.Visible = false;

            // Closes only after a full success with an existing parent program; FormClosing then
            // checks the close reason before starting that program.
            if (File.Exists(ParentApp) && install_ok) { Close(); }
        }
        /// <summary>
        /// Both buttons start disabled; ShowUpdates enables download only when the list has rows.
        /// </summary>
        private void fmrMain_Load(object sender, EventArgs e)
        {
            toolStripButton2.Enabled = false;
            toolStripButton3.Enabled = false;
            ShowUpdates();
        }
        private void fmrMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only the UserClosing reason starts the parent program; other reasons, such as a
            // system shutdown, skip it.
            if (File.Exists(ParentApp) && e.CloseReason == CloseReason.UserClosing) {
                System.Diagnostics.Process pr = new System.Diagnostics.Process();
                pr.StartInfo.FileName = ParentApp;
                pr.Start();
                e.Cancel = false;            
            }
        }


        #endregion

        #region Windows Forms Designer generated code
		private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		/// <summary>
		/// required method for designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(fmrMain));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButton2 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton3 = new System.Windows.Forms.ToolStripButton();
            this.toolStripProgressBar1 = new System.Windows.Forms.ToolStripProgressBar();
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton2,
            this.toolStripButton3,
            this.toolStripProgressBar1});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(808, 31);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripButton2
            // 
            this.toolStripButton2.Image = global::AutoUpdateClient.Properties.Resources.ark;
            this.toolStripButton2.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton2.Name = "toolStripButton2";
            this.toolStripButton2.Size = new System.Drawing.Size(177, 28);
            this.toolStripButton2.Text = "1. Lejuplādēt jauninājumus";
            this.toolStripButton2.Click += new System.EventHandler(this.toolStripButton2_Click);
            // 
            // toolStripButton3
            // 
            this.toolStripButton3.Image = global::AutoUpdateClient.Properties.Resources.configure;
            this.toolStripButton3.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton3.Name = "toolStripButton3";
            this.toolStripButton3.Size = new System.Drawing.Size(160, 28);
            this.toolStripButton3.Text = "2. Instalēt jauninājumus";
            this.toolStripButton3.Click += new System.EventHandler(this.toolStripButton3_Click);
            // 
            // toolStripProgressBar1
            // 
            this.toolStripProgressBar1.Name = "toolStripProgressBar1";
            this.toolStripProgressBar1.Size = new System.Drawing.Size(200, 28);
            this.toolStripProgressBar1.Visible = false;
            // 
            // richTextBox1
            // 
            this.richTextBox1.BackColor = System.Drawing.SystemColors.Info;
            this.richTextBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.richTextBox1.HideSelection = false;
            this.richTextBox1.Location = new System.Drawing.Point(0, 31);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.ReadOnly = true;
            this.richTextBox1.ShowSelectionMargin = true;
            this.richTextBox1.Size = new System.Drawing.Size(808, 358);
            this.richTextBox1.TabIndex = 0;
            this.richTextBox1.Text = "";
            // 
            // fmrMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(808, 389);
            this.Controls.Add(this.richTextBox1);
            this.Controls.Add(this.toolStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "fmrMain";
            this.Text = "AutoUpdateClient";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.fmrMain_FormClosing);
            this.Load += new System.EventHandler(this.fmrMain_Load);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
	}
}
