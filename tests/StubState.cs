/*
 * Gives every test a fresh folder under the temp path, named with a GUID. It points STUB_STATE at
 * that folder and resets the program's registry key. Disposing deletes the folder. Tests run one
 * at a time because the environment variable and the registry key are shared by the whole process.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MyShares___C_.Tests
{
    /// <summary>
    /// Gives each test an empty stand-in state folder and the program's registry key as the
    /// installer leaves it.
    /// </summary>
    public abstract class StubState : IDisposable
    {
        protected const string Key = @"HKEY_CURRENT_USER\Software\MyShares";
        protected readonly string State = Path.Combine(Path.GetTempPath(), "stub-state-" + Guid.NewGuid());

        protected StubState()
        {
            Directory.CreateDirectory(State);
            // Set per test, so any test running alongside would see this folder.
            Environment.SetEnvironmentVariable("STUB_STATE", State);
            Registry.SetValue(Key, "ShareList", @"H,\\localhost\home\;P,\\files.example\proj");
            // A value of 1 makes the next share list read come from the registry.
            Registry.SetValue(Key, "InstallChanged", 1);
        }

        protected string StateFile(string name)
        {
            string path = Path.Combine(State, name);
            // Null for a missing file lets tests assert that something was never written.
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        protected void Seed(string name, string text)
        {
            // Creates subfolders such as credentials first.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(State, name)));
            File.WriteAllText(Path.Combine(State, name), text);
        }

        public virtual void Dispose()
        {
            Directory.Delete(State, true);
        }
    }
}
