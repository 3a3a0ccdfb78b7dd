/*
 * Reads and writes string settings under one registry key, and resolves three file paths from it,
 * falling back to fixed locations in the Windows system folder. Each Get method resets the shared
 * BaseRegistryKey and SubKey properties, reads a stored path through ReadRegistry, and returns it
 * only if that file exists. Otherwise it builds a default under the 32-bit system folder, which
 * Is64Bit selects. The Write methods store paths through WriteRegistry. Errors are caught and can
 * be shown in a message box.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace GlgpsRunDll
{
    public class Registry
    {
        /// <summary>
        /// Path below BaseRegistryKey that every read and write uses; the Get and Write path
        /// methods overwrite it before each access.
        /// </summary>
        private string subKey = "SOFTWARE\\Minetia\\GlgpsRunDll"; 
        public string SubKey
        {     
            get { return subKey; }     
            set { subKey = value; }
        }


        /// <summary>
        /// Hive that subKey is resolved against; defaults to HKEY_CURRENT_USER.
        /// </summary>
        private RegistryKey baseRegistryKey = Microsoft.Win32.Registry.CurrentUser;
        public RegistryKey BaseRegistryKey
        {
            get { return baseRegistryKey; }  
            set { baseRegistryKey = value; }
         }


        /// <summary>
        /// Off by default, so registry failures are silent and callers learn of them only from a
        /// null or false result.
        /// </summary>
        private bool showError = false;
        public bool ShowError
        {
            get { return showError; }
            set { showError = value; }
        }


        #region 读取注册表 Read
        /// <summary>
        /// 读取注册表 Read
        /// </summary>
        public string ReadRegistry(string KeyName)
        {
            // The subkey opens read-only; if it does not exist the method returns null without
            // raising an error. The value name is upper-cased, as WriteRegistry does, so both use
            // the same name. A missing value also gives null, while a non-string value makes the
            // cast throw, which is caught and turned into null.
            RegistryKey rk = baseRegistryKey;
            using (RegistryKey sk1 = rk.OpenSubKey(subKey))
            {
                if (sk1 == null) return null;
                try { return (string)sk1.GetValue(KeyName.ToUpper()); }
                catch (Exception e)
                {
                    ShowErrorMessage(e, "Reading registry " + KeyName.ToUpper());
                    return null;
                }
            }
        }
        #endregion

        #region 写入注册表 Write
        /// <summary>
        /// 写入注册表 Write ： Registry.WriteRegistry("TestKey", "256");
        /// </summary>
        public bool WriteRegistry(string KeyName, object Value)
        {
            try
            {
                RegistryKey rk = baseRegistryKey;
                // CreateSubKey opens the key for writing, or creates it and any missing parent
                // keys, so the first write succeeds even when the key is absent.
                using (RegistryKey sk1 = rk.CreateSubKey(subKey))
                {
                    sk1.SetValue(KeyName.ToUpper(), Value);
                }
                return true;
            }
            catch (Exception e)
            {
                ShowErrorMessage(e, "Writing registry " + KeyName.ToUpper());
                return false;
            }
        }
        #endregion

        #region 显示错误信息
        private void ShowErrorMessage(Exception e, string Title)
        {
            // Only displays a dialog when ShowError is set; the caller still handles the failure
            // through its return value.
            if (showError == true)
                MessageBox.Show(e.Message,
                Title
                , MessageBoxButtons.OK
                , MessageBoxIcon.Error);
        }
        #endregion

        #region 判断32还是64位系统
        public bool Is64Bit()
        {
            // True for a 64-bit process (pointer size 8), and also for a 32-bit process under
            // WOW64, where PROCESSOR_ARCHITEW6432 is set; false only for a 32-bit process on a
            // 32-bit system.
            if (IntPtr.Size == 8 || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
                return true;
            else
                return false;
        }
        #endregion        

        #region 获取GlgpsRunDll.dll的位置
        public string GetRunDllPath()
        {
            // Resetting the shared properties means any earlier change a caller made to
            // BaseRegistryKey or SubKey is lost after this call.
            BaseRegistryKey = Microsoft.Win32.Registry.CurrentUser;
            SubKey = "SOFTWARE\\Minetia\\GlgpsRunDll";
            string files_RunDll = ReadRegistry("RunDllPath");
            // Three outcomes: a stored path to an existing file is returned as is; a stored path
            // to a missing file, or no stored value, falls back to rundll32.exe in the system
            // folder.
            if (!String.IsNullOrEmpty(files_RunDll))
            {
                if (File.Exists(files_RunDll))
                {
                    return files_RunDll;
                }
                else
                {
                    // On 64-bit Windows this is the 32-bit system folder (SystemX86); the fallback
                    // path is returned without checking that the file exists.
                    if (Is64Bit())
                    {
                        files_RunDll = Environment.GetFolderPath(Environment.SpecialFolder.SystemX86);
                    }
                    else
                    {
                        files_RunDll = Environment.GetFolderPath(Environment.SpecialFolder.System);
                    }
                    files_RunDll = files_RunDll + "\\rundll32.exe";
                }
            }
            else
            {
                if (Is64Bit())
                {
                    files_RunDll = Environment.GetFolderPath(Environment.SpecialFolder.SystemX86);
                }
                else
                {
                    files_RunDll = Environment.GetFolderPath(Environment.SpecialFolder.System);
                }
                files_RunDll = files_RunDll + "\\rundll32.exe";
            }
            return files_RunDll;
        }
        #endregion

        #region 获取BcmGnss.dll的位置
        /// <summary>
        /// Stores the path under the value name read back by GetBcmGnssDllPath; the success flag
        /// from WriteRegistry is discarded.
        /// </summary>
        public void WriteBcmGnssDllPath(string strPath)
        {
            BaseRegistryKey = Microsoft.Win32.Registry.CurrentUser;
            SubKey = "SOFTWARE\\Minetia\\GlgpsRunDll";

            WriteRegistry("BcmGnssDllPath", strPath);
        }
        public string GetBcmGnssDllPath()
        {
            BaseRegistryKey = Microsoft.Win32.Registry.CurrentUser;
            SubKey = "SOFTWARE\\Minetia\\GlgpsRunDll";
            string files_BcmGnss = ReadRegistry("BcmGnssDllPath");
            // Same resolution as GetRunDllPath, but the fallback is drivers\UMDF\BcmGnss.dll under
            // the chosen system folder.
            if (!String.IsNullOrEmpty(files_BcmGnss))
            {
                if (File.Exists(files_BcmGnss))
                {
                    return files_BcmGnss;
                }
                else
                {
                    if (Is64Bit())
                    {
                        files_BcmGnss = Environment.GetFolderPath(Environment.SpecialFolder.SystemX86);
                    }
                    else
                    {
                        files_BcmGnss = Environment.GetFolderPath(Environment.SpecialFolder.System);
                    }
                    files_BcmGnss = files_BcmGnss + "\\drivers\\UMDF\\BcmGnss.dll";
                }
            }
            else
            {
                if (Is64Bit())
                {
                    files_BcmGnss = Environment.GetFolderPath(Environment.SpecialFolder.SystemX86);
                }
                else
                {
                    files_BcmGnss = Environment.GetFolderPath(Environment.SpecialFolder.System);
                }
                files_BcmGnss = files_BcmGnss + "\\drivers\\UMDF\\BcmGnss.dll";
            }
            return files_BcmGnss;
        }
        #endregion

        #region 获取BcmGnssConfig.xml的位置
        /// <summary>
        /// Stores the path read back by GetXmlPath; a failed write is not reported to the caller.
        /// </summary>
        public void WriteXmlPath(string strPath)
        {
            BaseRegistryKey = Microsoft.Win32.Registry.CurrentUser;
            SubKey = "SOFTWARE\\Minetia\\GlgpsRunDll";

            WriteRegistry("XmlPath", strPath);
        }
        public string GetXmlPath()
        {
            BaseRegistryKey = Microsoft.Win32.Registry.CurrentUser;
            SubKey = "SOFTWARE\\Minetia\\GlgpsRunDll";
            string file_Config = ReadRegistry("XmlPath");
            // Same resolution as the other getters, but the fallback is
            // drivers\UMDF\BcmGnssConfig.xml, which is not checked for existence.
            if (!String.IsNullOrEmpty(file_Config))
            {
                if (File.Exists(file_Config))
                {
                    return file_Config;
                }
                else
                {
                    if (Is64Bit())
                    {
                        file_Config = Environment.GetFolderPath(Environment.SpecialFolder.SystemX86);
                    }
                    else
                    {
                        file_Config = Environment.GetFolderPath(Environment.SpecialFolder.System);
                    }
                    file_Config = file_Config + "\\drivers\\UMDF\\BcmGnssConfig.xml"; 
                }
            }
            else
            {
                if (Is64Bit())
                {
                    file_Config = Environment.GetFolderPath(Environment.SpecialFolder.SystemX86);
                }
                else
                {
                    file_Config = Environment.GetFolderPath(Environment.SpecialFolder.System);
                }
                file_Config = file_Config + "\\drivers\\UMDF\\BcmGnssConfig.xml";                
            }
            return file_Config;
        }
        #endregion
    }
}
