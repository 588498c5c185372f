using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Dazzle.Install.Env
{
    /// <summary>
    /// Reads shell link (.lnk) files in the Shell Link Binary File Format: the target from the
    /// LinkInfo's local base path, the arguments and icon location from the string data.
    /// </summary>
    public class Shortcuts : IShortcut
    {
        private const int HasLinkTargetIDList = 0x1, HasLinkInfo = 0x2, HasName = 0x4, HasRelativePath = 0x8,
                          HasWorkingDir = 0x10, HasArguments = 0x20, HasIconLocation = 0x40, IsUnicode = 0x80;

        public string Location { get; private set; }

        public string TargetPath { get; private set; }

        public string Arguments { get; private set; }

        public string IconLocation { get; private set; }

        /// <summary>
        /// The shortcuts in a folder, read as they are enumerated; a missing folder has none. A
        /// file that isn't a readable shell link comes back with only its Location.
        /// </summary>
        public static IEnumerable<IShortcut> GetShortcuts(string folder, SearchOption searchOption)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                return Enumerable.Empty<IShortcut>();
            return Directory.EnumerateFiles(folder, "*.lnk", searchOption).Select(Read);
        }

        private static IShortcut Read(string file)
        {
            var shortcut = new Shortcuts { Location = file };
            try
            {
                byte[] data = File.ReadAllBytes(file);
                int flags = BitConverter.ToInt32(data, 0x14);
                int pos = BitConverter.ToInt32(data, 0);
                if ((flags & HasLinkTargetIDList) != 0)
                    pos += 2 + BitConverter.ToUInt16(data, pos);
                if ((flags & HasLinkInfo) != 0)
                {
                    shortcut.TargetPath = ReadLinkInfoPath(data, pos);
                    pos += BitConverter.ToInt32(data, pos);
                }
                foreach (int field in new[] { HasName, HasRelativePath, HasWorkingDir, HasArguments, HasIconLocation })
                {
                    if ((flags & field) == 0)
                        continue;
                    int count = BitConverter.ToUInt16(data, pos);
                    int length = (flags & IsUnicode) != 0 ? count * 2 : count;
                    string text = (flags & IsUnicode) != 0 ? Encoding.Unicode.GetString(data, pos + 2, length) : Encoding.Default.GetString(data, pos + 2, length);
                    pos += 2 + length;
                    if (field == HasArguments)
                        shortcut.Arguments = text;
                    else if (field == HasIconLocation)
                        shortcut.IconLocation = text;
                }
            }
            catch (Exception)
            {
            }
            return shortcut;
        }

        /// <summary>
        /// LocalBasePath followed by CommonPathSuffix, in their Unicode forms where the header
        /// carries them; null when the link has no local path.
        /// </summary>
        private static string ReadLinkInfoPath(byte[] data, int start)
        {
            int headerSize = BitConverter.ToInt32(data, start + 4);
            if ((BitConverter.ToInt32(data, start + 8) & 1) == 0)
                return null;
            if (headerSize >= 0x24)
                return ReadString(data, start + BitConverter.ToInt32(data, start + 0x1C), true)
                     + ReadString(data, start + BitConverter.ToInt32(data, start + 0x20), true);
            return ReadString(data, start + BitConverter.ToInt32(data, start + 0x10), false)
                 + ReadString(data, start + BitConverter.ToInt32(data, start + 0x18), false);
        }

        private static string ReadString(byte[] data, int offset, bool unicode)
        {
            int end = offset;
            while (unicode ? data[end] != 0 || data[end + 1] != 0 : data[end] != 0)
                end += unicode ? 2 : 1;
            return (unicode ? Encoding.Unicode : Encoding.Default).GetString(data, offset, end - offset);
        }
    }
}
