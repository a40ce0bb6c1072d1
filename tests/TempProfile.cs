using System;
using System.IO;
using Xunit;

namespace ThemeManager.Tests
{
    /// <summary>
    /// Points the profile folders (ApplicationData and LocalApplicationData follow XDG_CONFIG_HOME and
    /// XDG_DATA_HOME under Mono) at a new temporary folder before Common and Dal first build their paths,
    /// and deletes it after the tests.
    /// </summary>
    public sealed class TempProfile : IDisposable
    {
        public TempProfile()
        {
            Folder = Path.Combine(Path.GetTempPath(), "thememanager-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Folder, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Folder, "data"));
        }

        public string Folder { get; private set; }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }

    [CollectionDefinition("Profile")]
    public sealed class ProfileCollection : ICollectionFixture<TempProfile>
    {
    }
}
