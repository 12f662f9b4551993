// A small working replacement for the LemonUI menu library (LemonUI.SHVDN3), which can't be had here:
// only the members that NavAi's Menu calls. Keys come from the game's Game.IsKeyPressed, and the open
// menu is shown as text on the console.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GTA;
using LemonUI.Menus;

namespace LemonUI
{
    public class ObjectPool
    {
        private readonly List<NativeMenu> menus = new List<NativeMenu>();

        public void Add(NativeMenu menu) => menus.Add(menu);

        /// <summary>Does the work of the visible menus; runs every frame.</summary>
        public void Process()
        {
            foreach (NativeMenu menu in menus)
            {
                if (menu.Visible)
                    menu.Process();
            }
        }
    }
}

namespace LemonUI.Menus
{
    public abstract class NativeItem
    {
        protected NativeItem(string title)
        {
            Title = title;
        }

        public string Title { get; }
    }

    public class NativeCheckboxItem : NativeItem
    {
        public NativeCheckboxItem(string title, bool check) : base(title)
        {
            Checked = check;
        }

        public bool Checked { get; set; }
        public event EventHandler CheckboxChanged;

        internal void Toggle()
        {
            Checked = !Checked;
            CheckboxChanged?.Invoke(this, EventArgs.Empty);
        }

        public override string ToString() => (Checked ? "[x] " : "[ ] ") + Title;
    }

    public class NativeSliderItem : NativeItem
    {
        public NativeSliderItem(string title, int maximum, int value) : base(title)
        {
            Maximum = maximum;
            Value = value;
        }

        public int Maximum { get; }
        public int Value { get; set; }
        public event EventHandler ValueChanged;

        /// <summary>Moves the value by a step, within 0 to the maximum.</summary>
        internal void Move(int step)
        {
            int value = Math.Max(0, Math.Min(Maximum, Value + step));
            if (value == Value)
                return;
            Value = value;
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        public override string ToString() => Title + " <" + Value + "/" + Maximum + ">";
    }

    public class NativeMenu
    {
        private readonly string title;
        private readonly string subtitle;
        private readonly List<NativeItem> items = new List<NativeItem>();
        private readonly HashSet<Keys> held = new HashSet<Keys>();
        private int selected;
        private bool visible;

        public NativeMenu(string title, string subtitle)
        {
            this.title = title;
            this.subtitle = subtitle;
        }

        public bool Visible
        {
            get => visible;
            set
            {
                bool opens = value && !visible;
                visible = value;
                if (opens)
                    Show();
            }
        }

        public void Add(NativeItem item) => items.Add(item);

        /// <summary>Up and Down select, Enter toggles a checkbox, Left and Right move a slider.</summary>
        internal void Process()
        {
            // Every key is read each frame, so that a step is taken once per press and not per frame held.
            int move = (Pressed(Keys.Down) ? 1 : 0) - (Pressed(Keys.Up) ? 1 : 0);
            int step = (Pressed(Keys.Right) ? 1 : 0) - (Pressed(Keys.Left) ? 1 : 0);
            bool enter = Pressed(Keys.Enter);
            if (items.Count == 0 || (move == 0 && step == 0 && !enter))
                return;

            selected = (selected + move + items.Count) % items.Count;
            if (enter && items[selected] is NativeCheckboxItem checkbox)
                checkbox.Toggle();
            if (items[selected] is NativeSliderItem slider)
                slider.Move(step);
            Show();
        }

        private bool Pressed(Keys key)
        {
            bool down = Game.IsKeyPressed(key);
            bool pressed = down && !held.Contains(key);
            if (down)
                held.Add(key);
            else
                held.Remove(key);
            return pressed;
        }

        private void Show()
        {
            Console.WriteLine(title + ": " + subtitle);
            for (int i = 0; i < items.Count; i++)
                Console.WriteLine((i == selected ? "> " : "  ") + items[i]);
        }
    }
}
