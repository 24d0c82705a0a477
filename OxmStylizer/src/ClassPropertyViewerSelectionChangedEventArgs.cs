using System;
using OxmLibrary.CodeGeneration;

namespace OxmStylizer
{
    /// <summary>
    /// Carries the class that a viewer's selection now reports.
    /// </summary>
    public class ClassPropertyViewerSelectionChangedEventArgs : EventArgs
    {
        public ClassDescriptor SelectedClass { get; private set; }

        public ClassPropertyViewerSelectionChangedEventArgs(ClassDescriptor selectedClass)
        {
            SelectedClass = selectedClass;
        }
    }
}
