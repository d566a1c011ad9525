/*
 * Progress payload that TagLinkSynchronizer raises after each record or group. It holds a status
 * text plus the current and total counts, set once in the constructor and exposed read-only.
 */
using System;

namespace BlueCieloECM.TagLinkSynchronizer
{
    public class StatusEventArgs : EventArgs
    {
        private long _currentRecord;
        private long _totalRecords;
        private string _status;

        public StatusEventArgs(string status, long currentRecord, long totalRecords)
        {
            this._status = status;
            this._currentRecord = currentRecord;
            this._totalRecords = totalRecords;
        }

        public string Status
        {
            get { return this._status; }
        }
        public long CurrentRecord
        {
            get { return this._currentRecord; }
        }
        public long TotalRecords
        {
            get { return this._totalRecords; }
        }
    }
}
