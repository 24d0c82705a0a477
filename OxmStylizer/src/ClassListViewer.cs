/*
 * Shows class descriptors as rows of name, property count and depth, re-sorts them by the clicked
 * column, and turns row selection into a ClassDescriptor. DataBind fills the rows. Selecting a row
 * asks the GetClass handler for the class by its name and stores the result in SelectedClass,
 * which raises PropertyChanged only when the value changes, and then raises SelectedClassChanged.
 * Mouse click, drag-over and drop events from the inner list are raised again on the control
 * itself, so the host handles them there.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using OxmLibrary.CodeGeneration;

namespace OxmStylizer
{
    public partial class ClassListViewer : UserControl, INotifyPropertyChanged
    {
        ListViewColumnSorter classesSorter;
        /// <summary>
        /// Works as a lookup from class name to descriptor; with several handlers attached, only
        /// the last one's return value is used.
        /// </summary>
        public event Func<string, ClassDescriptor> GetClass;
        public event EventHandler<ClassPropertyViewerSelectionChangedEventArgs> SelectedClassChanged;
        public ClassListViewer()
        {
            InitializeComponent(); // standard, always included to create the control
            classesSorter = new ListViewColumnSorter();
            classesView.ListViewItemSorter = classesSorter;
            classesView.AllowDrop = true;
        }

        /// <summary>
        /// Clicking the current sort column flips its order; clicking another column starts
        /// ascending, e.g. clicking Depth twice sorts ascending, then descending.
        /// </summary>
        private void classesView_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            if (e.Column == classesSorter.SortColumn)
            {
                classesSorter.Order = classesSorter.Order == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
            }
            else
            {
                classesSorter.Order = SortOrder.Ascending;
                classesSorter.SortColumn = e.Column;
            }
            classesView.Sort();
        }

        public int SelectionCount { get { return classesView.SelectedIndices.Count; } }

        /// <summary>
        /// Each name is the text of a selected row's first column, the class name.
        /// </summary>
        public List<string> SelectedClassesNames { get { return classesView.SelectedItems.OfType<ListViewItem>().Select(a=>a.Text).ToList() ; } }

        public void SelectedByName(string name)
        {
            // Clearing first means a name that is not found leaves nothing selected.
            classesView.SelectedIndices.Clear();
            // Searches sub-items as well, from the first row, with a whole-text rather than prefix
            // match.
            var item = classesView.FindItemWithText(name, true, 0, false);
            if (item == null)
                return;
            item.Selected = true;
            // Scrolls the found row to the top and gives the list focus.
            classesView.TopItem = item;
            classesView.Select();
        }
           

        ClassDescriptor selectedClass;
        public ClassDescriptor SelectedClass
        {
            get { return selectedClass; }
            set
            {
                // Compares references, so assigning the same descriptor again raises no
                // PropertyChanged.
                if (value != selectedClass)
                {
                    selectedClass = value;
                    RaisePropertyChanged("SelectedClass");
                }
            }

        }
        public event PropertyChangedEventHandler PropertyChanged;
        public void DataBind(List<ClassDescriptor> ClassDetails)
        {
            classesView.Items.Clear();
            // Each descriptor becomes one row in column order name, Count, Depth, with the numbers
            // stored as text.
            classesView.Items.AddRange(ClassDetails.Select(a => new ListViewItem(new string[] { a.ClassName, a.Count.ToString(), a.Depth.ToString() })).ToArray());
        }
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


        private void classesView_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            // ItemSelectionChanged fires for deselected items as well; an item losing selection
            // leaves no class selected, and that is reported too. GetClass must have a handler; a
            // missing one throws here.
            SelectedClass = e.IsSelected ? GetClass(e.Item.SubItems[0].Text) : null;
            // Raised on every selection event, even when SelectedClass did not change.
            OnSelectedClassChanged(selectedClass);
        }

        private void OnSelectedClassChanged(ClassDescriptor selectedClass)
        {
            if (SelectedClassChanged != null)
            {
                SelectedClassChanged(this, new ClassPropertyViewerSelectionChangedEventArgs(selectedClass));
            }

        }


        public void Clear()
        {
            classesView.Items.Clear();
        }

        /// <summary>
        /// Forwarded so that handlers attached to this control also see clicks and drags on the
        /// inner list.
        /// </summary>
        private void classesView_MouseClick(object sender, MouseEventArgs e)
        {
            this.OnMouseClick(e);
        }

        private void classesView_DragOver(object sender, DragEventArgs e)
        {
            this.OnDragOver(e);
        }

        private void classesView_DragDrop(object sender, DragEventArgs e)
        {
            this.OnDragDrop(e);
        }
    }

  
}
