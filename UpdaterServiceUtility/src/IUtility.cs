/*
 * Declares helpers for deleting folders and sending a window message to the updater, with lParam
 * given either as a raw pointer or as a copy-data structure.
 */
using System;
using UpdaterServiceUtility.Models;

namespace UpdaterServiceUtility
{
    public interface IUtility
    {
        bool DeleteDirectory(string directoryPath);

        void CleanCommonDownloadedBinariesFolder();

        int SendUpdaterMessage(IntPtr hWnd, int Msg, int wParam, ref WinApi.COPYDATASTRUCT copydata);

        int SendUpdaterMessage(IntPtr hWnd, int Msg, int wParam, IntPtr lParam);
    }
}
