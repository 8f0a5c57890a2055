/*
 * Unpacks downloaded archives to disk. UnzipFile streams one gzip file into a single output file,
 * ExtractFiles walks a zip entry by entry into a folder, and TestArchive checks a zip's integrity.
 * Both extractors copy through a 2048-byte buffer and create any missing directories before
 * writing.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.GZip;

namespace Evrerel {

    public class Zip {

        public static void UnzipFile(string srcFile, string dstFile) {
            // A missing source returns without writing anything, and the void return looks the
            // same as success.
            if (!File.Exists(srcFile))
                return;
            using (GZipInputStream gzi = new GZipInputStream(File.OpenRead(srcFile))) {
                byte[] tempBytes = new byte[2048];
                // The parent folder must exist before File.Create can open the target.
                Directory.CreateDirectory(Path.GetDirectoryName(dstFile));
                using (FileStream fileWriter = File.Create(dstFile)) {
                    StreamUtils.Copy(gzi, fileWriter, tempBytes);
                }
            }
        }

        public static void ExtractFiles(string zipPathAndFile, string outputFolder) {
            using (ZipInputStream zipStream = new ZipInputStream(File.OpenRead(zipPathAndFile))) {
                ZipEntry fileEntry;
                byte[] tempBytes = new byte[2048];
                // GetNextEntry returns null after the last entry; until then, each Read below
                // yields only the current entry's bytes.
                while ((fileEntry = zipStream.GetNextEntry()) != null) {
                    string directoryName = outputFolder;
                    string fileName = Path.GetFileName(fileEntry.Name);

                    // create directory 
                    if (directoryName != string.Empty) {
                        Directory.CreateDirectory(directoryName);
                    }

                    // An empty file name marks a directory entry, so it is skipped; any name
                    // containing ".ini" anywhere, such as "a.ini/b.txt", is skipped too.
                    if (fileName != string.Empty && fileEntry.Name.IndexOf(".ini") < 0) {
                        string fullPath = System.IO.Path.Combine(directoryName, fileEntry.Name);
                        // An entry whose combined path resolves outside the output folder, such as
                        // "../x.txt", is skipped.
                        if (!IsInsideFolder(directoryName, fullPath)) {
                            continue;
                        }
                        string fullDirPath = System.IO.Path.GetDirectoryName (fullPath);
                        if (!Directory.Exists (fullDirPath)) {
                            Directory.CreateDirectory (fullDirPath);
                        }

                        using (FileStream fileWriter = File.Create(fullPath)) {
                            int size = 2048;
                            while (true)
                            {
                                // Read returns 0 at the end of the current entry, which ends the
                                // copy.
                                size = zipStream.Read(tempBytes, 0, tempBytes.Length);
                                if (size > 0) {
                                    fileWriter.Write(tempBytes, 0, size);
                                } else {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Both paths are made absolute, and the folder gets a trailing separator so that with
        /// "out", "out/a.txt" passes but "out2/a.txt" fails; an empty folder means the current
        /// directory.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path) {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal)) {
                basePath += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.Ordinal);
        }

        public static bool TestArchive(string zipPathAndFile ) {
            bool result = false;
            using (ZipFile _zipFile = new ZipFile (zipPathAndFile)) {
                // Passing true checks each entry's data as well as its headers.
                result = _zipFile.TestArchive (true);
            }
            return result;
        }
    }
}
