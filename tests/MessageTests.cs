/*
 * Tests the message format directly on a memory stream. Send appends the bytes a message writes,
 * and Reader rewinds the stream and gives a read function over it, so each test writes all its
 * messages first and then reads them back in order. The cases cover JSON and JSONARY round trips,
 * header version and size checks, reading the wrong message type, copying messages into a file and
 * indexing them, quinter matching and equality, and Archive lookups. The assembly attribute stops
 * test classes from running in parallel, so the tests that share Alien's static store and
 * TCPServer's lists do not overlap.
 */
using BigDataClientLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BigData.Tests
{
    public class MessageTests
    {
        private readonly MemoryStream stream = new MemoryStream();

        private int Send(byte[] bytes, int nrBytes = 0)
        {
            // An nrBytes of 0 means the whole array is written.
            stream.Write(bytes, 0, nrBytes == 0 ? bytes.Length : nrBytes);
            return nrBytes;
        }

        private Message.ReadBytes Reader()
        {
            // Writing left the position at the end, so reading must start again from 0.
            stream.Position = 0;
            return new BinaryReader(stream).ReadBytes;
        }

        private static MasterValueClass Curve()
        {
            // Three values with three time stamps; the JSONARY round trips below carry these as
            // float32 bytes.
            return new MasterValueClass
            {
                Clavis = new Quinter("Mode1", "Mic", "P1", "Ch1", "Level", "Front"),
                Unit = unit_t.u_Pa_e,
                Values = new[] { 1.5f, -2f, 3.25f },
                TimeStamps = new[] { 0f, 0.1f, 0.2f },
            };
        }

        [Fact]
        public void JsonAndJsonaryMessagesGoThroughSendAndRead()
        {
            new NewMode("Mode1").Send(Send);
            MasterValueClass sent = Curve();
            sent.PropagateEncoding(eObjectEncoding.JSONARY);
            sent.ByteValues = new ByteBufferManager();
            // For JSONARY the byte buffer must be filled from the values before Send, so that the
            // floats can follow the JSON part.
            sent.ByteValues.FillByteBuffer(sent);
            // The clavis text goes out as the header's AdditionalInfo, which the file index reads
            // back as Quinter.
            sent.Send(Send, sent.Clavis.QuinterText());

            Message.ReadBytes read = Reader();
            MessageHeader mh = MessageHeader.Read(read);
            // Each message is read as its header and then its body, the body reader taking that
            // header.
            Assert.Equal("Mode1", NewMode.Read(read, mh).Name);

            mh = MessageHeader.Read(read);
            Assert.Equal(eObjectEncoding.JSONARY, mh.ObjectEncoding);
            Assert.Equal(sent.Clavis.QuinterText(), mh.AdditionalInfo);
            // the 3 values and 3 time stamps follow the JSON part as float32 bytes
            Assert.Equal(mh.NrBytesOfFollowingMessage + 24, mh.TotalNrBytesOfFollowingMessage);
            MasterValueClass received = MasterValueClass.Read(read, mh);
            Assert.Equal(sent.Values, received.Values);
            Assert.Equal(sent.TimeStamps, received.TimeStamps);
            Assert.Equal(unit_t.u_Pa_e, received.Unit);
            Assert.True(received.Clavis == sent.Clavis);
        }

        [Fact]
        public void HeaderOfAnotherVersionThrows()
        {
            Send(System.Text.Encoding.ASCII.GetBytes("0001"));
            DifferentMessageHeaderVersion e = Assert.Throws<DifferentMessageHeaderVersion>(() => MessageHeader.Read(Reader()));
            // The four bytes are taken as a header of version 1, and the local version is 2.
            Assert.Equal(2, e.LocalVersion);
            Assert.Equal(1, e.ExternalVersion);
        }

        [Fact]
        public void BodyOfAnotherTypeThrows()
        {
            new Abort("stop").Send(Send);
            Message.ReadBytes read = Reader();
            MessageHeader mh = MessageHeader.Read(read);
            // The header names an Abort, so reading the body as EndOfTest throws.
            Assert.Throws<CommunicationSquenceViolation>(() => EndOfTest.Read(read, mh));
        }

        [Fact]
        public void InvalidSizesAreRejected()
        {
            new MessageHeader(10, 5, "EndOfData", eObjectEncoding.JSON).Send(Send);
            // The two sizes in this header cannot go together, so reading it throws before any
            // body is read.
            Assert.Throws<InvalidDataException>(() => MessageHeader.Read(Reader()));
        }

        [Fact]
        public void MessagesWrittenToFileAreIndexedWithOffsetsAndLengths()
        {
            string path = Path.GetTempFileName();
            // Deleting the temp file leaves a free path, so the reads below create the file from
            // empty.
            File.Delete(path);
            MasterValueClass first = Curve();
            MasterValueClass second = Curve();
            second.Clavis.Signal = "Peak";
            foreach (MasterValueClass mvc in new[] { first, second })
            {
                mvc.PropagateEncoding(eObjectEncoding.JSONARY);
                mvc.ByteValues = new ByteBufferManager();
                mvc.ByteValues.FillByteBuffer(mvc);
                mvc.Send(Send, mvc.Clavis.QuinterText());
            }
            Message.ReadBytes read = Reader();
            List<MessageHeader> headers = new List<MessageHeader>();
            for (int i = 0; i < 2; i++)
            {
                MessageHeader mh = MessageHeader.Read(read);
                headers.Add(mh);
                // Reading with these flags also copies each message to path; the byte comparison
                // below shows the file then equals the stream.
                MasterValueClass.Read(read, mh, true, false, path);
            }

            List<FileQuinterOffset> offsets = MessageHeader.ReadMessageHeaderListFromFile(path);

            Assert.Equal(stream.ToArray(), File.ReadAllBytes(path));
            Assert.Equal(2, offsets.Count);
            long start = 0;
            for (int i = 0; i < 2; i++)
            {
                int headerLength = headers[i].ToBytes().Length;
                Assert.Equal(headers[i].AdditionalInfo, offsets[i].Quinter);
                // Each offset is where a body starts, right after its header. For the first
                // message that is its header length; for the second it is header 1 plus total 1
                // plus header 2.
                Assert.Equal(start + headerLength, offsets[i].Offset);
                Assert.Equal(headers[i].NrBytesOfFollowingMessage, offsets[i].InfoLength);
                Assert.Equal(headers[i].TotalNrBytesOfFollowingMessage, offsets[i].TotalLength);
                // The next header begins after this header and its whole body, JSON part and float
                // bytes together.
                start += headerLength + headers[i].TotalNrBytesOfFollowingMessage;
            }
            File.Delete(path);
        }

        [Fact]
        public void QuinterWildcardsMatchOnlyInTheRequest()
        {
            Quinter stored = new Quinter("Mode1", "Mic", "P1", "Ch1", "Level", "Front");
            Assert.True(stored.CompareQuinter(new Quinter("*", "Mic", "P1", "?", "Level", "Front")));
            Assert.False(stored.CompareQuinter(new Quinter("*", "Mic", "P1", "Ch2", "Level", "Front")));
            // Wildcards count only in the argument, so an all-wildcard stored quinter matches no
            // concrete request.
            Assert.False(new Quinter("*", "*", "*", "*", "*", "*").CompareQuinter(stored));
            // A null request gives false rather than an exception.
            Assert.False(stored.CompareQuinter(null));
            // equality is exact and both ways, with one hash code for equal quinters
            Quinter wildcard = new Quinter("*", "Mic", "P1", "?", "Level", "Front");
            Assert.False(stored.Equals(wildcard) || wildcard.Equals(stored));
            Quinter same = new Quinter("Mode1", "Mic", "P1", "Ch1", "Level", "Front");
            Assert.True(stored == same);
            Assert.Equal(stored.GetHashCode(), same.GetHashCode());
        }

        [Fact]
        public void ArchiveFindsItsValuesOffsetsAndRequests()
        {
            MasterValueClass inMemory = Curve();
            Quinter onFile = new Quinter("Mode1", "Mic", "P1", "Ch1", "Peak", "Front");
            Archive archive = new Archive(new MeasurementInfo(), new List<MasterValueClass> { inMemory }, null);
            archive.QuinterOffsets.Add(new QuinterArchiveOffset { Offset = 42, QuinterRequest = onFile });
            archive.QuinterRequests.Add(new Quinter("Mode1", "Mic", "P1", "Ch1", "Level", "Front"));

            Assert.Same(inMemory, archive.GetMasterValueClass(new Quinter("Mode1", "Mic", "P1", "Ch1", "Level", "Front")));
            // GetMasterValueClass looks only at values held in memory, and GetQuinterOffset only
            // at offsets, so each returns null for the other kind.
            Assert.Null(archive.GetMasterValueClass(onFile));
            Assert.Equal(42, archive.GetQuinterOffset(onFile).Offset);
            Assert.Null(archive.GetQuinterOffset(inMemory.Clavis));
            // The request list is matched with the argument as the pattern, so a wildcard argument
            // finds Level.
            Assert.True(archive.ClavisGotRequested(new Quinter("Mode1", "*", "P1", "Ch1", "Level", "Front")));
            Assert.False(archive.ClavisGotRequested(onFile));
            // The available list holds the in-memory claves first and then the claves of the
            // offsets.
            Assert.Equal(new[] { inMemory.Clavis, onFile }, archive.GetAvailableClavisList());
        }
    }
}
