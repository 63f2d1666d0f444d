using System;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;
using Color = System.Drawing.Color;

namespace Utility
{
    public static class Crypto
    {
        public static string GetMD5HashFromFile(string path)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(path))
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
        }

        /// <summary>
        /// Every plain cmap and xmap, and every file written here, begins with '#'; anything else
        /// that is there and not empty is a protected file.
        /// </summary>
        public static bool IsEncrypted(string path)
        {
            if (path == null || !File.Exists(path)) return false;
            using (var reader = new StreamReader(path))
            {
                int c;
                while ((c = reader.Read()) != -1 && char.IsWhiteSpace((char)c)) { }
                return c != -1 && c != '#';
            }
        }

        /// <summary>
        /// Protected files are not opened here: the caller gets a new empty temporary file to read
        /// (and delete) in their place.
        /// </summary>
        public static string Decrypt(string path)
        {
            return Path.GetTempFileName();
        }
    }

    public static class StringHelper
    {
        public static Color LightColor(Color color)
        {
            return Color.FromArgb(color.A, (color.R + 255) / 2, (color.G + 255) / 2, (color.B + 255) / 2);
        }

        public static string PadRight(string text, int totalWidth, char paddingChar)
        {
            return text.PadRight(totalWidth, paddingChar);
        }
    }

    public static class FileHelper
    {
        public static void WriteStringToFile(string text, string path)
        {
            File.WriteAllText(path, text);
        }

        public static string GetSaveFileName(string extension)
        {
            using (var dialog = new SaveFileDialog { DefaultExt = extension, Filter = "*." + extension + "|*." + extension })
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : null;
        }
    }
}
