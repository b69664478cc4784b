// Stand-in for the handheld driver ORDERMAN.OmanDRV, written from the program's callers (src/),
// not the real library.
//
// Records and record sets (ORDERMAN.OmanDRV.Hermes.Data) and the handheld's resources: layout
// folder, record definitions, images, checksum and download (ORDERMAN.OmanDRV.Hermes.Resources).

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using ORDERMAN.OmanDRV.Hermes.FileIO;
using ORDERMAN.OmanDRV.Hermes.Forms;

namespace ORDERMAN.OmanDRV.Hermes.Data
{
    /// <summary>A record definition from RecordDefinitions.xml: a name and a number of cells.</summary>
    public class RecordDefinition
    {
        internal RecordDefinition(string name, int cellCount)
        {
            Name = name;
            CellCount = cellCount;
        }

        internal string Name { get; private set; }

        internal int CellCount { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>A row of a record set; shown in a list once the set is appended to its group.</summary>
    public class Record : ListItem
    {
        public Record(RecordDefinition definition)
            : base(definition)
        {
        }
    }

    public class RecordSet
    {
        private readonly List<Record> _records = new List<Record>();

        public RecordSet(int id, RecordDefinition definition, string name)
        {
            Id = id;
            Definition = definition;
            Name = name;
        }

        public string Name { get; private set; }

        public int Count
        {
            get { return _records.Count; }
        }

        public void Add(Record record)
        {
            if (record == null) throw new ArgumentNullException("record");
            _records.Add(record);
        }

        internal int Id { get; private set; }

        internal RecordDefinition Definition { get; private set; }

        internal IEnumerable<Record> Records
        {
            get { return _records; }
        }
    }

    /// <summary>The handheld's record store.</summary>
    public class DeviceData
    {
        private readonly Dictionary<int, RecordSet> _byId = new Dictionary<int, RecordSet>();
        private readonly Dictionary<string, RecordSet> _byName = new Dictionary<string, RecordSet>();

        internal DeviceData()
        {
        }

        /// <summary>Keeps the record set on the handheld (by id and by name), replacing an older one.</summary>
        public void Download(RecordSet recordSet)
        {
            if (recordSet == null) throw new ArgumentNullException("recordSet");
            lock (_byId)
            {
                _byId[recordSet.Id] = recordSet;
                if (recordSet.Name != null) _byName[recordSet.Name] = recordSet;
            }
        }
    }
}

namespace ORDERMAN.OmanDRV.Hermes.Resources
{
    using ORDERMAN.OmanDRV.Hermes.Data;

    public delegate void ProgressDelegate(int percent);

    /// <summary>The handheld's resources: the layout folder given to Init and what is read from it.</summary>
    public class DeviceResources
    {
        private readonly Handheld _handheld;
        private readonly RecordDefinitionCollection _definitions;
        private readonly ImageCollection _images = new ImageCollection();
        private string _folder;

        internal DeviceResources(Handheld handheld)
        {
            _handheld = handheld;
            _definitions = new RecordDefinitionCollection(this);
        }

        /// <summary>The layout folder, with '/' for '\'.</summary>
        internal string Folder
        {
            get { return _folder; }
        }

        /// <summary>Sets the folder of the layout files and RecordDefinitions.xml.</summary>
        public void Init(string path)
        {
            _folder = path == null ? null : path.Replace('\\', '/').TrimEnd('/');
            _definitions.Load();
        }

        public RecordDefinitionCollection RecordDefinitions
        {
            get { return _definitions; }
        }

        public ImageCollection Images
        {
            get { return _images; }
        }

        /// <summary>Computes a CRC-32 over the layout files (*.xml of the folder, by name) and
        /// calls back on the handheld's thread.</summary>
        public void GetChecksum(ChecksumCallback callback)
        {
            string[] files = LayoutFiles();
            _handheld.Enqueue(delegate
            {
                uint crc = 0xFFFFFFFF;
                foreach (string file in files)
                    crc = Crc32.Update(crc, File.ReadAllBytes(file));
                int checksum = unchecked((int)(crc ^ 0xFFFFFFFF));
                if (callback != null) callback(checksum);
            });
        }

