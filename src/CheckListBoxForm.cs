/*
 * Runs a multi-select dialog on a two-list transfer control. SetItems copies the caller's items
 * into a private list and loads them into the control. The user moves items to the target side and
 * can reorder them with the up and down buttons. OK stores the target items' values in
 * SelectedKeys, and Cancel leaves SelectedKeys unchanged, so SetItems must be called before the
 * dialog is shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AntdUI;
using Microsoft.Win32;
using CallaRio.Controls.Selection;
using CallaRio.Localization;
using Transfer = CallaRio.Controls.Selection.Transfer;
using TransferItem = CallaRio.Controls.Selection.TransferItem;

namespace CallaRio
{
    /// <summary>
    /// CheckListBoxForm：基于穿梭框的多选列表对话框。
    /// </summary>
    public class CheckListBoxForm : BorderlessForm
    {
        private IContainer components;
        private Transfer transfer1;
        private System.Windows.Forms.Panel buttonPanel;
        private AntdUI.Button btnOk;
        private AntdUI.Button btnCancel;
        private AntdUI.Button btnMoveUp;
        private AntdUI.Button btnMoveDown;
        private System.Windows.Forms.ToolTip transferToolTip;

        /// <summary>
        /// Holds copies of the caller's items, so the control never gets the objects that were
        /// passed in.
        /// </summary>
        private readonly List<TransferItem> _items = new List<TransferItem>();

        /// <summary>
        /// Empty until OK is clicked, and only OK changes it.
        /// </summary>
        public IReadOnlyList<string> SelectedKeys { get; private set; } = Array.Empty<string>();

        public CheckListBoxForm()
        {
            InitializeComponent();
            StartPosition = FormStartPosition.CenterParent;
            // Runs after InitializeComponent because it needs the created controls, and its text
            // replaces the designer's fixed captions.
            ApplyLocalization();
        }

        /// <summary>
        /// 初始化穿梭框：将待穿梭项设置到 Transfer，默认按原始顺序放在左侧。
        /// </summary>
        public void SetItems(IEnumerable<TransferItem> items)
        {
            // Clearing first makes a second call replace the items instead of adding to them.
            _items.Clear();
            if (items != null)
            {
                foreach (var item in items)
                {
                    // Display text falls back in order: Text if it is not blank, then Value as a
                    // string, then Name, then empty; for example Text "  " with Value 5 gives "5".
                    var text = !string.IsNullOrWhiteSpace(item.Text)
                        ? item.Text
                        : (item.Value?.ToString() ?? item.Name ?? string.Empty);
                    // Value falls back in order to Name, then Text, then empty, so an item with
                    // only Name "a" gets the key "a".
                    var value = item.Value ?? item.Name ?? item.Text ?? string.Empty;
                    var cloned = new TransferItem(text, value)
                    {
                        ID = item.ID,
                        Name = item.Name,
                        Tag = item.Tag,
                        LocalizationText = item.LocalizationText,
                        Enabled = item.Enabled,
                        Visible = item.Visible,
                        IsTarget = item.IsTarget,
                        Selected = item.Selected,
                    };
                    _items.Add(cloned);
                }
            }

            // The control's list is replaced and then reloaded so it rebuilds its display from the
            // new items.
            transfer1.Items.Clear();
            transfer1.Items.AddRange(_items);
            transfer1.Reload();
        }

        /// <summary>
        /// 点击“确定”：读取右侧（目标）列表的选中键。
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            // A null Value becomes an empty string and blank keys are dropped, so there can be
            // fewer keys than target items; duplicates are kept.
            var keys = transfer1.GetTargetItems()
                .Select(item => item.Value?.ToString() ?? string.Empty)
                .Where(key => !string.IsNullOrWhiteSpace(key))
                .ToList();
            SelectedKeys = keys;
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// 点击“取消”：直接关闭对话框，返回 Cancel。
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// 应用界面及控件全部本地化
        /// </summary>
        private void ApplyLocalization()
        {
            transfer1.SourceTitle = LocalizationProvider.T("TransferSource");
            transfer1.TargetTitle = LocalizationProvider.T("TransferTarget");
            transfer1.SearchPlaceholderSource = LocalizationProvider.T("TransferSearchSource");
            transfer1.SearchPlaceholderTarget = LocalizationProvider.T("TransferSearchTarget");

            // Both buttons show only an icon, so the tooltip and AccessibleName are their only
            // text.
            transferToolTip.SetToolTip(btnMoveUp, LocalizationProvider.T("CommonMoveUp"));
            transferToolTip.SetToolTip(btnMoveDown, LocalizationProvider.T("CommonMoveDown"));
            btnMoveUp.AccessibleName = LocalizationProvider.T("CommonMoveUp");
            btnMoveDown.AccessibleName = LocalizationProvider.T("CommonMoveDown");

            Text = LocalizationProvider.T("ChecklistTitle");
            btnOk.Text = LocalizationProvider.T("CommonOk");
           btnCancel.Text = LocalizationProvider.T("CommonCancel");
        }

        protected override void Dispose(bool disposing)
        {
            // The container owns the tooltip, so disposing it also releases the tooltip.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// transfer1 is added before buttonPanel, so the panel docks along the bottom 74 pixels and
        /// the transfer fills the rest. The move buttons act only on the selection in the target
        /// list.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            transferToolTip = new System.Windows.Forms.ToolTip(components);
            transfer1 = new Transfer();
            btnMoveUp = new AntdUI.Button();
            btnMoveDown = new AntdUI.Button();
            buttonPanel = new System.Windows.Forms.Panel();
            btnCancel = new AntdUI.Button();
            btnOk = new AntdUI.Button();
            buttonPanel.SuspendLayout();
            SuspendLayout();
            // 
            // transfer1
            // 
            transfer1.Dock = DockStyle.Fill;
            transfer1.Location = new Point(12, 12);
            transfer1.Margin = new System.Windows.Forms.Padding(4);
            transfer1.Name = "transfer1";
            transfer1.Size = new Size(767, 380);
            transfer1.TabIndex = 0;
            transfer1.Text = "transfer1";
            transfer1.ShowSearch = true;
            transfer1.DragSort = true;
            transfer1.ChangeToBottom = true;
            // 
            // buttonPanel
            // 
            buttonPanel.Controls.Add(btnCancel);
            buttonPanel.Controls.Add(btnOk);
            buttonPanel.Controls.Add(btnMoveUp);
            buttonPanel.Controls.Add(btnMoveDown);
            buttonPanel.Dock = DockStyle.Bottom;
            buttonPanel.Location = new Point(12, 392);
            buttonPanel.Name = "buttonPanel";
            buttonPanel.Padding = new System.Windows.Forms.Padding(0, 12, 0, 12);
            buttonPanel.Size = new Size(767, 74);
            buttonPanel.TabIndex = 1;
            // 
            // btnMoveUp
            // 
            btnMoveUp.Location = new Point(8, 20);
            btnMoveUp.Name = "btnMoveUp";
            btnMoveUp.Size = new Size(40, 36);
            btnMoveUp.IconSvg = "ArrowUpOutlined";
            btnMoveUp.TabIndex = 3;
            btnMoveUp.Click += (_, _) => transfer1.MoveTargetSelectionUp();
            // 
            // btnMoveDown
            // 
            btnMoveDown.Location = new Point(56, 20);
            btnMoveDown.Name = "btnMoveDown";
            btnMoveDown.Size = new Size(40, 36);
            btnMoveDown.IconSvg = "ArrowDownOutlined";
            btnMoveDown.TabIndex = 4;
            btnMoveDown.Click += (_, _) => transfer1.MoveTargetSelectionDown();
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.Top;
            btnCancel.Location = new Point(483, 17);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(120, 42);
            btnCancel.TabIndex = 2;
            btnCancel.Text = "取消";
            btnCancel.Click += btnCancel_Click;
            // 
            // btnOk
            // 
            btnOk.Anchor = AnchorStyles.Top;
            btnOk.Location = new Point(162, 17);
            btnOk.Name = "btnOk";
            btnOk.Size = new Size(120, 42);
            btnOk.TabIndex = 1;
            btnOk.Text = "确定";
            btnOk.Click += btnOk_Click;
            // 
            // CheckListBoxForm
            // 
            AutoScaleDimensions = new SizeF(7F, 17F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(791, 478);
            Controls.Add(transfer1);
            Controls.Add(buttonPanel);
            Margin = new System.Windows.Forms.Padding(4);
            Name = "CheckListBoxForm";
            Padding = new System.Windows.Forms.Padding(12);
            Radius = 10;
            Text = "多选列表";
            buttonPanel.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
