using System.Collections;
using System.Windows.Forms;

namespace OxmStylizer
{
    /// <summary>
    /// Orders list items by the text of one column; a column whose texts are both whole numbers,
    /// such as Properties and Depth, is ordered as numbers.
    /// </summary>
    public class ListViewColumnSorter : IComparer
    {
        public int SortColumn { get; set; }

        /// <summary>
        /// None leaves the items as they are.
        /// </summary>
        public SortOrder Order { get; set; }

        public int Compare(object x, object y)
        {
            if (Order == SortOrder.None)
                return 0;
            string left = ((ListViewItem)x).SubItems[SortColumn].Text;
            string right = ((ListViewItem)y).SubItems[SortColumn].Text;
            int leftNumber, rightNumber;
            int result = int.TryParse(left, out leftNumber) && int.TryParse(right, out rightNumber)
                ? leftNumber.CompareTo(rightNumber)
                : string.Compare(left, right);
            return Order == SortOrder.Ascending ? result : -result;
        }
    }
}
