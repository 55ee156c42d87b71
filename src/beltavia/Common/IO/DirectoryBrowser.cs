using System;
using System.IO;
using System.Windows.Forms;

namespace beltavia.Common.IO
{
    /// <summary>
    /// Provides an easy way to browse directory.
    /// </summary>
    public class DirectoryBrowser
    {
        #region Members

        private readonly string m_sDirName;

        private readonly string m_sPath;

        #endregion  // Members

        #region Construction

        /// <summary>
        /// <see cref="DirectoryBrowser"/> constructor.
        /// </summary>
        /// <param name="v_sDirectory">Name of directory.</param>
        public DirectoryBrowser(string v_sDirectory)
        {
            // The full path is fixed here, so later changes to the current directory do not move
            // this instance. A missing directory throws IOException.
            m_sPath = Path.GetFullPath(v_sDirectory);
            if (!Directory.Exists(v_sDirectory))
            {
                throw new IOException("Directory is not exist", null);
            }
            // The name comes from the argument as given, not from the full path, and only
            // DirectorySeparatorChar is searched for. "C:\Data\" gives an empty name, which falls
            // back to the full path.
            m_sDirName = v_sDirectory.Substring(v_sDirectory.LastIndexOf(Path.DirectorySeparatorChar) + 1);
            if (string.IsNullOrEmpty(m_sDirName))
            {
                m_sDirName = m_sPath;
            }
        }

        #endregion  // Construction

        #region Public properties

        /// <summary>
        /// Gets the child directories.
        /// </summary>
        public DirectoryBrowser[] Child
        {
            get
            {
                // A new object is built for each child on every access. A child removed in the
                // meantime makes this throw IOException.
                string[] subDirs = Directory.GetDirectories(m_sPath);
                var res = new DirectoryBrowser[subDirs.Length];
                for (int i = 0; i < subDirs.Length; i++)
                {
                    res[i] = new DirectoryBrowser(subDirs[i]);
                }
                return res;
            }
        }

        /// <summary>
        /// Gets files in the directory.
        /// </summary>
        public string[] Files
        {
            get { return Directory.GetFiles(m_sPath); }
        }

        /// <summary>
        /// Gets a full path of the directory.
        /// </summary>
        public string FullPath
        {
            get { return m_sPath; }
        }

        /// <summary>
        /// Gets a name of directory.
        /// </summary>
        public string Name
        {
            get { return m_sDirName; }
        }

        /// <summary>
        /// Gets a parent of this instance.
        /// </summary>
        public DirectoryBrowser Parent
        {
            get
            {
                try
                {
                    // At a root, GetDirectoryName returns null and construction fails, so the
                    // root's Parent is null. Any other failure also yields null.
                    string dir = Path.GetDirectoryName(m_sPath);
                    return new DirectoryBrowser(dir);
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets directory, where application had been started.
        /// </summary>
        public static string StartupDir
        {
            get { return Application.StartupPath; }
        }

        /// <summary>
        /// Gets directory, where windows was installed.
        /// </summary>
        public static string SystemDir
        {
            // Null when the variable is not set.
            get { return Environment.GetEnvironmentVariable("windir"); }
        }

        /// <summary>
        /// Gets a value of system TEMP directory.
        /// </summary>
        public static string TempDirSystem
        {
            get { return Path.GetTempPath(); }
        }

        /// <summary>
        /// Gets value of current user TEMP directory.
        /// </summary>
        public static string TempDirUser
        {
            // Reads the user-scope setting rather than this process's environment. It can
            // therefore differ from TempDirSystem, and it is null where none is stored.
            get { return Environment.GetEnvironmentVariable("temp", EnvironmentVariableTarget.User); }
        }

        /// <summary>
        /// Gets a value, which shows if current user has write permission to this directory.
        /// </summary>
        public bool WriteAccess
        {
            get
            {
                try
                {
                    // A fresh GUID name avoids touching an existing file. Any failure, including
                    // in the delete, yields false, and a failed delete leaves the probe file
                    // behind.
                    var guid = Guid.NewGuid();
                    string file = Path.Combine(m_sPath, guid.ToString());

                    // try to open file with write access
                    using (FileStream fs = File.Create(file))
                    {
                        fs.WriteByte(0x30);
                        fs.Flush();
                    }
                    File.Delete(file);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        #endregion  // Public properties
    }
}
