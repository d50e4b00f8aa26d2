// Stand-in for LemonUI's menus (LemonUI.SHVDN3): ObjectPool, NativeMenu, NativeItem and NativeSubmenuItem.
// Process() handles the visible menu's controls (FrontendUp/FrontendDown select, FrontendAccept activates,
// FrontendCancel hides) and "draws" it by writing it to standard output when it changed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GTA;
using GTA.Native;
using LemonUI.Menus;

namespace LemonUI
{
    public class ObjectPool
    {
        private readonly List<NativeMenu> _menus = new List<NativeMenu>();
        private string _drawn;

        public void Add(NativeMenu menu) => _menus.Add(menu);

        public void Process()
        {
            _menus.FirstOrDefault(m => m.Visible)?.ProcessControls();
            string frame = _menus.FirstOrDefault(m => m.Visible)?.Draw();
            if (frame != null && frame != _drawn) Console.Write(frame);
            _drawn = frame;
        }
    }

    public class ScaledText
    {
        public string Text { get; set; }
    }
}

namespace LemonUI.Menus
{
    public class NativeMenu
    {
        private readonly List<NativeItem> _items = new List<NativeItem>();
        private int _selected;
        private bool _visible;

        public NativeMenu(string title, string subtitle)
        {
            BannerText.Text = title;
            Name = subtitle;
        }

        public event EventHandler Closed;

        public ScaledText BannerText { get; } = new ScaledText();
        public string Name { get; set; }

        public bool Visible
        {
            get => _visible;
            set
            {
                bool closing = _visible && !value;
                _visible = value;
                if (closing) Closed?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Add(NativeItem item) => _items.Add(item);

        /// <summary>
        /// Activating the item returned here does nothing unless the caller subscribes to its
        /// Activated event, and the submenu stays hidden. In LemonUI, a submenu item opens its
        /// submenu and hides the parent menu when it is activated.
        /// </summary>
        public NativeSubmenuItem AddSubMenu(NativeMenu menu)
        {
            var item = new NativeSubmenuItem(menu.BannerText.Text, menu.Name);
            Add(item);
            return item;
        }

        public void Clear()
        {
            _items.Clear();
            _selected = 0;
        }

        internal void ProcessControls()
        {
            bool Pressed(Control control) => Function.Call<bool>(Hash.IS_DISABLED_CONTROL_JUST_PRESSED, 2, (int)control);
            if (_items.Count > 0 && Pressed(Control.FrontendDown)) _selected = (_selected + 1) % _items.Count;
            if (_items.Count > 0 && Pressed(Control.FrontendUp)) _selected = (_selected + _items.Count - 1) % _items.Count;
            if (_selected < _items.Count && Pressed(Control.FrontendAccept) && _items[_selected].Enabled) _items[_selected].Activate();
            if (Pressed(Control.FrontendCancel)) Visible = false;
        }

        internal string Draw()
        {
            var text = new StringBuilder("[menu] " + BannerText.Text + " | " + Name + Environment.NewLine);
            for (int i = 0; i < _items.Count; i++)
            {
                text.Append(i == _selected ? "  > " : "    ").Append(_items[i].Title)
                    .Append(_items[i].Enabled ? "" : " (disabled)").AppendLine(" - " + _items[i].Description);
            }
            return text.ToString();
        }
    }

    public class NativeItem
    {
        public NativeItem(string title, string description)
        {
            Title = title;
            Description = description;
        }

        public event EventHandler Activated;

        public string Title { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; } = true;

        internal void Activate() => Activated?.Invoke(this, EventArgs.Empty);
    }

    public class NativeSubmenuItem : NativeItem
    {
        internal NativeSubmenuItem(string title, string description) : base(title, description) { }
    }
}
