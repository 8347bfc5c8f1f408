// Part of the stand-in for the SYMETRO host: value holders, the entity and
// collection bases, validation, save-XML parameters and documents.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace SYMETRO.Entities
{
    public interface IIDEntity { int ID { get; set; } }
    public enum InformationDomainEnum { None }

    /// <summary>A value holder: current and previous (last saved) value, null state, read-only flag, length limits.</summary>
    public abstract class EntityAttribute
    {
        internal object v, p;
        internal Type T = typeof(object);
        internal int Min, Max = int.MaxValue;
        internal bool Required;
        public bool IsNull { get => v == null; set { if (value) v = null; else if (v == null) v = T.IsValueType ? Activator.CreateInstance(T) : T == typeof(string) ? "" : null; } }
        public bool ReadOnly { get; set; }
        public bool Valid() => !(Required && v == null) && !(v is string s && (s.Length < Min || s.Length > Max));
        public bool Changed() => !Equals(v, p);
        internal void Clear() => p = v;
        internal void Undo() => v = p;
        /// <summary>Sets the value from a data row field, converting to the holder's type.</summary>
        internal void Load(object o)
        {
            if (o == null || o is DBNull) v = null;
            else if (T == typeof(bool) && o is string s) v = s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
            else if (T == typeof(object) || T.IsInstanceOfType(o)) v = o;
            else v = Convert.ChangeType(o, Nullable.GetUnderlyingType(T) ?? T, CultureInfo.InvariantCulture);
        }
        internal X Get<X>(object o) => o == null ? default(X) : (X)o;
        /// <summary>The value as text (empty when null).</summary>
        public override string ToString() => Store.Text(v);
    }
    public class IntegerAttribute : EntityAttribute
    {
        public IntegerAttribute() { T = typeof(int); }
        public int Value { get => Get<int>(v); set => v = value; }
        public int PreviousValue => Get<int>(p);
    }
    public class StringAttribute : EntityAttribute
    {
        /// <param name="flag">true: a value is required.</param>
        public StringAttribute(bool flag) { T = typeof(string); Required = flag; }
        public StringAttribute(int minLength, int maxLength) { T = typeof(string); Min = minLength; Max = maxLength; Required = minLength > 0; }
        public string Value { get => (string)v; set => v = value; }
        public string PreviousValue => (string)p;
        public int MaxLength => Max;
    }
    public class BoolAttribute : EntityAttribute
    {
        public BoolAttribute(InformationDomainEnum domain) { T = typeof(bool); }
        public bool Value { get => Get<bool>(v); internal set => v = value; }
    }
    internal sealed class ValueAttribute : EntityAttribute { internal ValueAttribute(Type t) { T = t; } }

    public static class SqlBinding
    {
        /// <summary>Sets the holder from the row's column and marks it unchanged.</summary>
        public static void BindAttribute(DataRow row, string column, EntityAttribute attribute)
        { attribute.Load(row.Table.Columns.Contains(column) ? row[column] : null); attribute.Clear(); }
    }

    public class ValidationError
    {
        public readonly string Message;
        internal readonly string Property;
        public ValidationError(string message, string property) { Message = message; Property = property; }
        public ValidationError(string message, string property, object extra) : this(message, property) { }
        public override string ToString() => Message;
    }
    public class ValidationErrors : IEnumerable
    {
        readonly List<ValidationError> l = new List<ValidationError>();
        public ValidationErrors() { }
        public void Add(ValidationError error) => l.Add(error);
        public void Add(ValidationErrors errors) => l.AddRange(errors.l);
        public void Clear() => l.Clear();
        public int Count => l.Count;
        public IEnumerator GetEnumerator() => l.GetEnumerator();
    }

    /// <summary>
    /// Base of the entities: value holders by column name, filled from a data row whose columns
    /// carry the same names (snake_case, e.g. subject_code_id, code, title, active).
    /// </summary>
    public abstract class Entity : IIDEntity
    {
        internal DataRow Row;
        // An entity's own ID property answers reads; a set through IIDEntity writes the ID column.
        int IIDEntity.ID { get => IdCol == null ? 0 : G<int>(IdCol); set { if (IdCol != null) P(IdCol, value); } }
        internal readonly Dictionary<string, EntityAttribute> At = new Dictionary<string, EntityAttribute>(StringComparer.OrdinalIgnoreCase);
        internal string[] Needed = new string[0];
        readonly ValidationErrors errors = new ValidationErrors();
        internal Entity() { }
        internal Entity(DataRow row) { Row = row; }
        internal Entity(DataSet ds) { if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0) Row = ds.Tables[0].Rows[0]; }

        internal EntityAttribute A(string c, Type t)
        {
            if (!At.TryGetValue(c, out var a))
            {
                At[c] = a = t == typeof(int) ? new IntegerAttribute() : t == typeof(string) ? new StringAttribute(Needed.Contains(c))
                    : t == typeof(bool) ? new BoolAttribute(0) : (EntityAttribute)new ValueAttribute(t);
                if (Row != null && Row.Table.Columns.Contains(c)) { a.Load(Row[c]); a.Clear(); }
            }
            return a;
        }
        internal IntegerAttribute I(string c) => (IntegerAttribute)A(c, typeof(int));
        internal StringAttribute S(string c) => (StringAttribute)A(c, typeof(string));
        internal BoolAttribute B(string c) => (BoolAttribute)A(c, typeof(bool));
        internal EntityAttribute X(string c) => A(c, typeof(object));
        internal V G<V>(string c) => A(c, typeof(V)).Get<V>(A(c, typeof(V)).v);
        internal void P<V>(string c, V value) => A(c, typeof(V)).v = value;
        internal object Val(string c) => At.TryGetValue(c, out var a) ? a.v : Row != null && Row.Table.Columns.Contains(c) ? Row[c] : null;
        internal string Cd => G<string>("code");
        internal virtual string IdCol => null;
        internal virtual XmlElement Export(XmlDocument d) => null;
        internal int Order { get => G<int>("display_order"); set => P("display_order", value); }

        /// <summary>Child entities that are checked, cleared and undone with this one.</summary>
        internal virtual IEnumerable<Entity> Parts => Enumerable.Empty<Entity>();
        public ValidationErrors ValidationErrors => errors;
        public bool Valid()
        {
            errors.Clear();
            foreach (var kv in At) if (!kv.Value.Valid()) errors.Add(new ValidationError(kv.Key + " is not valid", kv.Key));
            foreach (var e in Parts) if (!e.Valid()) errors.Add(e.errors);
            return errors.Count == 0;
        }
        public bool Changed() => At.Values.Any(a => a.Changed()) || Parts.Any(e => e.Changed());
        public void ClearChangeFlags() { foreach (var a in At.Values) a.Clear(); foreach (var e in Parts) e.ClearChangeFlags(); }
        public void UndoChanges() { foreach (var a in At.Values) a.Undo(); foreach (var e in Parts) e.UndoChanges(); }
        /// <summary>Copies the values of another entity of the same kind.</summary>
        internal void Copy(Entity o)
        {
            if (o.Row != null) foreach (DataColumn c in o.Row.Table.Columns) if (!o.At.ContainsKey(c.ColumnName) && At.TryGetValue(c.ColumnName, out var m)) { m.Load(o.Row[c]); m.Clear(); }
            foreach (var kv in o.At) { var a = A(kv.Key, kv.Value.T); a.v = kv.Value.v; a.p = kv.Value.p; } Row = o.Row; }
        internal XmlElement ToXml(XmlDocument d, string tag, params string[] cols)
        {
            var e = d.CreateElement(tag);
            foreach (var c in cols) if (Val(c) != null && !(Val(c) is DBNull)) e.SetAttribute(c, Store.Text(Val(c)));
            return e;
        }
    }

    /// <summary>Base of the entity lists.</summary>
    public abstract class EntityList<T> : IEnumerable where T : Entity
    {
        internal readonly List<T> L = new List<T>();
        public IEnumerator GetEnumerator() => L.GetEnumerator();
        internal void Put(T item, int id, Func<T, int> key) { int i = L.FindIndex(x => key(x) == id); if (i < 0) L.Add(item); else L[i] = item; }
        internal T ByCode(string code) => L.FirstOrDefault(x => string.Equals(x.Cd, code, StringComparison.OrdinalIgnoreCase));
        internal void Fill(DataTable t, Func<DataRow, T> make) { if (t != null) foreach (DataRow r in t.Rows) L.Add(make(r)); }
        internal void Fill(XmlElement root, Func<DataRow, T> make) => Fill(Xml.Table(root), make);
        internal int Next => L.Count == 0 ? 1 : L.Max(x => x.Order) + 1;
        internal void SortOrder() => L.Sort((a, b) => a.Order.CompareTo(b.Order));
        internal string OrderXml(string idColumn) => Xml.Rows(L, idColumn, "display_order");
    }

    /// <summary>Rows of values sent to a procedure as one XML parameter: &lt;rows&gt;&lt;row column="value" .../&gt;&lt;/rows&gt;.</summary>
    public class DatabaseXMLParameter
    {
        internal readonly List<Func<string, object>> Rows = new List<Func<string, object>>();
        public DatabaseXMLParameter() { }
        internal void Add(Entity e) => Rows.Add(e.Val);
        internal void Add(params object[] pairs) => Rows.Add(c => { for (int i = 0; i < pairs.Length; i += 2) if ((string)pairs[i] == c) return pairs[i + 1]; return null; });
        public string XMLContent(string[] columnNames)
        {
            var d = new XmlDocument();
            var root = d.AppendChild(d.CreateElement("rows"));
            foreach (var r in Rows)
            {
                var e = (XmlElement)root.AppendChild(d.CreateElement("row"));
                foreach (var c in columnNames) if (r(c) is object o && !(o is DBNull)) e.SetAttribute(c, Store.Text(o));
            }
            return d.OuterXml;
        }
    }

    internal static class Xml
    {
        internal static string Rows(IEnumerable<Entity> items, params string[] cols)
        { var p = new DatabaseXMLParameter(); foreach (var e in items) p.Add(e); return p.XMLContent(cols); }
        /// <summary>Reads the child elements (those named name, if given) of an exported list as rows (attributes are columns).</summary>
        internal static DataTable Table(XmlElement root, string name = null)
        {
            var t = new DataTable();
            if (root != null)
                foreach (XmlElement e in root.ChildNodes.OfType<XmlElement>().Where(x => name == null || x.LocalName == name))
                {
                    foreach (XmlAttribute a in e.Attributes) if (!t.Columns.Contains(a.Name)) t.Columns.Add(a.Name);
                    var r = t.NewRow();
                    foreach (XmlAttribute a in e.Attributes) r[a.Name] = a.Value;
                    t.Rows.Add(r);
                }
            return t;
        }
        internal static DataRow Row1(XmlElement e) { var w = e.OwnerDocument.CreateElement("w"); w.AppendChild(e.CloneNode(false)); return Table(w).Rows[0]; }
        internal static DataRow[] Kids(DataRow r, DataRelation rel) => r == null || rel == null || rel.ParentTable != r.Table ? new DataRow[0] : r.GetChildRows(rel);
    }

    // ---------- documents ----------
    public interface IDocumentLinkedEntity { Document CreateNewDocument(); }
    public class Document : Entity
    {
        internal Document() { }
        internal Document(DataRow r) : base(r) { }
        public int ID => G<int>("document_id");
        public EntityAttribute AttachmentNameAttribute => S("attachment_name");
        public string AttachmentName => G<string>("attachment_name");
        public string Summary { get => G<string>("summary"); set => P("summary", value); }
        public string Note { get => G<string>("note"); set => P("note", value); }
        internal static readonly string[] Cols = { "document_id", "document_type_id", "attachment_name", "summary", "note" };
    }
    public class Documents : EntityList<Document>
    {
        public Documents() { }
        internal Documents(DataTable t) { Fill(t, r => new Document(r)); }
        public void AddRange(Documents documents) => L.AddRange(documents.L);
        public void Add(Document document) => L.Add(document);
        public void Clear() => L.Clear();
        public int Count => L.Count;
        public string GetSaveXMLContent() => Xml.Rows(L, Document.Cols);
    }
    public class DocumentBinarys
    {
        readonly Dictionary<int, byte[]> d = new Dictionary<int, byte[]>();
        public DocumentBinarys() { }
        public byte[] this[int id] => d.TryGetValue(id, out var b) ? b : null;
        public void Add(int id, byte[] data) => d[id] = data;
    }
    public class DocumentType : Entity
    {
        internal DocumentType(DataRow r) : base(r) { }
        public string Code => Cd;
        public string Description => G<string>("description");
        public IntegerAttribute IDAttribute => I("document_type_id");
    }
    public class DocumentTypes : EntityList<DocumentType>
    {
        public DocumentTypes() { }
        internal DocumentTypes(DataTable t) { Fill(t, r => new DocumentType(r)); }
    }
    public class DocumentTypePair
    {
        public DocumentTypePair(DocumentType imported, DocumentType existing) { ImportedDocumentType = imported; Existing = existing; }
        public DocumentType ImportedDocumentType { get; }
        internal DocumentType Existing;
    }
    /// <summary>Document types known to the current session (from the CLP cache's document_types table).</summary>
    public static class DocManagementCache { public static void Populate() => LookupCache.Populate(); }
    /// <summary>The document servers: binaries kept by attachment name for the session.</summary>
    public class DocumentServers
    {
        internal static readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        public DocumentServers() { }
        public bool Ping() => Cache.CurrentDatabase != null;
        public bool UploadExplicit(string name, byte[] data) { if (!Ping() || name == null) return false; Files[name] = data; return true; }
        public byte[] Download(string name) => name != null && Files.TryGetValue(name, out var b) ? b : null;
    }
    public static class DocumentManagement
    {
        /// <summary>True when every document has an attachment held by the document servers.</summary>
        public static bool UploadDocuments(Documents documents) =>
            new DocumentServers().Ping() && documents.L.All(d => d.AttachmentName == null || DocumentServers.Files.ContainsKey(d.AttachmentName));
    }
}
