/*
 * Tests the WinForms class list viewer. It hosts the viewer in a shown form, binds three
 * descriptors to it, and sorts the inner ListView by raising its protected header click through
 * reflection. It then checks what the viewer reports about the selection through its properties
 * and its SelectedClassChanged event. The GetClass callback lets the viewer turn a list item's
 * name back into the descriptor, so the test can check the very same instance.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using OxmLibrary.CodeGeneration;
using OxmStylizer;
using Xunit;

namespace OxmLibrary.Tests
{
    public class ClassListViewerTests
    {
        /// <summary>
        /// Builds a detached descriptor with the given depth and property count. Its OxmName
        /// carries the "oxm" suffix, and the test expects item text and ClassName to be the bare
        /// name, such as "Alpha".
        /// </summary>
        static ClassDescriptor Class(string name, int depth, int properties)
        {
            var descriptor = new ClassDescriptor(null) { OxmName = name + "oxm", Depth = depth };
            for (int i = 0; i < properties; i++)
                descriptor.AddProperty("p" + i, "string");
            return descriptor;
        }

        static void ClickHeader(ListView list, int column)
        {
            // OnColumnClick is protected, so reflection invokes it with the column index to raise
            // the same event that a real header click would.
            typeof(ListView).GetMethod("OnColumnClick", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(list, new object[] { new ColumnClickEventArgs(column) });
        }

        [Fact]
        public void SortsOnHeaderClicksAndReportsTheSelectedClass()
        {
            var classes = new List<ClassDescriptor> { Class("Alpha", 3, 1), Class("Beta", 1, 12), Class("Gamma", 10, 2) };
            var viewer = new ClassListViewer { Dock = DockStyle.Fill };
            var reported = new List<ClassDescriptor>();
            viewer.GetClass += name => classes.First(c => c.ClassName == name);
            viewer.SelectedClassChanged += (sender, e) => reported.Add(e.SelectedClass);
            using (var form = new Form())
            {
                form.Controls.Add(viewer);
                form.Show();
                viewer.DataBind(classes);
                var list = (ListView)viewer.Controls[0];
                var names = new System.Func<string[]>(() => list.Items.Cast<ListViewItem>().Select(item => item.Text).ToArray());

                // Column 2 sorts by depth numerically: Beta 1, Alpha 3, Gamma 10. A text sort
                // would put "10" before "3".
                ClickHeader(list, 2);
                Assert.Equal(new[] { "Beta", "Alpha", "Gamma" }, names());
                // A second click on the same column reverses the order.
                ClickHeader(list, 2);
                Assert.Equal(new[] { "Gamma", "Alpha", "Beta" }, names());
                // Column 1 sorts by property count numerically: Alpha 1, Gamma 2, Beta 12. A text
                // sort would give Alpha, Beta, Gamma.
                ClickHeader(list, 1);
                Assert.Equal(new[] { "Alpha", "Gamma", "Beta" }, names());

                viewer.SelectedByName("Gamma");

                Assert.Equal(1, viewer.SelectionCount);
                Assert.Equal(new[] { "Gamma" }, viewer.SelectedClassesNames);
                Assert.Same(classes[2], viewer.SelectedClass);
                Assert.Same(classes[2], reported.Last());

                // Deselecting the only item must clear SelectedClass and raise the event once
                // more, this time with null.
                list.SelectedItems[0].Selected = false;

                Assert.Null(viewer.SelectedClass);
                Assert.Null(reported.Last());
            }
        }
    }
}
