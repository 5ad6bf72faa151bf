/*
 * Steps through a list of CrystalImageItem one index at a time so callers can enumerate it with
 * foreach. MoveNext must succeed before Current is read, and Dispose drops the list reference.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;

#endregion

namespace Alletor.Crystal.Controls
{
    [ToolboxItem(false)]
    class CrystalImageEnum : IEnumerator<CrystalImageItem>
    {
        internal List<CrystalImageItem> _crystalList = null;
        /// <summary>
        /// Starts at -1 so the first MoveNext lands on index 0.
        /// </summary>
        int _position = -1;
        private bool disposed = false;

        internal CrystalImageEnum(List<CrystalImageItem> crystalList)
        {
            // Keeps the caller's list itself, not a copy, so changes to it show through.
            _crystalList = crystalList;
        }

        public bool MoveNext()
        {
            // Advances even past the end; with two items, calls give true, true, then false.
            _position++;
            if (_crystalList != null)
                return _position < _crystalList.Count;
            else
                return false;
        }

        public void Reset()
        {
            _position = -1;
        }

        public CrystalImageItem Current
        {
            get { return _crystalList[_position]; }
        }

        object System.Collections.IEnumerator.Current
        {
            get { return Current; }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(Boolean disposing)
        {
            // Repeated Dispose calls do nothing more after the first.
            if (!this.disposed)
            {
                if (disposing)
                {
                    // With the list gone, MoveNext returns false from then on.
                    _crystalList = null;
                }
                disposed = true;
            }
        }

    }
}
