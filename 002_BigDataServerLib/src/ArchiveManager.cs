/*
 * Serializes access to two archive handles behind one process-wide mutex: a reader for data and
 * index requests, and an extract for curve requests. Each fetch takes the mutex, makes sure the
 * right archive is open through a load method, and hands the request to that handle. It then
 * releases the mutex in a finally block, even when the handle throws. The load methods remember
 * the last path (and, for the reader, the position) and whether opening succeeded. A repeat
 * request for the same archive reuses the open handle, while a change first closes the old one.
 */
using BigDataClientLib;
using SpaceElevatorArchiveReader;
using SpaceElevatorTypeWrap;
using System;
using System.Collections.Generic;
using static BigDataClientLib.UiMessage;

namespace ArchiveManager
{
    public class ArchiveManager
    {
        public ArchiveReader ArchiveReader { get; set; }
        /// <summary>
        /// Path, position and success of the last reader load. The flag guards both the reuse
        /// shortcut and the close before a reopen.
        /// </summary>
        private Tuple<string, Int32, bool> archive_position_load { get; set; }
        public bool LoadArchiveReader(string ArchivePath, Int32 position)
        {
            // Reuse only when path and position both match and the last open succeeded. After a
            // successful load of ("a.arc", 3), a second ("a.arc", 3) returns true at once,
            // ("a.arc", 4) closes and reopens, and a failed load is retried on every call because
            // its flag is false.
            if (archive_position_load.Item1.Equals(ArchivePath) && archive_position_load.Item2 == position && archive_position_load.Item3.Equals(true))
            {
                return true;
            }
            else
            {
                // The timer covers only the close and load below, with a one-second span and an
                // error-level message.
                TimerLogging logT = new TimerLogging(new TimeSpan(0, 0, 1), "Accesing Archive took longer than expected.", UiMessage.eType.Error);
                // Close only a handle whose last open succeeded, so a failed or never-made load is
                // not closed.
                if (archive_position_load.Item3.Equals(true))
                    ArchiveReader.CloseArchive();
                bool res = ArchiveReader.LoadArchive(ArchivePath, position);
                // The outcome is recorded even on failure, so the next call tries again instead of
                // trusting a handle that did not open.
                archive_position_load = new Tuple<string, Int32, bool>(ArchivePath, position, res);
                logT.StopTimer();
                return res;
            }
        }

        public ArchiveExtract ArchiveExtract { get; set; }
        /// <summary>
        /// Path and success of the last extract open. Unlike the reader, no position takes part in
        /// reuse.
        /// </summary>
        private Tuple<string, bool> archive_extract_load { get; set; }
        public bool LoadArchiveExtract(string ArchivePath)
        {
            // Same reuse rule as the reader, keyed on the path alone.
            if (archive_extract_load.Item1.Equals(ArchivePath) && archive_extract_load.Item2.Equals(true))
            {
                return true;
            }
            else
            {
                TimerLogging logT = new TimerLogging(new TimeSpan(0, 0, 1), "Accesing Archive took longer than expected.", UiMessage.eType.Error);
                if (archive_extract_load.Item2.Equals(true))
                    ArchiveExtract.CloseArchive();
                bool res = ArchiveExtract.OpenArchive(ArchivePath);
                archive_extract_load = new Tuple<string, bool>(ArchivePath, res);
                logT.StopTimer();
                return res;
            }
        }

        /// <summary>
        /// Static, so every ArchiveManager in the process shares one lock and only one request
        /// touches any handle at a time.
        /// </summary>
        private static System.Threading.Mutex mut = new System.Threading.Mutex();
        private void WaitAndBlockProcessing()
        {
            try
            { mut.WaitOne(); }
            catch (System.Threading.AbandonedMutexException)
            {
                // The wait has given this thread the mutex that another thread left, so it is kept
                // and released as usual.
                UiMessage.Display("", "Mutex Reset, potential Previous Processing Error Detected.", UiMessage.eType.Error, true);
            }
        }

        private void ReleaseProcessing()
        {
            // Must run on the thread that took the mutex, which the try/finally in each caller
            // ensures.
            mut.ReleaseMutex();
        }

