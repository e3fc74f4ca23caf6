/*
 * Sorts DataGridView rows by the integer in each row's first cell, in ascending or descending
 * order, as a non-generic IComparer.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;

namespace Scorerol.ui.musicSetting
{
    public class CustomComparer : IComparer
    {

        private int sortOrder;
        private Comparer comparer;
        public CustomComparer(SortOrder order)
        {
            // Stored as a sign (-1 for Descending, 1 otherwise) that multiplies the raw difference
            // in Compare.
            this.sortOrder = order == System.Windows.Forms.SortOrder.Descending ? -1 : 1;
            this.comparer = new Comparer(System.Globalization.CultureInfo.CurrentCulture);
        }

        public int Compare(object x, object y)
        {
            DataGridViewRow row1 = (DataGridViewRow)x;
            DataGridViewRow row2 = (DataGridViewRow)y;

            int id1 = Convert.ToInt32(row1.Cells[0].Value);
            int id2 = Convert.ToInt32(row2.Cells[0].Value);

            // Example: ids 3 and 7 give 3 - 7 = -4; descending multiplies by -1 to get 4, so the
            // row with id 3 sorts after the row with id 7.
            return sortOrder * (id1 - id2);
        }
    }
}
