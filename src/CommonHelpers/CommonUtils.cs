using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CommonHelpers
{
    public static class CommonUtils
    {
        public static bool IsListNullOrEmpty<T>(this IEnumerable<T> list)
        {
            return list == null || !list.Any();
        }

        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        /// Splits at the separator; a null string gives an empty array.
        /// </summary>
        public static string[] SafeSplit(this string value, char separator)
        {
            return value == null ? new string[0] : value.Split(separator);
        }

        public static bool In(this string value, string[] candidates)
        {
            return candidates != null && candidates.Contains(value);
        }

        /// <summary>
        /// Creates the file when it is missing, otherwise updates its write time.
        /// </summary>
        public static void Touch(string path)
        {
            if (File.Exists(path))
            {
                File.SetLastWriteTime(path, DateTime.Now);
            }
            else
            {
                using (File.Create(path)) { }
            }
        }

        public static int SafeToInt(string value, int fallback)
        {
            int result;
            return int.TryParse(value, out result) ? result : fallback;
        }

        /// <summary>
        /// Moves every file and folder under source into destination, merging with what is there,
        /// then removes source.
        /// </summary>
        public static void MoveDirectory(string source, string destination)
        {
            Directory.CreateDirectory(destination);
            foreach (var file in Directory.GetFiles(source))
            {
                var target = Path.Combine(destination, Path.GetFileName(file));
                if (File.Exists(target))
                {
                    File.Delete(target);
                }
                File.Move(file, target);
            }
            foreach (var dir in Directory.GetDirectories(source))
            {
                MoveDirectory(dir, Path.Combine(destination, Path.GetFileName(dir)));
            }
            Directory.Delete(source);
        }
    }
}