        public ArchiveManager()
        {
            ArchiveReader = new ArchiveReader();
            ArchiveExtract = new ArchiveExtract();
            // An empty path with a false flag means nothing is open, so the first request always
            // loads.
            archive_position_load = new Tuple<string, int, bool>("", 0, false);
            archive_extract_load = new Tuple<string, bool>("", false);
        }

        /// <summary>
        /// Returns false and shows an error when the archive cannot be opened; otherwise the result
        /// comes from the reader's own FetchData.
        /// </summary>
        public bool FetchData(string ArchivePath, Int32 position, QuinterRequest quinterRequest, Mastervalue mastervalue)
        {
            WaitAndBlockProcessing();
            bool returningValue;

            try
            {
                bool readerOpen = LoadArchiveReader(ArchivePath, position);
                if (readerOpen)
                    returningValue = ArchiveReader.FetchData(quinterRequest, mastervalue);
                else
                {
                    UiMessage.Display("", ArchivePath + " at " + position + " could not be opened.", UiMessage.eType.Error, true);
                    returningValue = false;
                }
            }
            finally
            {
                ReleaseProcessing();
            }
            return returningValue;
        }

        public List<BigDataClientLib.Quinter> FetchIndex(string ArchivePath, Int32 position)
        {
            WaitAndBlockProcessing();
            List<BigDataClientLib.Quinter> returningValue;

            try
            {
                bool readerOpen = LoadArchiveReader(ArchivePath, position);
                if (readerOpen)
                    returningValue = ArchiveReader.FetchIndex();
                else
                {
                    UiMessage.Display("", ArchivePath + " at " + position + " could not be opened.", UiMessage.eType.Error, true);
                    // On an open failure callers get an empty list, not null.
                    returningValue = new List<Quinter>();
                }
            }
            finally
            {
                ReleaseProcessing();
            }
            return returningValue;
        }

        public bool FetchCurve(string ArchivePath, Int32 position, QuinterRequest quinterRequest, UInt64 curve_offset, Mastervalue mastervalue)
        {
            WaitAndBlockProcessing();
            bool returningValue;

            try
            {
                // Curves come from the extract handle, opened by path only; the position appears
                // just in the error text.
                bool readerOpen = LoadArchiveExtract(ArchivePath);
                if (readerOpen)
                    returningValue = ArchiveExtract.FetchCurve(quinterRequest, curve_offset, mastervalue);
                else
                {
                    UiMessage.Display("", ArchivePath + " at " + position + " could not be opened.", UiMessage.eType.Error, true);
                    returningValue = false;
                }
            }
            finally
            {
                ReleaseProcessing();
            }
            return returningValue;
        }

        public bool FetchInfoIndex(string ArchivePath, ArchiveIndex Index)
        {
            WaitAndBlockProcessing();
            bool res;
            try
            {
                // Goes straight to the reader with the path, bypassing the load methods and their
                // remembered state.
                res = ArchiveReader.FetchInfoIndex(ArchivePath, Index);
                if (!res)
                    UiMessage.Display("", ArchivePath + " could not be opened.", UiMessage.eType.Error, true);
            }
            finally
            {
                ReleaseProcessing();
            }
            return res;
        }

        /// <summary>
        /// Closes the open reader and extract, so the next request loads its archive anew.
        /// </summary>
        public void CloseArchive()
        {
            WaitAndBlockProcessing();
            try
            {
                if (archive_position_load.Item3.Equals(true))
                    ArchiveReader.CloseArchive();
                if (archive_extract_load.Item2.Equals(true))
                    ArchiveExtract.CloseArchive();
                // Reset to the constructor's empty state so both reuse checks fail on the next
                // request.
                archive_position_load = new Tuple<string, int, bool>("", 0, false);
                archive_extract_load = new Tuple<string, bool>("", false);
            }
            finally
            {
                ReleaseProcessing();
            }
        }

        /// <summary>
        /// Closes and disposes both handles whatever the remembered flags say, without taking the
        /// mutex. Any exception is shown as critical and not rethrown.
        /// </summary>
        public void CleanNativeResources()
        {
            try
            {
                ArchiveReader.CloseArchive();
                ArchiveExtract.CloseArchive();
                ArchiveReader.Dispose();
                ArchiveExtract.Dispose();
            }
            catch (Exception ex)
            {
                UiMessage.Display("", "Error on Dispose of Archive Manager: " + ex.Message, UiMessage.eType.Critical, true);
            }
        }
    }
}
