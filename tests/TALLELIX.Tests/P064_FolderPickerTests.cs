/*
 * Checks that picking a folder stores the answered path normalized, creates the folder when asked,
 * raises the inspector event before FolderPicked, and handles cancel and creation failure. Picker
 * returns the component with a function that reads a log of its raised events in order. Each test
 * writes its own answer file and temp root, and Dispose deletes both.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using TALLELIX.UtilitySystems.FolderPathSystem;
using Xunit;

namespace TALLELIX.Tests
{
    /// <summary>The shell dialog is the native stand-in (stubs/FolderPickerNative); the host's part names its answer in a file beside it.</summary>
    public class P064_FolderPickerTests : EngineTest
    {
        static readonly string Answer = Path.Combine(AppContext.BaseDirectory, "FolderPickerAnswer.txt");
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets a fresh temp folder.
        /// </summary>
        readonly string root = Directory.CreateTempSubdirectory("p064").FullName;

        static P064_FolderPickerTests()
        {
            string native = Path.Combine(AppContext.BaseDirectory, "libFolderPickerNative.so");
            // Only the three shell libraries are redirected; returning IntPtr.Zero leaves every
            // other import to the default lookup, and the static constructor sets this once
            // because .NET allows one resolver per assembly.
            NativeLibrary.SetDllImportResolver(typeof(Mn_FolderPicker).Assembly, (name, asm, path) =>
                name is "shell32.dll" or "user32.dll" or "ole32.dll" ? NativeLibrary.Load(native) : IntPtr.Zero);
        }

        public override void Dispose() { File.Delete(Answer); Directory.Delete(root, true); base.Dispose(); }

        static (Mn_FolderPicker picker, Func<string> log) Picker(bool createIfMissing = true)
        {
            var picker = Host.Add<Mn_FolderPicker>().Set("createIfMissing", createIfMissing);
            picker.gameObject.SetActive(true);
            string log = "";
            picker.Get<Mn_FolderPicker.StringEvent>("onFolderPicked").AddListener(p => log += "inspector:" + p + ";");
            picker.FolderPicked += p => log += "picked:" + p + ";";
            picker.Cancelled += () => log += "cancelled;";
            picker.Error += e => log += "error;";
            return (picker, () => log);
        }

        [Fact]
        public void PickFolder_StoresTheAnsweredFolder_CreatingItWhenMissing()
        {
            string folder = Path.Combine(root, "a", "b");
            // The answer has a "." segment; the stored path is expected to be the normalized
            // folder.
            File.WriteAllText(Answer, Path.Combine(root, "a", ".", "b"));
            var (picker, log) = Picker();

            picker.PickFolder();

            Assert.True(Directory.Exists(folder));
            Assert.Equal(folder, picker.FolderPath);
            // The inspector event is logged before the C# event.
            Assert.Equal($"inspector:{folder};picked:{folder};", log());

            var (keepMissing, _) = Picker(createIfMissing: false);
            File.WriteAllText(Answer, Path.Combine(root, "c"));
            keepMissing.PickFolder();
            Assert.Equal(Path.Combine(root, "c"), keepMissing.FolderPath);
            // With createIfMissing off, the path is stored but no folder is made.
            Assert.False(Directory.Exists(keepMissing.FolderPath));
        }

        [Fact]
        public void Cancel_KeepsTheFolder_AndTheDialogStartsAtTheStoredOne()
        {
            var (picker, log) = Picker();
            // SetFolder trims the surrounding spaces, as the later comparison with root shows.
            picker.SetFolder("  " + root + " ");
            picker.PickFolder();
            // No answer file exists yet, so the pick ends in a cancel and FolderPath stays root.
            Assert.Equal("cancelled;", log());
            Assert.Equal(root, picker.FolderPath);

            File.WriteAllText(Answer, "");   // OK on the folder the dialog preselected
            picker.PickFolder();
            Assert.Equal($"cancelled;inspector:{root};picked:{root};", log());

            picker.ClearFolder();
            picker.PickFolder();             // nothing preselected: OK is refused, a cancel
            Assert.Equal("", picker.FolderPath);
            // EndsWith skips earlier entries; after ClearFolder and the refused OK, FolderPath is
            // "".
            Assert.EndsWith("picked:" + root + ";cancelled;", log());
        }

        [Fact]
        public void AFolderThatCannotBeCreated_RaisesError_AndKeepsThePreviousPath()
        {
            string file = Path.Combine(root, "file");
            File.WriteAllText(file, "x");
            // A path under an existing file cannot be created as a folder.
            File.WriteAllText(Answer, Path.Combine(file, "sub"));
            var (picker, log) = Picker();
            picker.SetFolder(root);

            using (new LogCapture()) picker.PickFolder();

            Assert.Equal("error;", log());
            // The failure raises only the error event and keeps the folder set before.
            Assert.Equal(root, picker.FolderPath);
        }
    }
}
