using System;
using System.IO;

namespace Models.Tests
{
    /// <summary>
    /// A fresh copy of the data folder per test, since some jobs rewrite their files.
    /// </summary>
    static class TestData
    {
        public static string Copy()
        {
            var dir = Path.Combine(Path.GetTempPath(), "models-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (var file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data")))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            return dir;
        }
    }
}
