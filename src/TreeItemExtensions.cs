/*
 * Searches a tree of TreeItem nodes depth-first and returns the first node that satisfies the
 * predicate, or null if none does.
 */
using System;
using System.Collections.Generic;
using AntdUI;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.WindowsForms;
using static CallaRio.Features.Charting.SampleTableBuilder;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using DialogResult = System.Windows.Forms.DialogResult;
using Timer = System.Windows.Forms.Timer;
using Path = System.IO.Path;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Drawing = DocumentFormat.OpenXml.Drawing;

namespace CallaRio
{
    /// <summary>
    /// TreeItem 扩展方法：递归查找子树
    /// </summary>
    public static class TreeItemExtensions
    {
        public static TreeItem? FindBy(this IEnumerable<TreeItem> nodes, Func<TreeItem, bool> match)
        {
            foreach (var node in nodes)
            {
                // A parent is tested before its children, and a sibling's whole subtree is
                // searched before the next sibling; for A{B}, C, a match on both B and C returns
                // B.
                if (match(node)) return node;
                var hit = node.Sub.FindBy(match);
                if (hit != null) return hit;
            }
            // An empty node sequence, or no match at any depth, returns null.
            return null;
        }
    }
}
