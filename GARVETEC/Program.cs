/*
 * Entry point of the update client. It calls RunAsAdmin when HasFolderWritePermission returns
 * false for the current directory, then loads the configuration and rewrites it when loading
 * reports missing keys. It opens fmrMain only when three or four arguments follow the executable
 * path. Any other count shows a message listing every argument, and any exception is shown
 * prefixed with AutoUpdateClient.
 */
namespace AutoUpdateClient
{
	using System;
    using System.Security.AccessControl;
    using System.Security.Principal;
	using System.Windows.Forms;
    using jaltelio;

    static class Program
	{
		[STAThread]
		static void Main()
		{
            try
            {
                UAC elev = new UAC();
                bool HasPermission = elev.HasFolderWritePermission(Environment.CurrentDirectory);
                // Execution continues after RunAsAdmin returns, because nothing here ends the
                // current process.
                if (HasPermission == false)
                {
                    Console.WriteLine("Before RunAsAdmin");
                    elev.RunAsAdmin();
                    Console.WriteLine("After RunAsAdmin");
                }
                Console.WriteLine("Next with RunAsAdmin");

                // GetConfig returns false when either proxy flag is absent from the XML file or
                // reading fails, and the static values are then written back as the file.
                if (CONFIG.GetConfig() == false)
                    CONFIG.SetConfig();    

                // GetCommandLineArgs puts the executable path at index 0, so 4 means AppName
                // AppVersion HostID and 5 adds a parent program; fmrMain reads the same positions.
                if (Environment.GetCommandLineArgs().Length == 4 || Environment.GetCommandLineArgs().Length == 5)
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new fmrMain());
                }
                else
                {
                    string[] args = Environment.GetCommandLineArgs();
                    string argstr = string.Empty;
                    for (int i = 0; i < args.Length; i++)
                    {
                        // Numbering starts at 1 for index 0, so the executable path is item 1; a
                        // call with two arguments lists three lines.
                        argstr += string.Format("{0} = {1}\n", i + 1, args[i]);
                    }
                    MessageBox.Show(string.Format("Nekorekti nodoti komandrindas parametri: \nGARVETEC.exe AppName AppVersion HostID \n{0}", argstr));
                }
            }
            catch (Exception xcp) {
                MessageBox.Show("AutoUpdateClient:" + xcp.Message);
            }
		}        		
	}
}
