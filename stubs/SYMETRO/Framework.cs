// Part of the stand-in for the SYMETRO host: the process framework that 003 derives
// from. Own code, written from the callers in this repository.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using SYMETRO.Entities;

// Namespaces 003 names in using lines; an empty namespace leaves no trace in an assembly, so each
// holds one internal marker type.
namespace DatabaseCommandCreator { internal static class Marker { } }
namespace BaseInterfaces { internal static class Marker { } }
namespace CacheModelListener { internal static class Marker { } }

namespace SYMETRO
{
    /// <summary>Marks what the host publishes to third parties; the stand-in only keeps the mark.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ThirdPartyPublicationAttribute : Attribute
    {
        public enum enumType { ALL, CurriculumPlanning, ExecutableWithoutDataAccess, Forbidden, Never, NotPublished, Permitted, Public, PublicClass, Publish, Published, ThirdParty }
        internal readonly enumType Type;
        public ThirdPartyPublicationAttribute(enumType type) { Type = type; }
    }

    /// <summary>Builds database commands from the stored procedure named on the calling method.</summary>
    public abstract class DatabaseCommandCreator
    {
        [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
        public sealed class DatabaseCommandAttribute : Attribute
        {
            internal readonly string CommandText;
            public DatabaseCommandAttribute(string commandText) { CommandText = commandText; }
            /// <summary>Tells apart several commands on one method.</summary>
            public string ID { get; set; }
        }

        // The caller must not be inlined (the callers mark themselves NoInlining): frame 2 is the
        // process method that carries the attribute.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static IDbCommand fromCaller(Type type, string id)
        {
            MethodBase m = new StackFrame(2, false).GetMethod();
            var found = Find(m, id);
            if (found == null && type != null)
                foreach (var mi in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance))
                    if ((found = Find(mi, id)) != null) break;
            if (found == null) throw new InvalidOperationException("No DatabaseCommand attribute on " + m.DeclaringType + "." + m.Name);
            return new SqlCommand(found.CommandText) { CommandType = CommandType.StoredProcedure };
        }
        static DatabaseCommandAttribute Find(MethodBase m, string id) =>
            m.GetCustomAttributes(typeof(DatabaseCommandAttribute), false).Cast<DatabaseCommandAttribute>()
             .FirstOrDefault(a => id == null || a.ID == id);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected static IDbCommand createDatabaseCommandFromAttribute(Type type) => fromCaller(type, null);
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected IDbCommand createDatabaseCommandFromAttribute() => fromCaller(GetType(), null);
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected IDbCommand createDatabaseCommandFromAttribute(string id) => fromCaller(GetType(), id);

        /// <summary>Adds a parameter; an attribute holder gives its value (DBNull when null), an entity its ID.</summary>
        protected static void addCommandParameter(IDbCommand command, string name, object value)
        {
            if (value is EntityAttribute a) value = a.v;
            if (value is IIDEntity e) value = e.ID;
            IDbDataParameter p = command.CreateParameter();
            p.ParameterName = name;
            p.Value = value ?? DBNull.Value;
            command.Parameters.Add(p);
        }
    }

    /// <summary>Base of the host's processes.</summary>
    public abstract class AbstractProcess : DatabaseCommandCreator
    {
        protected AbstractProcess() { }
        /// <summary>True when the logged-in user may only read through this process (the store says so).</summary>
        public bool ReadOnly => Cache.ProcessReadOnly(GetType().Name);
        /// <summary>Turns the user's wildcards into the database's SQL ones.</summary>
        protected string ReplaceWildcards(string value) => value?.Replace(Cache.WildcardAny, Cache.CurrentDatabase.WildcardAny)
                                                                 .Replace(Cache.WildcardSingle, Cache.CurrentDatabase.WildcardSingle);
        public void Dispose() { }
    }

    /// <summary>A unit of work over the current database; uncommitted work is marked rolled back in the command log.</summary>
    public sealed class DatabaseTransaction : IDisposable
    {
        readonly int start = Cache.CurrentDatabase.Executed.Count;
        bool done;
        public DatabaseTransaction() { }
        public void Commit() => done = true;
        public void Dispose()
        {
            if (done) return;
            done = true;
            var log = Cache.CurrentDatabase.Executed;
            for (int i = start; i < log.Count; i++) log[i].RolledBack = true;
        }
    }

    /// <summary>The general lookups; the stand-in holds none beyond the CLP cache, so filling checks the login only.</summary>
    public static class LookupCache
    {
        public static void Populate() { if (Cache.CurrentDatabase == null) throw new InvalidOperationException("Not logged in to SYMETRO"); }
    }
}

namespace SYMETRO.Utilities
{
    /// <summary>A plain INI file: [section] lines and key=value lines; keys and sections ignore case.</summary>
    public class INIFile
    {
        readonly string file;
        public INIFile(string fileName) { file = fileName; }

        public string Read(string section, string key)
        {
            string cur = null;
            if (File.Exists(file))
                foreach (var raw in File.ReadAllLines(file))
                {
                    string l = raw.Trim();
                    if (l.StartsWith("[") && l.EndsWith("]")) cur = l.Substring(1, l.Length - 2).Trim();
                    else if (l.Contains("=") && !l.StartsWith(";") && string.Equals(cur, section, StringComparison.OrdinalIgnoreCase)
                             && string.Equals(l.Substring(0, l.IndexOf('=')).Trim(), key, StringComparison.OrdinalIgnoreCase))
                        return l.Substring(l.IndexOf('=') + 1).Trim();
                }
            return string.Empty;
        }

        public void Write(string section, string key, string value)
        {
            var lines = File.Exists(file) ? File.ReadAllLines(file).ToList() : new List<string>();
            int sec = lines.FindIndex(l => string.Equals(l.Trim(), "[" + section + "]", StringComparison.OrdinalIgnoreCase));
            if (sec < 0) { lines.Add("[" + section + "]"); sec = lines.Count - 1; }
            int end = sec + 1;
            while (end < lines.Count && !lines[end].Trim().StartsWith("[")) end++;
            int at = lines.FindIndex(sec + 1, end - sec - 1, l => l.Contains("=")
                && string.Equals(l.Substring(0, l.IndexOf('=')).Trim(), key, StringComparison.OrdinalIgnoreCase));
            if (at >= 0) lines[at] = key + "=" + value; else lines.Insert(end, key + "=" + value);
            string dir = Path.GetDirectoryName(Path.GetFullPath(file));
            Directory.CreateDirectory(dir);
            File.WriteAllLines(file, lines);
        }
    }
}
