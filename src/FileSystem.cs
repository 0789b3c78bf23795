/*
 * Finds resource files either in a pack appended to the end of the running executable or, when
 * there is no pack, on disk next to it. init reads the pack's table and the bytes of each file
 * into one shared static list. The two lookup methods then search that list. A null list is what
 * sends getStreamForFilename to the disk instead, so init must run before any lookup for packed
 * files to be found.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DemoEditor
{
    /// <summary>
    /// One record of the pack table: the name, the offset and length read from the table, and the
    /// bytes loaded for it.
    /// </summary>
    class FileEntry
    {
        public string filename;
        public UInt32 offset, length;
        public byte[] data;
    }

    class FileSystem
    {
        /// <summary>
        /// Null until init finds a pack with a matching signature. It is set back to null if
        /// reading the pack throws.
        /// </summary>
        static List<FileEntry> files = null;

        public static List<FileEntry> Files
        {
            get { return files; }
        }

        public static void init()
        {
            Helper.verboseLine("Checking " + System.Windows.Forms.Application.ExecutablePath);
            FileStream fs = null;
            try
            {
                fs = new FileStream(System.Windows.Forms.Application.ExecutablePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                BinaryReader reader = new BinaryReader(fs);
                // The pack trailer is the last 12 bytes of the executable: the table start, the
                // file count, and then the 4-byte signature, which is checked first.
                fs.Seek(-4, SeekOrigin.End);
                UInt32 signature = reader.ReadUInt32();
                if (signature == 1347507028) // pack signature in bytes, LSB
                {
                    Helper.verboseLine("Packed format");
                    UInt32 numFiles, start;
                    FileEntry fileEntry;
                    // Reads the two fields before the signature. For example, start 5000 and 3
                    // files means the table begins at absolute byte 5000 and holds three entries.
                    fs.Seek(-12, SeekOrigin.End);
                    start = reader.ReadUInt32();
                    numFiles = reader.ReadUInt32();
                    Helper.verboseLine("   " + numFiles + " files starting at " + start);
                    fs.Seek(start, SeekOrigin.Begin);
                    files = new List<FileEntry>();
                    fileEntry = null;
                    // Each table entry is an offset, a length, and a name whose length prefix is
                    // 7-bit encoded, which is the format BinaryReader.ReadString expects.
                    for (UInt32 i = 0; i < numFiles; i++)
                    {
                        fileEntry = new FileEntry();
                        fileEntry.offset = reader.ReadUInt32();
                        fileEntry.length = reader.ReadUInt32();
                        fileEntry.filename = reader.ReadString(); // uses the 7-bit encoding to store length; cool!
                        Helper.verboseLine("   " + i + ": " + fileEntry.filename + " @ " + fileEntry.offset + " len " + fileEntry.length);
                        files.Add(fileEntry);
                    }
                    // The data blocks are read one after another straight after the table, in
                    // table order, using only each length. The stored offset is not used to seek
                    // here.
                    for (int i = 0; i < numFiles; i++)
                    {
                        files[i].data = reader.ReadBytes((int)files[i].length);
                    }
                }
                // If the signature differs, nothing is read and files keeps the value it already
                // had.
                reader.Close();
                fs.Close();
            }
            catch (Exception e)
            {
                Helper.verboseLine(e.ToString());
                // a damaged pack counts as none, so the files are read from disk
                files = null;
                if (fs != null)
                    fs.Close();
            }
        }

        public static Stream getStreamForFilename(string filename)
        {
            Stream file;
            // An empty name gives null without any search.
            if (filename == "")
                return null;
            // A name starting with "data\\data\\" loses its first five characters, so
            // "data\\data\\logo.png" becomes "data\\logo.png". The length check keeps Substring in
            // range.
            if ((filename.Length > 10) && (filename.Substring(0, 10).CompareTo("data\\data\\") == 0)) // fix for missing "data" resource folder
                filename = filename.Substring(5); // just skip it

            if (files != null)
            {
                // A leading '*' turns the rest of the name into a suffix. For example, "*.fx"
                // returns the first entry, in table order, whose name ends with ".fx".
                if (filename[0] == '*') // file type match request
                {
                    foreach (FileEntry entry in files)
                    {
                        if (entry.filename.EndsWith(filename.Substring(1)))
                        {
                            Helper.verboseLine("   found " + entry.filename + " @ " + entry.offset + " len " + entry.length);
                            // Each hit gets a new MemoryStream over the entry's loaded bytes, so
                            // each caller has its own read position.
                            file = new MemoryStream(entry.data);
                            return file; // return first found
                        }
                    }
                }
                else // string match for name  
                {
                    foreach (FileEntry entry in files)
                    {
                        if (entry.filename.CompareTo(filename) == 0)
                        {
                            Helper.verboseLine("   found " + entry.filename + " @ " + entry.offset + " len " + entry.length);
                            file = new MemoryStream(entry.data);
                            return file;
                        }
                    }
                }
                // When a pack is loaded, a miss returns null and the disk is not searched.
                return null; // not found
            }
            // no, load from HD
            try
            {
                // Without a pack, the name is taken relative to the startup folder, and a '*' name
                // is used literally. Any failure, such as a missing file, gives null.
                file = new FileStream(System.Windows.Forms.Application.StartupPath + "\\" + filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }
            catch (Exception) { file = null; }
            return file;
        }
        /// <summary>
        /// Uses the same name rules as getStreamForFilename but returns the entry's stored table
        /// offset. It returns 0 for an empty name, a miss, or when no pack was loaded.
        /// </summary>
        public static uint getOffsetForFilename(string filename)
        {
            if (filename == "")
                return 0;
            if ((filename.Length > 10) && (filename.Substring(0, 10).CompareTo("data\\data\\") == 0)) // fix for missing "data" resource folder
                filename = filename.Substring(5); // just skip it

            if (files != null)
            {
                if (filename[0] == '*') // file type match request
                {
                    foreach (FileEntry entry in files)
                    {
                        if (entry.filename.EndsWith(filename.Substring(1)))
                        {
                            return entry.offset; // return first found
                        }
                    }
                }
                else // string match for name  
                {
                    foreach (FileEntry entry in files)
                    {
                        if (entry.filename.CompareTo(filename) == 0)
                        {
                            return entry.offset;
                        }
                    }
                }
                return 0; // not found
            }
            return 0;
        }
    }
}
