// Stand-in for the Ext.NET WebForms controls (a commercial library that no package registry serves),
// written for this product's four grid/test pages: event arguments, direct methods, messages, JSON and
// the tree nodes that ProcessList builds. The controls and their markup are in Controls.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ext.Net
{
    // A public page method that the page's script calls as App.direct.Name(arg, done) (see ResourceManager).
    [AttributeUsage(AttributeTargets.Method)]
    public class DirectMethodAttribute : Attribute
    {
    }

    public class ParameterCollection
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public string this[string name]
        {
            get { string v; return values.TryGetValue(name, out v) ? v : null; }
            internal set { values[name] = value; }
        }
    }

    public class DirectEventArgs : EventArgs
    {
        internal DirectEventArgs(ParameterCollection extraParams) { ExtraParams = extraParams; }

        public ParameterCollection ExtraParams { get; }
    }

    public class StoreReadDataEventArgs : EventArgs
    {
    }

    public static class JSON
    {
        public static T Deserialize<T>(string json) { return JsonConvert.DeserializeObject<T>(json); }
    }

    public static class X
    {
        public static MessageBox Msg { get { return new MessageBox(); } }

        // Runs the script in the browser: after the page has loaded, or, in a direct method, when its answer comes.
        public static void AddScript(string script) { ResourceManager.Scripts.Add(script); }
    }

    public class MessageBox
    {
        string script;

        public MessageBox Alert(string title, string msg) { return new MessageBox { script = "alert(" + Component.Q(title + "\n" + msg) + ")" }; }

        public MessageBox Notify(string title, string msg) { return new MessageBox { script = "Ext.notify(" + Component.Q(title) + ", " + Component.Q(msg) + ")" }; }

        public void Show() { X.AddScript(script); }
    }

    // Only used as (Icon)n: written to a node's JSON as the CSS class "icon-n".
    public enum Icon
    {
    }

    public enum ParameterMode
    {
        Value
    }

    // A custom attribute of a node; ParameterMode.Value writes it as a JSON string.
    public class ConfigItem
    {
        internal readonly string Name, Value;

        public ConfigItem(string name, string value, ParameterMode mode)
        {
            Name = name;
            Value = value;
        }
    }

    public class ConfigItemCollection : List<ConfigItem>
    {
    }

    public class Node
    {
        public string NodeID { get; set; }
        public string Text { get; set; }
        public bool? Checked { get; set; }
        public bool Expanded { get; set; }
        public bool Leaf { get; set; }
        public Icon Icon { get; set; }
        public ConfigItemCollection CustomAttributes { get; } = new ConfigItemCollection();
        public NodeCollection Children { get; } = new NodeCollection();

        internal JObject ToJObject()
        {
            JObject o = new JObject();
            if (!string.IsNullOrEmpty(NodeID)) o["id"] = NodeID;
            o["text"] = Text;
            if (Checked.HasValue) o["checked"] = Checked.Value;
            o["expanded"] = Expanded;
            o["leaf"] = Leaf;
            if (Icon != 0) o["iconCls"] = "icon-" + (int)Icon;
            foreach (ConfigItem c in CustomAttributes) o[c.Name] = c.Value;
            if (Children.Count > 0) o["children"] = Children.ToJArray();
            return o;
        }
    }

    // ToJson: [{"id", "text", "checked", "expanded", "leaf", "iconCls", custom attributes..., "children": [...]}]
    public class NodeCollection : List<Node>
    {
        public string ToJson() { return Store.Json(ToJArray()); }

        internal JArray ToJArray() { return new JArray(this.Select(n => n.ToJObject())); }
    }
}
