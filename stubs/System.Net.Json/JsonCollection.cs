// Stand-in for System.Net.Json's collections: JSON objects (named items) and arrays, kept in order.
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace System.Net.Json
{
    public abstract class JsonCollection : JsonObject, IEnumerable<JsonObject>
    {
        private readonly List<JsonObject> items;

        protected JsonCollection(string name, IEnumerable<JsonObject> copy) : base(name)
        {
            items = copy == null ? new List<JsonObject>() : new List<JsonObject>(copy);
        }

        public int Count => items.Count;
        public JsonObject this[int index] { get => items[index]; set => items[index] = value; }
        public void Add(JsonObject item) => items.Add(item);
        public void RemoveAt(int index) => items.RemoveAt(index);
        public void Clear() => items.Clear();
        public override object GetValue() => items;
        public IEnumerator<JsonObject> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal void WriteItems(StringBuilder sb, char open, char close, bool named)
        {
            sb.Append(open);
            for (int i = 0; i < items.Count; i++)
            {
                if (i > 0) sb.Append(',');
                items[i].Write(sb, named);
            }
            sb.Append(close);
        }
    }

    public class JsonObjectCollection : JsonCollection
    {
        public JsonObjectCollection() : base(null, null) { }
        public JsonObjectCollection(string name) : base(name, null) { }
        public JsonObjectCollection(string name, IEnumerable<JsonObject> items) : base(name, items) { }

        // The first item with that name, else null.
        public JsonObject this[string name]
        {
            get
            {
                foreach (var item in this)
                    if (item.Name == name) return item;
                return null;
            }
        }

        internal override void WriteValue(StringBuilder sb) => WriteItems(sb, '{', '}', true);
    }

    public class JsonArrayCollection : JsonCollection
    {
        public JsonArrayCollection() : base(null, null) { }
        public JsonArrayCollection(string name) : base(name, null) { }
        public JsonArrayCollection(string name, IEnumerable<JsonObject> items) : base(name, items) { }

        internal override void WriteValue(StringBuilder sb) => WriteItems(sb, '[', ']', false);
    }
}