        /// <summary>Sends the layout files to the handheld; the progress is the share of their
        /// bytes read so far, reported on the handheld's thread as files finish (about every 10%).</summary>
        public void Download(ProgressDelegate progress)
        {
            string[] files = LayoutFiles();
            _handheld.Enqueue(delegate
            {
                long total = 0;
                foreach (string file in files)
                    total += new FileInfo(file).Length;
                long done = 0;
                if (files.Length == 0)
                {
                    _handheld.Progress(100);
                    if (progress != null) progress(100);
                    return;
                }
                int reported = -1;
                foreach (string file in files)
                {
                    done += File.ReadAllBytes(file).Length;
                    int percent = total == 0 ? 100 : (int)(done * 100 / total);
                    // Reported in steps of at least 10 percent, and always at 100.
                    if (percent < 100 && reported >= 0 && percent / 10 == reported / 10) continue;
                    reported = percent;
                    _handheld.Progress(percent);
                    if (progress != null) progress(percent);
                }
            });
        }

        private string[] LayoutFiles()
        {
            if (_folder == null) throw new InvalidOperationException("Resources.Init was not called");
            if (!Directory.Exists(_folder)) throw new DirectoryNotFoundException("layout folder not found: " + _folder);
            string[] files = Directory.GetFiles(_folder, "*.xml");
            Array.Sort(files, StringComparer.Ordinal);
            return files;
        }

        internal RecordDefinition FindDefinition(string name)
        {
            return _definitions.Find(name);
        }

        private static class Crc32
        {
            private static readonly uint[] Table = MakeTable();

            private static uint[] MakeTable()
            {
                uint[] table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                        c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                    table[n] = c;
                }
                return table;
            }

            internal static uint Update(uint crc, byte[] bytes)
            {
                foreach (byte b in bytes)
                    crc = Table[(crc ^ b) & 0xFF] ^ (crc >> 8);
                return crc;
            }
        }
    }

    /// <summary>The record definitions of RecordDefinitions.xml in the layout folder.</summary>
    public class RecordDefinitionCollection
    {
        private readonly DeviceResources _resources;
        private readonly Dictionary<string, RecordDefinition> _definitions = new Dictionary<string, RecordDefinition>();

        internal RecordDefinitionCollection(DeviceResources resources)
        {
            _resources = resources;
        }

        public RecordDefinition this[string name]
        {
            get
            {
                RecordDefinition definition = Find(name);
                if (definition == null)
                    throw new KeyNotFoundException("record definition '" + name + "' not found in "
                        + (_resources.Folder ?? "(Resources.Init was not called)") + "/RecordDefinitions.xml");
                return definition;
            }
        }

        internal RecordDefinition Find(string name)
        {
            RecordDefinition definition;
            lock (_definitions)
                return name != null && _definitions.TryGetValue(name, out definition) ? definition : null;
        }

        internal void Load()
        {
            lock (_definitions)
            {
                _definitions.Clear();
                string path = _resources.Folder + "/RecordDefinitions.xml";
                if (_resources.Folder == null || !File.Exists(path)) return;
                foreach (XElement element in XDocument.Load(path).Root.Elements("RecordDefinition"))
                {
                    string name = (string)element.Attribute("name");
                    int cells;
                    if (name != null && int.TryParse((string)element.Attribute("cells"), out cells))
                        _definitions[name] = new RecordDefinition(name, cells);
                }
            }
        }
    }

    public class ImageCollection
    {
        private readonly Dictionary<int, ResourceImage> _images = new Dictionary<int, ResourceImage>();

        internal ImageCollection()
        {
        }

        /// <summary>A blank placeholder for image number <paramref name="index"/>.</summary>
        public ResourceImage this[int index]
        {
            get
            {
                lock (_images)
                {
                    ResourceImage image;
                    if (!_images.TryGetValue(index, out image))
                    {
                        image = new ResourceImage(index);
                        _images[index] = image;
                    }
                    return image;
                }
            }
        }
    }

    /// <summary>A blank placeholder image (the stand-in has no image resources).</summary>
    public class ResourceImage
    {
        private readonly int _index;

        internal ResourceImage(int index)
        {
            _index = index;
        }

        public override string ToString()
        {
            return "[image " + _index + "]";
        }
    }
}
