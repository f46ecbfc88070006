/*
 * Orders ListView rows by the text of one sub-item column, ascending or descending according to
 * the owning list's Sorting setting, and records which column it last compared.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace OBLARIA.MellaLix
{
	internal class DeviceListSorter: IComparer
	{
        public DeviceListSorter()
		{
		}

		public int ByColumn
		{
			set
			{
                column = value;
			}
			get
			{
                return column;
			}
		}

		public int LastSort
		{
			set 
			{ 
				lastColumn = value;
			}
			get 
			{ 
				return lastColumn; 
			}
		}

		public int Compare(object o1, object o2) 
		{
			if (!(o1 is ListViewItem))
				return 0;
			if (!(o2 is ListViewItem))
				return 0;

			ListViewItem lvi1 = (ListViewItem)o1;
			ListViewItem lvi2 = (ListViewItem)o2;

            String str1 = lvi1.SubItems[ByColumn].Text;
			String str2 = lvi2.SubItems[ByColumn].Text;

			int result;

			// Descending order swaps the arguments rather than negating the result, and any
			// Sorting value other than Ascending, including None, sorts descending.
			if (lvi1.ListView.Sorting == SortOrder.Ascending)
				result = String.Compare(str1, str2);
			else
                result = String.Compare(str2, str1);

			LastSort = ByColumn;
			return result;
		}

        private int column;
        private int lastColumn;
	}
}
