/*
 * Reports the free space available to the current user on one drive; it returns 0 until Initialize
 * has been given a drive name.
 */
using System.IO;

namespace NationalInstruments.ErrorReporting.Helpers
{
    internal sealed class DiskSpaceInfo : IDiskSpaceInfo
    {
        private DriveInfo _driveInfo;

        public void Initialize(string driveName)
        {
            _driveInfo = new DriveInfo(driveName);
        }

        public long GetAvailableSpaceInBytes()
        {
            if (_driveInfo != null)
            {
                return _driveInfo.AvailableFreeSpace;
            }

            return 0;
        }
    }
}
