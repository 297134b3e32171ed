/*
 * Picks a folder through the Windows SHBrowseForFolder dialog and stores it as an absolute path.
 * PickFolder opens the dialog seeded with the current folderPath. An empty result counts as
 * cancellation; otherwise ApplySelectedPath normalizes the path, optionally creates the directory,
 * stores it, and raises both the Inspector UnityEvent and the C# event. Failures in that step are
 * logged and reported through the paired error events. SetFolder and ClearFolder change the path
 * silently.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace TALLELIX.UtilitySystems.FolderPathSystem
{
    [DisallowMultipleComponent]
    public sealed class Mn_FolderPicker : MonoBehaviour
    {
        [Header("State")]
        [FolderPath]
        [SerializeField] private string folderPath = "";

        [Header("Dialog")]
        [SerializeField] private string dialogTitle = "Select a folder";

        [Header("Behavior")]
        [Tooltip("If true, the selected folder will be created if it doesn't exist.")]
        [SerializeField] private bool createIfMissing = true;

        [Header("Events (Inspector)")]
        [SerializeField] private StringEvent onFolderPicked = new StringEvent();
        [SerializeField] private UnityEvent onCancelled = new UnityEvent();
        [SerializeField] private StringEvent onError = new StringEvent();

        // C# events
        public event Action<string> FolderPicked;
        public event Action Cancelled;
        public event Action<string> Error;

        public string FolderPath => folderPath;

        public void PickFolder()
        {
            // Blocks until the dialog closes; an empty string comes back both for a user cancel
            // and for a selection with no file-system path.
            string selected = WindowsNativeFolderPicker.Open(dialogTitle, folderPath);

            if (string.IsNullOrWhiteSpace(selected))
            {
                InvokeCancelled();
                return;
            }

            ApplySelectedPath(selected);
        }

        public void SetFolder(string absolutePath)
        {
            // Null becomes empty and surrounding whitespace is trimmed; unlike ApplySelectedPath,
            // the value is not made absolute or checked on disk.
            folderPath = (absolutePath ?? "").Trim();
        }

        public void ClearFolder()
        {
            folderPath = "";
        }

        private void ApplySelectedPath(string selected)
        {
            try
            {
                // Resolves a relative path against the process working directory; since folderPath
                // is assigned only after this and CreateDirectory, any exception leaves the
                // previous path in place.
                selected = Path.GetFullPath(selected);

                if (createIfMissing && !Directory.Exists(selected))
                    Directory.CreateDirectory(selected);

                folderPath = selected;

                // Inspector listeners run first; an exception thrown by a FolderPicked subscriber
                // is also caught below, after the path has already been stored.
                onFolderPicked?.Invoke(folderPath);
                FolderPicked?.Invoke(folderPath);
            }
            catch (Exception e)
            {
                InvokeError("PickFolder failed: " + e.Message);
            }
        }

        private void InvokeCancelled()
        {
            onCancelled?.Invoke();
            Cancelled?.Invoke();
        }

        private void InvokeError(string msg)
        {
            Debug.LogError("[Mn_FolderPicker] " + msg, this);

            onError?.Invoke(msg);
            Error?.Invoke(msg);
        }

        /// <summary>
        /// Serializable closed generic so Unity can show and save string-argument events in the
        /// Inspector.
        /// </summary>
        [Serializable]
        public sealed class StringEvent : UnityEvent<string> { }

        // -------- Native Windows folder picker (SHBrowseForFolder) --------
        private static class WindowsNativeFolderPicker
        {
            /// <summary>
            /// The display-name and path buffers are sized for this many UTF-16 characters, as the
            /// shell API expects.
            /// </summary>
            private const int MAX_PATH = 260;

            // Flags
            private const uint BIF_RETURNONLYFSDIRS = 0x00000001; // only file system dirs
            private const uint BIF_NEWDIALOGSTYLE = 0x00000040;   // modern look (Vista+)
            private const uint BIF_EDITBOX = 0x00000010;          // allow typing path

            // Callback messages
            private const int BFFM_INITIALIZED = 1;
            private const int BFFM_SETSELECTIONW = 0x0467; // WM_USER + 103

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            private struct BROWSEINFO
            {
                public IntPtr hwndOwner;
                public IntPtr pidlRoot;
                public IntPtr pszDisplayName; // allocated buffer
                [MarshalAs(UnmanagedType.LPWStr)]
                public string lpszTitle;
                public uint ulFlags;
                public BrowseCallbackProc lpfn;
                public IntPtr lParam;
                public int iImage;
            }

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            private delegate int BrowseCallbackProc(IntPtr hwnd, uint uMsg, IntPtr lParam, IntPtr lpData);

            [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
            private static extern IntPtr SHBrowseForFolder(ref BROWSEINFO bi);

            [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
            private static extern bool SHGetPathFromIDListW(IntPtr pidl, StringBuilder pszPath);

            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            private static extern IntPtr SendMessageW(IntPtr hWnd, int msg, IntPtr wParam, string lParam);

            [DllImport("ole32.dll")]
            private static extern void CoTaskMemFree(IntPtr pv);

            public static string Open(string title, string initialFolder)
            {
                // For display name buffer
                IntPtr displayNamePtr = Marshal.AllocHGlobal(MAX_PATH * 2);

                // Stays null when there is no initial folder, so the shell runs without a
                // callback.
                BrowseCallbackProc cb = null;

                try
                {
                    if (!string.IsNullOrWhiteSpace(initialFolder))
                    {
                        // On BFFM_INITIALIZED the callback sends BFFM_SETSELECTIONW with wParam 1,
                        // meaning lParam is a path string rather than a pidl.
                        cb = (hwnd, msg, lParam, lpData) =>
                        {
                            if (msg == BFFM_INITIALIZED)
                            {
                                // Select initial folder
                                SendMessageW(hwnd, BFFM_SETSELECTIONW, new IntPtr(1), initialFolder);
                            }
                            return 0;
                        };
                    }

                    BROWSEINFO bi = new BROWSEINFO
                    {
                        hwndOwner = IntPtr.Zero,
                        pidlRoot = IntPtr.Zero,
                        pszDisplayName = displayNamePtr,
                        lpszTitle = string.IsNullOrWhiteSpace(title) ? "Select a folder" : title,
                        ulFlags = BIF_RETURNONLYFSDIRS | BIF_NEWDIALOGSTYLE | BIF_EDITBOX,
                        lpfn = cb,
                        lParam = IntPtr.Zero,
                        iImage = 0
                    };

                    // Modal call that blocks the calling thread until the user closes the dialog;
                    // a zero pidl means cancel.
                    IntPtr pidl = SHBrowseForFolder(ref bi);
                    if (pidl == IntPtr.Zero)
                        return string.Empty; // cancelled

                    try
                    {
                        StringBuilder path = new StringBuilder(MAX_PATH);
                        // Fails for virtual items that have no file-system path, which PickFolder
                        // then treats as a cancel.
                        if (!SHGetPathFromIDListW(pidl, path))
                            return string.Empty;

                        return path.ToString();
                    }
                    finally
                    {
                        // The shell allocates the pidl with the COM task allocator, so it is
                        // released here on every return path.
                        CoTaskMemFree(pidl);
                    }
                }
                finally
                {
                    // The display-name buffer is unused after the call but must outlive it, so it
                    // is freed last.
                    Marshal.FreeHGlobal(displayNamePtr);
                }
            }
        }
    }
}
