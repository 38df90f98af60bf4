/*
 * OMRItem holds one row of the offline-item list: the operation, the offline item, and the
 * resolved file path, which starts as an empty string. OMRItemInstanceSortHelper sorts those rows
 * by a column index: 0 by operation, 1 by the offline item's full path, and 2 by resolved file.
 * Its ascending flag reverses the order.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Sony.RaldaVo.MediaMgr;
using Syncfusion.Windows.Forms.Tools;
using Button=Syncfusion.Windows.Forms.ButtonAdv;
using System.Collections;
using Sony.RaldaVo.Kernel;
using log4net;
using Sony.RaldaVo.MediaMgr.DataAccess;
using Timer=System.Windows.Forms.Timer;
using Sony.RaldaVo.Tools;
using Syncfusion.Windows.Forms.Grid;
using Sony.RaldaVo.Kernel.Threading;
using Microsoft.Win32;

namespace Sony.RaldaVo.MediaMgr.UI.Resolver
{
    public class OMRItem
    {
        public OMRItemOperation Operation;
        public IItem OfflineItem;
        public string ResolvedFile;

        /// <summary>
        /// ResolvedFile starts as string.Empty rather than null, so the column-2 comparison can
        /// call CompareTo on it.
        /// </summary>
        public OMRItem(OMRItemOperation operation, IItem offlineItem)
        {
            Operation = operation;
            OfflineItem = offlineItem;
            ResolvedFile = string.Empty;
        }
    }

    /// <summary>
    /// Column numbers other than 0, 1 or 2 make every pair compare equal.
    /// </summary>
    class OMRItemInstanceSortHelper : System.Collections.IComparer
    {
        public OMRItemInstanceSortHelper(int col, bool isAscending)
        {
            m_Col = col;
            m_IsAscending = isAscending;
        }

        /// <summary>
        /// Both arguments are cast to OMRItem, so any other type throws InvalidCastException.
        /// </summary>
        public int Compare(Object x, Object y)
        {
            int retVal = 0;

            OMRItem xItem = (OMRItem)x;
            OMRItem yItem = (OMRItem)y;

            switch (m_Col)
            {
                case 0:
                    // Subtracting the enums gives the difference of their underlying values,
                    // ordering rows by operation number.
                    retVal = xItem.Operation - yItem.Operation;
                    break;

                case 1:
                    retVal = xItem.OfflineItem.FullPath.CompareTo(yItem.OfflineItem.FullPath);
                    break;

                case 2:
                    // Two empty resolved paths count as equal.
                    if (xItem.ResolvedFile == string.Empty && yItem.ResolvedFile == string.Empty)
                    {
                        retVal = 0;
                    }
                    else
                    {
                        // An empty path compares below a non-empty one, so unresolved rows sort
                        // first in ascending order.
                        retVal = xItem.ResolvedFile.CompareTo(yItem.ResolvedFile);
                    }
                    break;
            }

            // The result is negated when m_IsAscending is false, so rows come out in descending order.
            if (!m_IsAscending)
                retVal *= -1;

            return retVal;
        }

        int m_Col;
        bool m_IsAscending;
    }
}
