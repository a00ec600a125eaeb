/*
 * Reports free space on the drive given to Init using DriveInfo.AvailableFreeSpace, and reports 0
 * before Init.
 */
using System.IO;

namespace NationalInstruments.ErrorReporting.Helpers
{
    internal class DiskSpaceInfo : IDiskSpaceInfo
    {
        private DriveInfo driveInfo;

        public void Init(string driveName)
        {
            this.driveInfo = new DriveInfo(driveName);
        }

        public long GetAvailableSpaceInBytes()
        {
            return this.driveInfo?.AvailableFreeSpace ?? 0;
        }

    }
}
