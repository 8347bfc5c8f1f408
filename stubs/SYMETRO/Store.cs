// Part of the stand-in for the SYMETRO host: the store that stands for one SYMETRO
// database, and the database object that answers stored procedures from it.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace SYMETRO.Entities
{
    // One store per SYMETRO database: the file <database>.xml in the folder named by the
    // environment variable SYMETRO_STORE (default: the folder SYMETROStore beside the program).
    // A try or test writes it. Format:
    // <store>
    //   <user login="admin" password="secret" person_id="7">      users who may log in
    //     <process name="CLPSubjectBrowser" access="readonly"/>   access: readonly | none (default full)
    //   </user>
    //   <procedure name="symetro.clp_pix_CLPSubjectBrowser_Browse">   answers for one stored procedure
    //     <result>                                               first result/error whose match lines all
    //       <match parameter="@ncyear" value="Y7"/>            equal the command's parameters is used
    //       <table name="subjects">                              one table per result table, in order
    //         <column name="subject_code_id" type="System.Int32"/>   optional typing (default string)
    //         <row subject_code_id="1" code="MA" title="Maths"/>
    //       </table>
    //       <relation name="subject_nc_years" parent="subjects" child="subject_nc_years" column="subject_code_id"/>
    //     </result>
    //     <error exception="DatabaseExceptionDeleteInUse">      throws a registered DatabaseException
    //       <match parameter="@subject_code_id" value="2"/>  (by class name, or id="ExceptionID")
    //       <parameter>Art</parameter><parameter>clp_subject</parameter>   its error parameters
    //     </error>
    //   </procedure>
    // </store>
    // A procedure with no matching answer gives an empty data set.
    // The host data tables (<table> children of <store>) and report definitions that 006's
    // readers, writers and reports use are described in Host006Data.cs.
    public sealed class Store
    {
        internal readonly XmlDocument Doc = new XmlDocument();
        internal readonly string Database;
        public static string Folder => Environment.GetEnvironmentVariable("SYMETRO_STORE") is string f && f != ""
            ? f : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SYMETROStore");

        internal Store(string database) { Database = database; Doc.Load(Path.Combine(Folder, database + ".xml")); }

        internal XmlElement User(string login) => Doc.DocumentElement.SelectNodes("user").Cast<XmlElement>()
            .FirstOrDefault(u => string.Equals(u.GetAttribute("login"), login, StringComparison.OrdinalIgnoreCase));

        /// <summary>The first answer (result or error) for the command.</summary>
        internal XmlElement Answer(IDbCommand c)
        {
            var proc = Doc.DocumentElement.SelectNodes("procedure").Cast<XmlElement>().FirstOrDefault(p => p.GetAttribute("name") == c.CommandText);
            return proc?.ChildNodes.OfType<XmlElement>().FirstOrDefault(a => a.SelectNodes("match").Cast<XmlElement>().All(m =>
                c.Parameters.Contains(m.GetAttribute("parameter")) && Text(((IDataParameter)c.Parameters[m.GetAttribute("parameter")]).Value) == m.GetAttribute("value")));
        }

        internal static string Text(object v) => v == null || v is DBNull ? "" : v is bool b ? (b ? "true" : "false") : Convert.ToString(v, CultureInfo.InvariantCulture);

        internal static DataSet Tables(XmlElement result)
        {
            var ds = new DataSet("result") { Locale = CultureInfo.InvariantCulture };
            if (result == null) return ds;
            foreach (XmlElement t in result.SelectNodes("table"))
            {
                var table = ds.Tables.Add(t.GetAttribute("name") is string n && n != "" ? n : "Table" + ds.Tables.Count);
                foreach (XmlElement col in t.SelectNodes("column"))
                    table.Columns.Add(col.GetAttribute("name"), Type.GetType(col.GetAttribute("type")) ?? typeof(string));
                foreach (XmlElement r in t.SelectNodes("row"))
                {
                    foreach (XmlAttribute a in r.Attributes) if (!table.Columns.Contains(a.Name)) table.Columns.Add(a.Name, typeof(string));
                    var row = table.NewRow();
                    foreach (XmlAttribute a in r.Attributes)
                        row[a.Name] = Convert.ChangeType(a.Value, table.Columns[a.Name].DataType, CultureInfo.InvariantCulture);
                    table.Rows.Add(row);
                }
            }
            foreach (XmlElement rel in result.SelectNodes("relation"))
            {
                string col = rel.GetAttribute("column");
                ds.Relations.Add(rel.GetAttribute("name"), ds.Tables[rel.GetAttribute("parent")].Columns[col], ds.Tables[rel.GetAttribute("child")].Columns[col], false);
            }
            return ds;
        }
    }

    /// <summary>One executed command as the log keeps it.</summary>
    public sealed class ExecutedCommand
    {
        public string CommandText;
        public Dictionary<string, object> Parameters = new Dictionary<string, object>();
        /// <summary>Set when the command ran in a transaction that was not committed.</summary>
        public bool RolledBack;
        public override string ToString() => CommandText + "(" + string.Join(", ", Parameters.Select(p => p.Key + "=" + Store.Text(p.Value))) + ")" + (RolledBack ? " rolled back" : "");
    }

    /// <summary>The current SYMETRO database: answers stored procedures by name from the store.</summary>
    public sealed class Database
    {
        internal readonly Store Store;
        /// <summary>Every command run, in order, with its parameters.</summary>
        public readonly List<ExecutedCommand> Executed = new List<ExecutedCommand>();
        internal Database(Store store) { Store = store; }

        public string WildcardAny => "%";
        public string WildcardSingle => "_";

        public DataTable RetrieveDataTable(IDbCommand command)
        {
            var ds = RetrieveDataSet(command);
            return ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
        }
        public DataSet RetrieveDataSet(IDbCommand command) => Run(command);
        public DataSet RetrieveDataSet(IDbCommand command, bool flag) => Run(command);
        public void ExecuteNoResult(IDbCommand command) => Run(command);

        DataSet Run(IDbCommand c)
        {
            var log = new ExecutedCommand { CommandText = c.CommandText };
            foreach (IDataParameter p in c.Parameters) log.Parameters[p.ParameterName] = p.Value;
            Executed.Add(log);
            var answer = Store.Answer(c);
            if (answer != null && answer.Name == "error") throw Error(answer);
            return Store.Tables(answer);
        }

        static Exception Error(XmlElement e)
        {
            string name = e.GetAttribute("exception"), id = e.GetAttribute("id");
            string[] args = e.SelectNodes("parameter").Cast<XmlNode>().Select(n => n.InnerText).ToArray();
            foreach (Type t in DatabaseException.RegisteredDatabaseExceptions)
            {
                object eid = t.GetField("ExceptionID", BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
                if (name != "" ? t.Name == name || t.FullName == name : id != "" && Store.Text(eid) == id)
                {
                    var ctor = t.GetConstructor(new[] { typeof(string[]) });
                    return (Exception)(ctor != null ? ctor.Invoke(new object[] { args }) : Activator.CreateInstance(t, true));
                }
            }
            return new DatabaseException("Unregistered database error " + name + id + ": " + string.Join(", ", args));
        }
    }

    /// <summary>An error raised by the database; the types in RegisteredDatabaseExceptions are thrown as themselves.</summary>
    public class DatabaseException : Exception
    {
        protected DatabaseException() { }
        internal DatabaseException(string message) : base(message) { }
        public static System.Collections.ArrayList RegisteredDatabaseExceptions = new System.Collections.ArrayList();
    }

    /// <summary>The logged-in user.</summary>
    public class CurrentUserInfo
    {
        internal CurrentUserInfo(int personID, string login) { PersonID = personID; Login = login; }
        public int PersonID { get; }
        public string Login { get; }
    }

    /// <summary>The host's session: login, current database and user, user wildcards.</summary>
    public static class Cache
    {
        public static string WildcardAny => "*";
        public static string WildcardSingle => "?";
        public static Database CurrentDatabase { get; private set; }
        /// <summary>The earliest date the database holds.</summary>
        public static DateTime DBMinDate => new DateTime(1900, 1, 1);
        public static CurrentUserInfo CurrentUser { get; private set; }
        static XmlElement user;

        /// <summary>
        /// Logs in to the store of <paramref name="database"/> (the server is not used: the store
        /// stands for it). False when the store is missing or the user or password is wrong.
        /// </summary>
        public static bool Login(string server, string database, string user, string password)
        {
            Store store;
            try { store = new Store(database); } catch (Exception e) when (e is IOException || e is XmlException || e is UnauthorizedAccessException) { return false; }
            var u = store.User(user);
            if (u == null || u.GetAttribute("password") != (password ?? "")) return false;
            int.TryParse(u.GetAttribute("person_id"), out int pid);
            CurrentDatabase = new Database(store);
            CurrentUser = new CurrentUserInfo(pid, u.GetAttribute("login"));
            Cache.user = u;
            CLPCache.Reset();
            return true;
        }

        /// <summary>Ends the session: no database and no user until the next login.</summary>
        public static void Logout() { CurrentDatabase = null; CurrentUser = null; user = null; }

        static string Access(string process) => (user?.SelectSingleNode("process[@name='" + process + "']") as XmlElement)?.GetAttribute("access");
        public static bool ProcessAvailable(string process) => user != null && Access(process) != "none";
        public static bool ProcessReadOnly(string process) => user == null || Access(process) == "readonly" || Access(process) == "none";
        public static string UserInterfaceLabel(string text) => text;
    }
}
