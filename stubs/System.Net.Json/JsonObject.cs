// Stand-in for System.Net.Json's value types: a JSON value with the name it has inside an object.
using System.Globalization;
using System.Text;
using Newtonsoft.Json;

namespace System.Net.Json
{
    public abstract class JsonObject
    {
        protected JsonObject(string name) { Name = name; }

        public string Name { get; }

        public abstract object GetValue();

        internal abstract void WriteValue(StringBuilder sb);

        // A named value is written as "name":value, an unnamed one as its value alone.
        internal void Write(StringBuilder sb, bool named)
        {
            if (named) sb.Append(JsonConvert.ToString(Name ?? "")).Append(':');
            WriteValue(sb);
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            Write(sb, Name != null);
            return sb.ToString();
        }
    }

    public class JsonStringValue : JsonObject
    {
        private readonly string value;
        public JsonStringValue(string name, string value) : base(name) { this.value = value; }
        public override object GetValue() => value;
        internal override void WriteValue(StringBuilder sb) => sb.Append(value == null ? "null" : JsonConvert.ToString(value));
    }

    public class JsonNumericValue : JsonObject
    {
        private readonly double value;
        public JsonNumericValue(string name, double value) : base(name) { this.value = value; }
        public override object GetValue() => value;
        internal override void WriteValue(StringBuilder sb) => sb.Append(value.ToString("R", CultureInfo.InvariantCulture));
    }

    public class JsonBooleanValue : JsonObject
    {
        private readonly bool value;
        public JsonBooleanValue(string name, bool value) : base(name) { this.value = value; }
        public override object GetValue() => value;
        internal override void WriteValue(StringBuilder sb) => sb.Append(value ? "true" : "false");
    }

    public class JsonNullValue : JsonObject
    {
        public JsonNullValue(string name) : base(name) { }
        public override object GetValue() => null;
        internal override void WriteValue(StringBuilder sb) => sb.Append("null");
    }
}
