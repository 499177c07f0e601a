using System;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;

namespace AutoUpdateClient
{
    public class UAC
    {
        /// <summary>
        /// A process that is not elevated relaunches its own executable with the "runas" verb, then
        /// exits. It never returns here unless Process.Start throws, for example when the elevation
        /// prompt is declined.
        /// </summary>
        public void RunAsAdmin()
        {
            if (!IsAdministrator())
            {
                string assemblyLocation = Process.GetCurrentProcess().MainModule.FileName;
                var info = new ProcessStartInfo(assemblyLocation);
                info.Verb = "runas";
                string[] Args = Environment.GetCommandLineArgs();
                string ArgsStr = string.Empty;

                int indx = 0;
                // The first element is the program path, so it is skipped. Each remaining argument
                // is wrapped in quotes and followed by a space.
                foreach (string arg in Args)
                {
                    indx += 1;
                    if (indx > 1)
                    {
                        ArgsStr += "\"" + arg + "\" ";
                    }
                }
                info.Arguments = ArgsStr;
                Process.Start(info);
                Environment.Exit(0);
            }
        }

        static bool IsAdministrator()
        {
            var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Returns true only when an Allow rule for the built-in Users group already holds every
        /// bit of Modify. A missing directory, or any error while reading the ACL, gives false.
        /// </summary>
        public bool HasFolderWritePermission(string destDir)
        {
            if (string.IsNullOrEmpty(destDir) || !System.IO.Directory.Exists(destDir)) return false;

            try
            {
                DirectorySecurity security = System.IO.Directory.GetAccessControl(destDir);
                SecurityIdentifier users = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
                foreach (AuthorizationRule rule in security.GetAccessRules(true, true, typeof(SecurityIdentifier)))
                {
                    if (rule.IdentityReference == users)
                    {
                        FileSystemAccessRule rights = (FileSystemAccessRule)rule;
                        if (rights.AccessControlType == AccessControlType.Allow)
                        {
                            // OR-ing Modify leaves the value unchanged only when all Modify bits
                            // are already set.
                            if ((int)rights.FileSystemRights == ((int)rights.FileSystemRights | (int)FileSystemRights.Modify))
                                return true;
                        }
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
    }
}
