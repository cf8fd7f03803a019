namespace CallaRio.Controls.Workbench
{
    partial class SectionTreeEditorControl
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TableLayoutPanel layoutRoot;
        private System.Windows.Forms.FlowLayoutPanel _toolbar;
        private AntdUI.Tree _tree;
        private AntdUI.Input titleInput;
        private System.Windows.Forms.ToolTip _tip;
        private AntdUI.Button btnAddChild;
        private AntdUI.Button btnAddSibling;
        private AntdUI.Button btnAddContainer;
        private AntdUI.Button btnEdit;
        private AntdUI.Button btnDelete;
        private AntdUI.Button btnMoveUp;
        private AntdUI.Button btnMoveDown;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                CloseTitleEditor();
            }

            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            layoutRoot = new System.Windows.Forms.TableLayoutPanel();
            _toolbar = new System.Windows.Forms.FlowLayoutPanel();
            btnAddChild = new AntdUI.Button();
            btnAddSibling = new AntdUI.Button();
            btnAddContainer = new AntdUI.Button();
            btnEdit = new AntdUI.Button();
            btnDelete = new AntdUI.Button();
            btnMoveUp = new AntdUI.Button();
            btnMoveDown = new AntdUI.Button();
            _tree = new AntdUI.Tree();
            titleInput = new AntdUI.Input();
            _tip = new System.Windows.Forms.ToolTip(components);
            layoutRoot.SuspendLayout();
            _toolbar.SuspendLayout();
            SuspendLayout();
            // 
            // layoutRoot
            // 
            layoutRoot.ColumnCount = 1;
            layoutRoot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            layoutRoot.Controls.Add(_toolbar, 0, 0);
            layoutRoot.Controls.Add(_tree, 0, 1);
            layoutRoot.Dock = System.Windows.Forms.DockStyle.Fill;
            layoutRoot.Location = new System.Drawing.Point(0, 0);
            layoutRoot.Margin = new System.Windows.Forms.Padding(0);
            layoutRoot.Name = "layoutRoot";
            layoutRoot.RowCount = 2;
            layoutRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 42F));
            layoutRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            layoutRoot.Size = new System.Drawing.Size(720, 560);
            layoutRoot.TabIndex = 0;
            // 
            // _toolbar
            // 
            _toolbar.AutoSize = true;
            _toolbar.Dock = System.Windows.Forms.DockStyle.Fill;
            _toolbar.Location = new System.Drawing.Point(0, 0);
            _toolbar.Margin = new System.Windows.Forms.Padding(0);
            _toolbar.Name = "_toolbar";
            _toolbar.Padding = new System.Windows.Forms.Padding(4, 4, 4, 2);
            _toolbar.Size = new System.Drawing.Size(720, 42);
            _toolbar.TabIndex = 0;
            _toolbar.WrapContents = true;
            _toolbar.Controls.Add(btnAddChild);
            _toolbar.Controls.Add(btnAddSibling);
            _toolbar.Controls.Add(btnAddContainer);
            _toolbar.Controls.Add(btnEdit);
            _toolbar.Controls.Add(btnMoveUp);
            _toolbar.Controls.Add(btnMoveDown);
            _toolbar.Controls.Add(btnDelete);
            // 
            // btnAddChild
            // 
            btnAddChild.AutoSize = true;
            btnAddChild.Margin = new System.Windows.Forms.Padding(2);
            btnAddChild.Name = "btnAddChild";
            btnAddChild.Size = new System.Drawing.Size(88, 30);
            btnAddChild.TabIndex = 0;
            btnAddChild.Text = "添加子节点";
            btnAddChild.WaveSize = 0;
            btnAddChild.Click += (_, _) => AddChild();
            _tip.SetToolTip(btnAddChild, "添加当前节点的子节点");
            // 
            // btnAddSibling
            // 
            btnAddSibling.AutoSize = true;
            btnAddSibling.Margin = new System.Windows.Forms.Padding(2);
            btnAddSibling.Name = "btnAddSibling";
            btnAddSibling.Size = new System.Drawing.Size(88, 30);
            btnAddSibling.TabIndex = 1;
            btnAddSibling.Text = "添加同级";
            btnAddSibling.WaveSize = 0;
            btnAddSibling.Click += (_, _) => AddSibling();
            _tip.SetToolTip(btnAddSibling, "在当前节点同级添加一个新节点");
            // 
            // btnEdit
            // 
            btnEdit.AutoSize = true;
            btnEdit.Margin = new System.Windows.Forms.Padding(2);
            btnEdit.Name = "btnEdit";
            btnEdit.Size = new System.Drawing.Size(64, 30);
            btnEdit.TabIndex = 2;
            btnEdit.Text = "编辑";
            btnEdit.WaveSize = 0;
            btnEdit.Click += (_, _) => EditSelected();
            _tip.SetToolTip(btnEdit, "编辑当前选中的节点");
            // 
            // btnDelete
            // 
            btnDelete.AutoSize = true;
            btnDelete.Margin = new System.Windows.Forms.Padding(2);
            btnDelete.Name = "btnDelete";
            btnDelete.Size = new System.Drawing.Size(64, 30);
            btnDelete.TabIndex = 3;
            btnDelete.Text = "删除";
            btnDelete.WaveSize = 0;
            btnDelete.Click += (_, _) => DeleteSelected(false);
            _tip.SetToolTip(btnDelete, "删除当前选中的节点");
            // 
            // btnMoveUp
            // 
            btnMoveUp.AutoSize = true;
            btnMoveUp.Margin = new System.Windows.Forms.Padding(2);
            btnMoveUp.Name = "btnMoveUp";
            btnMoveUp.Size = new System.Drawing.Size(64, 30);
            btnMoveUp.TabIndex = 4;
            btnMoveUp.Text = "上移";
            btnMoveUp.WaveSize = 0;
            btnMoveUp.Click += (_, _) => MoveSelected(-1);
            _tip.SetToolTip(btnMoveUp, "将当前节点上移");
            // 
            // btnMoveDown
            // 
            btnMoveDown.AutoSize = true;
            btnMoveDown.Margin = new System.Windows.Forms.Padding(2);
            btnMoveDown.Name = "btnMoveDown";
            btnMoveDown.Size = new System.Drawing.Size(64, 30);
            btnMoveDown.TabIndex = 5;
            btnMoveDown.Text = "下移";
            btnMoveDown.WaveSize = 0;
            btnMoveDown.Click += (_, _) => MoveSelected(1);
            _tip.SetToolTip(btnMoveDown, "将当前节点下移");
            // 
            // _tree
            // 
            _tree.BackActive = System.Drawing.Color.FromArgb(28, 210, 55, 55);
            _tree.BackHover = System.Drawing.Color.FromArgb(18, 210, 55, 55);
            _tree.BlockNode = true;
            _tree.Checkable = false;
            _tree.Dock = System.Windows.Forms.DockStyle.Fill;
            _tree.ForeActive = System.Drawing.Color.FromArgb(220, 160, 35, 35);
            _tree.GapIndent = 18;
            _tree.Location = new System.Drawing.Point(0, 42);
            _tree.Margin = new System.Windows.Forms.Padding(0);
            _tree.Multiple = false;
            _tree.Name = "_tree";
            _tree.Round = true;
            _tree.Size = new System.Drawing.Size(720, 518);
            _tree.TabIndex = 1;
            _tree.SelectChanged += (_, _) => OnTreeSelectionChanged();
            _tree.MouseDown += Tree_MouseDown;
            _tree.MouseMove += Tree_MouseMove;
            _tree.MouseUp += Tree_MouseUp;
            _tree.MouseLeave += (_, _) => ResetDragState();
            _tree.NodeMouseDoubleClick += Tree_NodeMouseDoubleClick;
            _tree.KeyDown += Tree_KeyDown;
            _tree.Controls.Add(titleInput);
            _tree.Paint += UpdateTitleInputPosition;
            _tree.SizeChanged += UpdateTitleInputPosition;
            // 
            // titleInput
            // 
            titleInput.Name = "titleInput";
            titleInput.Size = new System.Drawing.Size(200, 28);
            titleInput.Visible = false;
            titleInput.WaveSize = 0;
            titleInput.Radius = 2;
            titleInput.KeyDown += TitleInput_KeyDown;
            titleInput.LostFocus += (_, _) => CloseTitleEditor();
            // 
            // SectionTreeEditorControl
            // 
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(layoutRoot);
            Name = "SectionTreeEditorControl";
            Size = new System.Drawing.Size(720, 560);
            layoutRoot.ResumeLayout(false);
            layoutRoot.PerformLayout();
            _toolbar.ResumeLayout(false);
            _toolbar.PerformLayout();
            ResumeLayout(false);
        }
    }
}
