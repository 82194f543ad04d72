// Stand-in for the maker's framework: a boolean made of named parts (action Enabled / Visible / Checked and the
// like); it is true while every part is true.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Allalio.Bf.Client.Mvc
{
    public class MvcBoolList
    {
        private readonly Dictionary<object, bool> items = new Dictionary<object, bool>();
        private readonly bool emptyValue;

        public MvcBoolList() : this(true) { }
        public MvcBoolList(bool emptyValue) { this.emptyValue = emptyValue; }

        public event EventHandler Changed;

        public bool Value { get { return items.Count == 0 ? emptyValue : items.Values.All(v => v); } }

        /// <summary>The combined value of the parts (the same as Value).</summary>
        public bool ResultValue { get { return Value; } }

        public bool this[object key]
        {
            get { bool v; return items.TryGetValue(key ?? string.Empty, out v) ? v : emptyValue; }
            set { SetItemValue(key, value); }
        }

        public void SetItemValue(object key, bool value)
        {
            key = key ?? string.Empty;
            bool old;
            bool before = Value;
            if (items.TryGetValue(key, out old) && old == value) return;
            items[key] = value;
            if (before != Value && Changed != null) Changed(this, EventArgs.Empty);
        }

        public void SetItemValue<TKey>(TKey key, bool value) { SetItemValue((object)key, value); }

        public void RemoveItem(object key)
        {
            bool before = Value;
            if (items.Remove(key ?? string.Empty) && before != Value && Changed != null) Changed(this, EventArgs.Empty);
        }

        public static implicit operator bool(MvcBoolList list) { return list != null && list.Value; }

        public override string ToString() { return Value.ToString(); }
    }
}
