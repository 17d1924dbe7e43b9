/*
 * Carries two message header version numbers and builds its message from them, saying which side
 * must be updated; Client's connection loop catches this exception and stops for good rather than
 * retrying.
 */
using System;
namespace BigDataClientLib
{
    public class DifferentMessageHeaderVersion : Exception
    {
        public int LocalVersion { get; }

        public int ExternalVersion { get; }

        private static string MessageText(int localVersion, int externalVersion)
        {
            string text = "Local Version: " + localVersion + " differs from external Version: " + externalVersion + Environment.NewLine;

            // Equal versions also take the else branch; e.g. local 3 and external 2 reports that
            // the other entity is behind.
            if (localVersion > externalVersion)
                return text + "The entity you are trying to communicate with needs to be updated. (BigDataClientLib Outdated)";
            else
                return text + "Your entity needs to be updated to be able to communicate with the target entity. (BigDataClientLib Outdated)";
        }

        public DifferentMessageHeaderVersion(int localVersion, int externalVersion) : base(MessageText(localVersion, externalVersion))
        {
            LocalVersion = localVersion;
            ExternalVersion = externalVersion;
        }
    }
}
