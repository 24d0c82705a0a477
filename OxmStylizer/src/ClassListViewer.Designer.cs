namespace OxmStylizer
{
    partial class ClassListViewer
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.classesView = new System.Windows.Forms.ListView();
            this.classColumn = new System.Windows.Forms.ColumnHeader();
            this.propertiesColumn = new System.Windows.Forms.ColumnHeader();
            this.depthColumn = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // classesView
            // 
            this.classesView.BackColor = System.Drawing.SystemColors.WindowFrame;
            this.classesView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.classColumn,
            this.propertiesColumn,
            this.depthColumn});
            this.classesView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.classesView.ForeColor = System.Drawing.Color.Lime;
            this.classesView.FullRowSelect = true;
            this.classesView.Location = new System.Drawing.Point(0, 0);
            this.classesView.Name = "classesView";
            this.classesView.Size = new System.Drawing.Size(256, 561);
            this.classesView.TabIndex = 1;
            this.classesView.UseCompatibleStateImageBehavior = false;
            this.classesView.View = System.Windows.Forms.View.Details;
            this.classesView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.classesView_ColumnClick);
            this.classesView.MouseClick += new System.Windows.Forms.MouseEventHandler(this.classesView_MouseClick);
            this.classesView.DragDrop += new System.Windows.Forms.DragEventHandler(this.classesView_DragDrop);
            this.classesView.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.classesView_ItemSelectionChanged);
            this.classesView.DragOver += new System.Windows.Forms.DragEventHandler(this.classesView_DragOver);
            // 
            // classColumn
            // 
            this.classColumn.Text = "Class Name";
            this.classColumn.Width = 191;
            // 
            // propertiesColumn
            // 
            this.propertiesColumn.Text = "Properties";
            // 
            // depthColumn
            // 
            this.depthColumn.Text = "Depth";
            // 
            // ClassListViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.classesView);
            this.Name = "ClassListViewer";
            this.Size = new System.Drawing.Size(256, 561);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.ListView classesView;
        private System.Windows.Forms.ColumnHeader classColumn;
        private System.Windows.Forms.ColumnHeader propertiesColumn;
        private System.Windows.Forms.ColumnHeader depthColumn;
    }
}
