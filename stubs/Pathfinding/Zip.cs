// Stand-in for the DotNetZip copy bundled with the A* Pathfinding Project, written from this
// project's callers: reading a zip file's entries, handed on to System.IO.Compression.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Pathfinding.Ionic.Zip
{
    public class ZipFile
    {
        private ZipFile(List<ZipEntry> entries)
        {
            Entries = entries;
        }

        public ICollection<ZipEntry> Entries { get; private set; }

        /// <summary>
        /// Reads the whole file at once, so no handle stays open on it.
        /// </summary>
        public static ZipFile Read(string fileName)
        {
            var archive = new ZipArchive(new MemoryStream(File.ReadAllBytes(fileName)), ZipArchiveMode.Read);
            return new ZipFile(archive.Entries.Select(entry => new ZipEntry(entry)).ToList());
        }
    }

    public class ZipEntry
    {
        private readonly ZipArchiveEntry _entry;

        internal ZipEntry(ZipArchiveEntry entry)
        {
            _entry = entry;
        }

        public string FileName
        {
            get { return _entry.FullName; }
        }

        public bool IsDirectory
        {
            get { return _entry.FullName.EndsWith("/"); }
        }

        public void Extract(Stream stream)
        {
            using (Stream data = _entry.Open())
            {
                data.CopyTo(stream);
            }
        }
    }
}
