/*
 * Builds a popup checklist of strings with All and None buttons, shown in a ToolStripDropDown
 * under an anchor control. Callers fill it with SetItems or SetChecked, read it with GetChecked,
 * open it through Toggle or Show, and hear about edits through SelectionChanged. A static field
 * shared by every instance keeps only one such dropdown open, and each close records a time and a
 * short block that Toggle checks first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DupliCasa
{
    /// <summary>
    /// Dropdown com CheckedListBox e coloração baseada em Theme,
    /// evitando fechamento duplo e reentrância de toggle.
    /// </summary>
    public class ExtensionsDropDown
    {
        /// <summary>
        /// Shared by all instances: Show closes whatever it points to, and Closed clears it only if
        /// it still points at this dropdown, so a newer open one stays tracked.
        /// </summary>
        private static ToolStripDropDown _currentOpen;

        private readonly ToolStripDropDown _drop;
        private readonly CheckedListBox _list;
        private readonly Button _btnAll;
        private readonly Button _btnNone;
        private readonly Panel _hostPanel;
        private bool _suppressToggle;

        public event Action SelectionChanged;

        public ExtensionsDropDown()
        {
            _list = new CheckedListBox
            {
                CheckOnClick = true,
                BorderStyle = BorderStyle.FixedSingle,
                IntegralHeight = true,
                Height = 210,
                Width = 220,
                BackColor = Theme.ControlBg,
                ForeColor = Theme.Text
            };
            // ItemCheck fires before the checked state changes, so SelectionChanged is posted to run
            // after it and GetChecked sees the new state. Before the list has a handle, callers
            // refresh after their own changes.
            _list.ItemCheck += (_, __) => { if (_list.IsHandleCreated) _list.BeginInvoke(new Action(() => SelectionChanged?.Invoke())); };

            _btnAll = new Button { Text = "All", Width = 90, Height = 26 };
            _btnNone = new Button { Text = "None", Width = 90, Height = 26 };
            Theme.StyleNeutralButton(_btnAll);
            Theme.StyleNeutralButton(_btnNone);

            // SetItemChecked raises ItemCheck for each item, so SelectionChanged is posted once per
            // item and raised once more after the loop.
            _btnAll.Click += (_, __) => { for (int i = 0; i < _list.Items.Count; i++) _list.SetItemChecked(i, true); SelectionChanged?.Invoke(); };
            _btnNone.Click += (_, __) => { for (int i = 0; i < _list.Items.Count; i++) _list.SetItemChecked(i, false); SelectionChanged?.Invoke(); };

            var buttons = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.LeftToRight,
                WrapContents = false,
                Height = 32,
                Dock = DockStyle.Top,
                Padding = new Padding(6, 3, 6, 3),
                BackColor = Theme.Panel
            };
            buttons.Controls.Add(_btnAll);
            buttons.Controls.Add(_btnNone);

            // The list sits below the top-docked button row, 6 px in from each side (240 - 12 =
            // 228 wide) and 252 - 32 - 10 = 210 high; IntegralHeight may shorten it to whole rows.
            _hostPanel = new Panel { Width = 240, Height = 252, BackColor = Theme.Panel };
            _hostPanel.Controls.Add(_list);
            _hostPanel.Controls.Add(buttons);
            _list.Top = buttons.Bottom;
            _list.Left = 6;
            _list.Width = _hostPanel.Width - 12;
            _list.Height = _hostPanel.Height - buttons.Height - 10;

            var host = new ToolStripControlHost(_hostPanel)
            {
                Margin = Padding.Empty,
                Padding = Padding.Empty,
                AutoSize = false
            };

            _drop = new ToolStripDropDown { Padding = Padding.Empty, Margin = Padding.Empty, BackColor = Theme.Panel };
            _drop.Items.Add(host);

            _drop.Closed += (s, e) =>
            {
                if (ReferenceEquals(_currentOpen, _drop)) _currentOpen = null;
                // The timestamp and the 200 ms block both guard Toggle, so a click on the anchor
                // that lands just after the dropdown closed does not reopen it at once.
                _lastClosedAt = DateTime.Now;
                BlockToggleFor(200);
            };
        }

        public void SetButtonLabels(string all, string none)
        {
            _btnAll.Text = all;
            _btnNone.Text = none;
        }

        public void SetItems(List<string> items, List<string> checkedItems)
        {
            _list.Items.Clear();
            // Items are added unchecked and then checked from checkedItems, so no earlier checked
            // state carries over.
            for (int i = 0; i < items.Count; i++) _list.Items.Add(items[i], false);
            SetChecked(checkedItems);
        }

        public void SetChecked(List<string> checkedItems)
        {
            // Matching ignores case and duplicates, so "JPG" checks an item shown as "jpg"; names
            // not in the list are skipped, and a null list throws from the HashSet constructor.
            var set = new HashSet<string>(checkedItems, StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < _list.Items.Count; i++)
            {
                var txt = _list.Items[i].ToString();
                _list.SetItemChecked(i, set.Contains(txt));
            }
        }

        public void Clear()
        {
            for (int i = 0; i < _list.Items.Count; i++) _list.SetItemChecked(i, false);
            SelectionChanged?.Invoke();
        }

        public List<string> GetChecked()
        {
            var list = new List<string>();
            // Returns a new list in display order, built from each checked item's ToString.
            foreach (var o in _list.CheckedItems) list.Add(o.ToString());
            return list;
        }

        public void Toggle(Control anchor)
        {
            if (anchor == null) return;
            if (_suppressToggle) return;
            // A call within 220 ms of the last close returns; closed at 1000 ms and called at 1150
            // ms, it is ignored. Starting from DateTime.MinValue lets the first call pass.
            if ((DateTime.Now - _lastClosedAt).TotalMilliseconds < 220) return;

            if (_drop.Visible)
            {
                _drop.Close();
            }
            else
            {
                Show(anchor);
            }
        }

        public void Show(Control anchor)
        {
            if (anchor == null) return;
            if (_currentOpen != null && _currentOpen.Visible) _currentOpen.Close();
            _currentOpen = _drop;
            // Opens just below the anchor with left edges aligned, after any other instance's open
            // dropdown has been closed.
            var pos = new Point(0, anchor.Height);
            _drop.Show(anchor, pos);
        }

        private void BlockToggleFor(int ms)
        {
            _suppressToggle = true;
            var t = new System.Windows.Forms.Timer { Interval = ms };
            // The WinForms timer ticks on the UI thread; it fires once, then stops and disposes
            // itself before clearing the flag.
            t.Tick += (s2, e2) => { t.Stop(); t.Dispose(); _suppressToggle = false; };
            t.Start();
        }

        private DateTime _lastClosedAt = DateTime.MinValue;
    }
}
