/*
 * Sorts files from the oldest to the newest last-write time and places null entries before any
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace IxviVex
{
    class SortFileInfo_ByModifiedDate : IComparer<FileInfo>
    {
        public int Compare(FileInfo x, FileInfo y)
        {
            int _ret = 0;

            if (x != null)
            {

                if (y != null)
                {
                    // UTC times keep local time-zone shifts from changing the order. A file
                    // written yesterday compares negative against one written today.
                    _ret = x.LastWriteTimeUtc.CompareTo(y.LastWriteTimeUtc);/* Expected to get the increasing dates. */
                }
                else
                {
                    _ret = 1;
                }

            }
            else
            {
                if (y == null)
                {
                    _ret = 0;
                }
                else
                {
                    _ret = -1;
                }
            }


            return _ret;
        }
    }
}
