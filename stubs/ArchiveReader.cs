// Stand-in for the TAS system's native archive reader. An archive file here is the project's own
// message stream: MasterValueClass messages whose headers carry the clavis text as AdditionalInfo
// (what mvc.Send(send, mvc.Clavis.QuinterText()) writes). A measurement starts at its file offset
// and runs to the end of the file or to the first message that is not a MasterValueClass.
// Values are delivered as stored (original data); no DataTransformation is applied.
using BigDataClientLib;
using SpaceElevatorTypeWrap;
using System;
using System.Collections.Generic;
using System.IO;

namespace SpaceElevatorArchiveReader
{
    public class ArchiveIndex
    {
        public List<QuinterArchiveOffset> QuinterOffsets { get; set; } = new List<QuinterArchiveOffset>();
    }

    internal static class ArchiveFile
    {
        /// <summary>
        /// The MasterValueClass messages from the offset on, each with the offset of its header.
        /// With wholeFile, other messages are skipped instead of ending the measurement; at most
        /// limit values are read.
        /// </summary>
        public static List<Tuple<long, MasterValueClass>> ReadValues(string path, long offset, bool wholeFile, int limit = int.MaxValue)
        {
            List<Tuple<long, MasterValueClass>> values = new List<Tuple<long, MasterValueClass>>();
            using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
            {
                reader.BaseStream.Seek(offset, SeekOrigin.Begin);
                while (reader.BaseStream.Position < reader.BaseStream.Length && values.Count < limit)
                {
                    long start = reader.BaseStream.Position;
                    MessageHeader mh = MessageHeader.Read(reader.ReadBytes);
                    if (mh.MessageObjectName == "MasterValueClass")
                        values.Add(Tuple.Create(start, MasterValueClass.Read(reader.ReadBytes, mh)));
                    else if (wholeFile)
                        reader.ReadBytes(mh.TotalNrBytesOfFollowingMessage);
                    else
                        break;
                }
            }
            return values;
        }
    }

    public class ArchiveReader : IDisposable
    {
        private List<Tuple<long, MasterValueClass>> measurement;

        public bool LoadArchive(string path, int offset)
        {
            if (!File.Exists(path))
                return false;
            measurement = ArchiveFile.ReadValues(path, offset, false);
            return true;
        }

        public void CloseArchive()
        {
            measurement = null;
        }

        public List<Quinter> FetchIndex()
        {
            return measurement.ConvertAll(value => value.Item2.Clavis);
        }

        public bool FetchData(QuinterRequest quinterRequest, Mastervalue mastervalue)
        {
            mastervalue.Value = measurement.Find(value => value.Item2.Clavis.CompareQuinter(quinterRequest.Quinter))?.Item2;
            return mastervalue.Value != null;
        }

        /// <summary>
        /// Lists every MasterValueClass message of the file with its offset and clavis.
        /// </summary>
        public bool FetchInfoIndex(string path, ArchiveIndex index)
        {
            if (!File.Exists(path))
                return false;
            index.QuinterOffsets = ArchiveFile.ReadValues(path, 0, true).ConvertAll(value =>
                new QuinterArchiveOffset { Offset = (int)value.Item1, QuinterRequest = value.Item2.Clavis });
            return true;
        }

        public void Dispose()
        {
            CloseArchive();
        }
    }

    public class ArchiveExtract : IDisposable
    {
        private string archivePath;

        public bool OpenArchive(string path)
        {
            archivePath = File.Exists(path) ? path : null;
            return archivePath != null;
        }

        public void CloseArchive()
        {
            archivePath = null;
        }

        /// <summary>
        /// Reads the message at the offset; true when it holds the requested clavis.
        /// </summary>
        public bool FetchCurve(QuinterRequest quinterRequest, ulong offset, Mastervalue mastervalue)
        {
            List<Tuple<long, MasterValueClass>> values = ArchiveFile.ReadValues(archivePath, (long)offset, false, 1);
            if (values.Count == 0 || !values[0].Item2.Clavis.CompareQuinter(quinterRequest.Quinter))
                return false;
            mastervalue.Value = values[0].Item2;
            return true;
        }

        public void Dispose()
        {
            CloseArchive();
        }
    }
}
