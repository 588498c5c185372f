using System;
using System.IO;
using System.Linq;
using UpdaterServiceUtility.Models;
using static UpdaterServiceUtility.Models.Constants;
using static UpdaterServiceUtility.Models.WinApi;

namespace UpdaterServiceUtility
{
    /// <summary>
    /// File and message helpers; DeleteDirectory reports failure by returning false rather than
    /// throwing.
    /// </summary>
    public class Utility : IUtility
    {
        /// <summary>
        /// Delete a folder with all content present inside it.
        /// </summary>
        /// <param name="directoryPath"></param>
        /// <returns></returns>
        public bool DeleteDirectory(string directoryPath)
        {
            try
            {
                // A missing folder is counted as success, so repeated cleanup calls are harmless.
                if (Directory.Exists(directoryPath))
                {
                    // Files are deleted one by one first, then the tree; any failure, such as a
                    // locked file, stops the pass and returns false.
                    var files = Directory.GetFiles(directoryPath, "*.*", SearchOption.AllDirectories).ToList();
                    files.ForEach(f =>
                        {
                            File.Delete(f);
                        });

                    Directory.Delete(directoryPath, true);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Cleans up the common folder for updater-services and updater-plugins-framework alone in non-admin path
        /// </summary>
        public void CleanCommonDownloadedBinariesFolder()
        {
            // The parent of a fresh GUID path is the shared UpdaterBinaries folder, so this
            // reaches the common download folder, not a per-call one.
            string commonDownloadedBinariesPath = Path.Combine(Path.GetDirectoryName(new RegistryValues().GetUpdateBinariesFolderPath()), DownloadedBinariesFolder);
            DeleteDirectory(commonDownloadedBinariesPath);
        }

        #region private methods
        private IntPtr IntPtrAlloc<T>(T param)
        {
            IntPtr retVal = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(param));
            System.Runtime.InteropServices.Marshal.StructureToPtr(param, retVal, false);
            return retVal;
        }
        #endregion

        /// <summary>
        /// This function is used to send message to updater.
        /// </summary>
        /// <param name="hWnd">window handle</param>
        /// <param name="Msg">start message</param>
        /// <param name="wParam">message details</param>
        /// <param name="copydata">structure coined by user to denote what message to send and encode content</param>
        /// <returns></returns>
        public int SendUpdaterMessage(IntPtr hWnd, int Msg, int wParam, ref COPYDATASTRUCT copydata)
        {
            // Unmanaged copy of the struct; the finally block frees it on every path, including
            // when sending throws.
            IntPtr COPYDATASTRUCT_Ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(copydata));
            try
            {
                System.Runtime.InteropServices.Marshal.StructureToPtr(copydata, COPYDATASTRUCT_Ptr, false);

                // Only the struct is copied; the buffer lpData points to must stay valid until
                // this synchronous send returns.
                return SendUpdaterMessage(hWnd, Msg, wParam, COPYDATASTRUCT_Ptr);
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(COPYDATASTRUCT_Ptr);
            }
        }

        /// <summary>
        /// This function is used to send message to updater.
        /// </summary>
        /// <param name="hWnd">window handle</param>
        /// <param name="Msg">start message</param>
        /// <param name="wParam">message details</param>
        /// <param name="lParam">content</param>
        /// <returns></returns>
        public int SendUpdaterMessage(IntPtr hWnd, int Msg, int wParam, IntPtr lParam)
        {
            int result = -1;

            //Timeout of 1 second for SendMessageTimeout call.
            const int TIMEOUT_IN_MS = 1000;
            // Msg is ignored and WM_COPYDATA is always sent. If the call fails or times out after
            // one second on a hung window, result can stay -1, so -1 means no reply.
            SendMessageTimeout(hWnd, WM_COPYDATA, new IntPtr(wParam), lParam, SendMessageTimeoutFlags.SMTO_ABORTIFHUNG, TIMEOUT_IN_MS, out result);
            return result;
        }
    }
}
