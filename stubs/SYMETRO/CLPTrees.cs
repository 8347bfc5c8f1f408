// Part of the stand-in for the SYMETRO host: programmes of study (headings,
// requirements) and teaching strategies (headings, learning objectives). Export XML, read back by
// the XmlElement constructors: <ProgrammeOfStudy code= label= subject= key_stage=> holding nested
// <PoSHeading code= label=> elements, which hold <PoSRequirement code= reference= label=/>;
// likewise <TeachingStrategy code= label= subject= type= nc_years="Y7 Y8"> / <StrategyHeading> /
// <LearningObjective code= label= key_objective=/>.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;

namespace SYMETRO.Entities
{
    /// <summary>A heading or item in a programme of study or teaching strategy.</summary>
    public abstract class CLPNode<S, H> : Entity where S : CLPNode<S, H> where H : Entity
    {
        internal CLPNode() { Needed = new[] { "code", "label" }; }
        internal CLPNode(DataRow r) : base(r) { Needed = new[] { "code", "label" }; }
        internal CLPNode(S source) : this() { Copy(source); Owner = source.Owner; }
        internal int Id => G<int>(IdCol);
        internal Entity Owner;
        internal H Head => G<H>("parent");
        public bool Active { get => G<bool>("active"); set => P("active", value); }
        public string Code => Cd;
        public int DisplayOrder { get => Order; set => Order = value; }
        public CLPStatusEnum Status { get => G<CLPStatusEnum>("status"); set => P("status", value); }
        public EntityAttribute ParentHeadingAttribute => A("parent", typeof(H));
        public EntityAttribute CodeAttribute => S("code");
        public EntityAttribute LabelAttribute => S("label");
        /// <summary>True when both sit under a parent heading (or, at the top, an owner) of the same code.</summary>
        public bool SameParent(S other) => other != null && Equals(Head?.Cd, other.Head?.Cd) && Equals(Owner?.Cd, other.Owner?.Cd);
        internal XmlElement Export(XmlDocument d, string tag, IEnumerable<Entity> kids, params string[] cols)
        { var e = ToXml(d, tag, cols); foreach (var k in kids) e.AppendChild(k.Export(d)); return e; }
    }
    public abstract class CLPNodes<T> : EntityList<T> where T : Entity
    {
        internal abstract int Key(T x);
        public bool ExistsCode(string code) => ByCode(code) != null;
        public void Sort() => SortOrder();
        public string GetDisplayOrderSaveXMLContent() => Xml.Rows(L, L.FirstOrDefault()?.IdCol ?? "id", "display_order");
        public void Remove(T item) => L.Remove(item);
        public void Update(T item) => Put(item, Key(item), Key);
        public void Update(CLPNodes<T> items) { foreach (var i in items.L) Update(i); }
        public object ItemByCode(string code) => ByCode(code);
        internal IEnumerable<T> All(Func<T, IEnumerable<T>> kids) => L.SelectMany(x => new[] { x }.Concat(kids(x)));
    }

    public class CLPProgrammeOfStudy : Entity, IIDEntity
    {
        public const string ENTITY_NAME = "programme of study";
        public CLPProgrammeOfStudy() { Needed = new[] { "code", "label" }; }
        public CLPProgrammeOfStudy(DataRow row) : base(row) { Needed = new[] { "code", "label" }; }
        public int ID => G<int>("programme_of_study_id");
        public bool Active { get => G<bool>("active"); set => P("active", value); }
        public string Code => Cd;
        public string Label => G<string>("label");
        public CLPSubjectSummary Subject => CLPCache.Subjects?.ByID(G<int>("subject_code_id"));
        public CLPKeyStage KeyStage => CLPCache.KeyStages?.L.FirstOrDefault(k => k.KeyStageIDAttribute.Value == G<int>("key_stage_id"));
        public CLPPoSHeadings PoSHeadings { get; } = new CLPPoSHeadings();
        public string[] SubjectCodes => new[] { Subject?.Code ?? G<string>("subject") };
        public string[] KeyStageCodes => new[] { KeyStage?.Code ?? G<string>("key_stage") };
        public IntegerAttribute ProgrammeOfStudyIDAttribute => I("programme_of_study_id");
        public EntityAttribute CodeAttribute => S("code");
        public EntityAttribute LabelAttribute => S("label");
        internal IEnumerable<CLPPoSHeading> Heads => PoSHeadings.All(h => h.PoSHeadings.All(x => x.PoSHeadings.L));
        internal override IEnumerable<Entity> Parts => Heads.Cast<Entity>().Concat(Heads.SelectMany(h => h.PoSRequirements.L));
        public void CollectPoSHeadings(ArrayList list) => list.AddRange(Heads.ToList());
        public void CollectPoSRequirements(ArrayList list) => list.AddRange(Heads.SelectMany(h => h.PoSRequirements.L).ToList());
        public void BuildProgrammeOfStudySaveXML(DatabaseXMLParameter p) => p.Add(this);
        public void BuildPoSHeadingsSaveXML(DatabaseXMLParameter p) { foreach (var h in Heads) h.BuildPoSHeadingSaveXML(p); }
        public void BuildPoSRequirementsSaveXML(DatabaseXMLParameter p) { foreach (var r in Heads.SelectMany(h => h.PoSRequirements.L)) r.BuildPoSRequirementSaveXML(p); }
        public void BuildPoSRequirementsExportXML(XmlDocument document)
        {
            P("subject", SubjectCodes[0]); P("key_stage", KeyStageCodes[0]);
            var e = ToXml(document, "ProgrammeOfStudy", "code", "label", "subject", "key_stage");
            foreach (var h in PoSHeadings.L) e.AppendChild(h.Export(document));
            (document.DocumentElement ?? document.AppendChild(document.CreateElement("ProgrammesOfStudy"))).AppendChild(e);
            CLPXmlSchema.Lookup(document, Subject, "Subject", "code", "title"); CLPXmlSchema.Lookup(document, KeyStage, "KeyStage", "code", "description");
        }
        public static string[] GetSaveXMLColumnNames() => new[] { "programme_of_study_id", "code", "label", "subject_code_id", "key_stage_id", "active" };
        internal void Read(XmlElement e, CLPPoSHeading parent)
        {
            foreach (XmlElement h in e.SelectNodes("PoSHeading"))
            {
                var head = new CLPPoSHeading(Xml.Row1(h)) { ProgrammeOfStudy = this, ParentHeading = parent };
                (parent?.PoSHeadings ?? PoSHeadings).L.Add(head);
                foreach (XmlElement r in h.SelectNodes("PoSRequirement")) head.PoSRequirements.L.Add(new CLPPoSRequirement(Xml.Row1(r)) { ParentHeading = head });
                Read(h, head);
            }
        }
    }
    public class CLPProgrammeOfStudys : EntityList<CLPProgrammeOfStudy>
    {
        public CLPProgrammeOfStudys() { }
        public CLPProgrammeOfStudys(XmlElement root, CLPSubjectSummarys subjects, CLPKeyStages keyStages)
        {
            foreach (XmlElement e in root.SelectNodes("ProgrammeOfStudy"))
            { var p = new CLPProgrammeOfStudy(Xml.Row1(e)); p.Read(e, null); L.Add(p); }
        }
        public void Add(CLPProgrammeOfStudy item) => L.Add(item);
        public void Remove(CLPProgrammeOfStudy item) => L.Remove(item);
        public void Update(CLPProgrammeOfStudy item) => Put(item, item.ID, x => x.ID);
        public object ItemByCode(string code) => ByCode(code);
    }
    public class CLPPoSHeading : CLPNode<CLPPoSHeading, CLPPoSHeading>, IIDEntity
    {
        public const string ENTITY_NAME = "programme of study heading";
        public CLPPoSHeading() { }
        public CLPPoSHeading(DataRow row) : base(row) { }
        public CLPPoSHeading(CLPPoSHeading source) : base(source) { }
        internal override string IdCol => "pos_heading_id";
        public int ID => Id;
        public CLPProgrammeOfStudy ProgrammeOfStudy { get => (CLPProgrammeOfStudy)Owner; set => Owner = value; }
        public CLPPoSHeading ParentHeading { get => Head; set => P("parent", value); }
        public CLPPoSHeadings PoSHeadings { get; } = new CLPPoSHeadings();
        public CLPPoSRequirements PoSRequirements { get; } = new CLPPoSRequirements();
        public CLPProgrammeOfStudy RootProgrammeOfStudy => ProgrammeOfStudy ?? ParentHeading?.RootProgrammeOfStudy;
        public IntegerAttribute PoSHeadingIDAttribute => I(IdCol);
        public EntityAttribute ProgrammeOfStudyAttribute => I("programme_of_study_id");
        public void BuildPoSHeadingSaveXML(DatabaseXMLParameter p)
        { P("programme_of_study_id", RootProgrammeOfStudy?.ID ?? 0); P("parent_heading_id", ParentHeading?.ID); P("status_code", Status.ToString()); p.Add(this); }
        public static string[] GetSaveXMLColumnNames() => new[] { "pos_heading_id", "programme_of_study_id", "parent_heading_id", "code", "label", "display_order", "active", "status_code" };
        internal override XmlElement Export(XmlDocument d) => Export(d, "PoSHeading", PoSHeadings.L.Cast<Entity>().Concat(PoSRequirements.L), "code", "label");
    }
    public class CLPPoSHeadings : CLPNodes<CLPPoSHeading> { internal override int Key(CLPPoSHeading x) => x.ID; }
    public class CLPPoSRequirement : CLPNode<CLPPoSRequirement, CLPPoSHeading>, IIDEntity
    {
        public const string ENTITY_NAME = "programme of study requirement";
        public CLPPoSRequirement() { }
        public CLPPoSRequirement(DataRow row) : base(row) { }
        public CLPPoSRequirement(CLPPoSRequirement source) : base(source) { }
        internal override string IdCol => "pos_requirement_id";
        public int ID => Id;
        public CLPPoSHeading ParentHeading { get => Head; set => P("parent", value); }
        public CLPProgrammeOfStudy RootProgrammeOfStudy => ParentHeading?.RootProgrammeOfStudy;
        public int PoSRequirementID => Id;
        public IntegerAttribute PoSRequirementIDAttribute => I(IdCol);
        public EntityAttribute ReferenceAttribute => S("reference");
        public void BuildPoSRequirementSaveXML(DatabaseXMLParameter p) { P("pos_heading_id", ParentHeading?.ID); P("status_code", Status.ToString()); p.Add(this); }
        public static string[] GetSaveXMLColumnNames() => new[] { "pos_requirement_id", "pos_heading_id", "code", "reference", "label", "display_order", "active", "status_code" };
        internal override XmlElement Export(XmlDocument d) => Export(d, "PoSRequirement", new Entity[0], "code", "reference", "label");
    }
    public class CLPPoSRequirements : CLPNodes<CLPPoSRequirement> { internal override int Key(CLPPoSRequirement x) => x.ID; }

    public class CLPTeachingStrategy : Entity, IIDEntity
    {
        public const string ENTITY_NAME = "teaching strategy";
        public CLPTeachingStrategy() { Needed = new[] { "code", "label" }; }
        /// <summary>From a data set: table 0 the strategy, table 1 (if any) its nc_year_id rows.</summary>
        public CLPTeachingStrategy(DataSet ds) : base(ds) { Needed = new[] { "code", "label" }; if (ds.Tables.Count > 1) foreach (DataRow r in ds.Tables[1].Rows) if (CLPCache.NCYears?.L.FirstOrDefault(y => Store.Text(y.NCYearIDAttribute.Value) == Store.Text(r["nc_year_id"])) is CLPNCYear y) NCYears.Add(y); }
        internal CLPTeachingStrategy(DataRow r, DataRelation ncYears) : base(r) { NCYears = new CLPNCYears(r, ncYears); }
        public int ID => G<int>("teaching_strategy_id");
        public bool Active { get => G<bool>("active"); set => P("active", value); }
        public string Code => Cd;
        public string Label => G<string>("label");
        public CLPSubjectSummary Subject => CLPCache.Subjects?.ByID(G<int>("subject_code_id"));
        public CLPNCYears NCYears { get; private set; } = new CLPNCYears();
        public CLPStrategyHeadings StrategyHeadings { get; } = new CLPStrategyHeadings();
        public string[] SubjectCodes => new[] { Subject?.Code ?? G<string>("subject") };
        public string[] NCYearCodes => NCYears.Count > 0 ? NCYears.L.Select(y => y.Code).ToArray() : (G<string>("nc_years") ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        public string[] TeachingStrategyTypeCodes => new[] { CLPCache.TeachingStrategyTypes?.L.FirstOrDefault(t => t.TeachingStrategyTypeIDAttribute.Value == G<int>("teaching_strategy_type_id"))?.Code ?? G<string>("type") };
        public IntegerAttribute TeachingStrategyIDAttribute => I("teaching_strategy_id");
        public EntityAttribute TeachingStrategyTypeAttribute => I("teaching_strategy_type_id");
        public EntityAttribute SubjectAttribute => I("subject_code_id");
        public EntityAttribute CodeAttribute => S("code");
        public EntityAttribute LabelAttribute => S("label");
        internal IEnumerable<CLPStrategyHeading> Heads => StrategyHeadings.All(h => h.StrategyHeadings.All(x => x.StrategyHeadings.L));
        internal IEnumerable<CLPLearningObjective> LOs => Heads.SelectMany(h => h.LearningObjectives.L);
        internal override IEnumerable<Entity> Parts => Heads.Cast<Entity>().Concat(LOs);
        public void CollectStrategyHeadings(ArrayList list) => list.AddRange(Heads.ToList());
        public void CollectLearningObjectives(ArrayList list) => list.AddRange(LOs.ToList());
        public void BuildTeachingStrategySaveXML(DatabaseXMLParameter p) => p.Add(this);
        public void BuildTeachingStrategyNCYearsSaveXML(DatabaseXMLParameter p) { foreach (var y in NCYears.L) p.Add("teaching_strategy_id", ID, "nc_year_id", y.NCYearIDAttribute.Value); }
        public void BuildStrategyHeadingsSaveXML(DatabaseXMLParameter p) { foreach (var h in Heads) h.BuildStrategyHeadingSaveXML(p); }
        public void BuildLearningObjectivesSaveXML(DatabaseXMLParameter p) { foreach (var o in LOs) o.BuildLearningObjectiveSaveXML(p); }
        public void BuildLearningObjectivesExportXML(XmlDocument document)
        {
            P("subject", SubjectCodes[0]); P("type", TeachingStrategyTypeCodes[0]); P("nc_years", string.Join(" ", NCYearCodes));
            var e = ToXml(document, "TeachingStrategy", "code", "label", "subject", "type", "nc_years");
            foreach (var h in StrategyHeadings.L) e.AppendChild(h.Export(document));
            (document.DocumentElement ?? document.AppendChild(document.CreateElement("TeachingStrategies"))).AppendChild(e);
            CLPXmlSchema.Lookup(document, Subject, "Subject", "code", "title");
            CLPXmlSchema.Lookup(document, CLPCache.TeachingStrategyTypes?.ByCode(TeachingStrategyTypeCodes[0]), "TeachingStrategyType", "code", "description");
            foreach (var y in NCYears.L) CLPXmlSchema.Lookup(document, y, "NCYear", "code", "description");
        }
        public static string[] GetSaveXMLColumnNames() => new[] { "teaching_strategy_id", "code", "label", "subject_code_id", "teaching_strategy_type_id", "active" };
        internal void Read(XmlElement e, CLPStrategyHeading parent)
        {
            foreach (XmlElement h in e.SelectNodes("StrategyHeading"))
            {
                var head = new CLPStrategyHeading(Xml.Row1(h)) { TeachingStrategy = this, ParentHeading = parent };
                (parent?.StrategyHeadings ?? StrategyHeadings).L.Add(head);
                foreach (XmlElement o in h.SelectNodes("LearningObjective")) head.LearningObjectives.L.Add(new CLPLearningObjective(Xml.Row1(o)) { ParentHeading = head });
                Read(h, head);
            }
        }
    }
    public class CLPTeachingStrategys : EntityList<CLPTeachingStrategy>
    {
        public CLPTeachingStrategys() { }
        public CLPTeachingStrategys(XmlElement root, CLPSubjectSummarys subjects, CLPNCYears ncYears, CLPTeachingStrategyTypes types)
        {
            foreach (XmlElement e in root.SelectNodes("TeachingStrategy"))
            {
                var t = new CLPTeachingStrategy(Xml.Row1(e), null); t.Read(e, null);
                foreach (var c in t.NCYearCodes) if (ncYears?.ByCode(c) is CLPNCYear y) t.NCYears.Add(y);
                L.Add(t);
            }
        }
        public void Add(CLPTeachingStrategy item) => L.Add(item);
        public void Remove(CLPTeachingStrategy item) => L.Remove(item);
        public void Update(CLPTeachingStrategy item) => Put(item, item.ID, x => x.ID);
        public object ItemByCode(string code) => ByCode(code);
    }
    public class CLPStrategyHeading : CLPNode<CLPStrategyHeading, CLPStrategyHeading>, IIDEntity
    {
        public const string ENTITY_NAME = "strategy heading";
        public CLPStrategyHeading() { }
        public CLPStrategyHeading(DataRow row) : base(row) { }
        public CLPStrategyHeading(CLPStrategyHeading source) : base(source) { }
        internal override string IdCol => "strategy_heading_id";
        public int ID => Id;
        public CLPTeachingStrategy TeachingStrategy { get => (CLPTeachingStrategy)Owner; set => Owner = value; }
        public CLPStrategyHeading ParentHeading { get => Head; set => P("parent", value); }
        public CLPStrategyHeadings StrategyHeadings { get; } = new CLPStrategyHeadings();
        public CLPLearningObjectives LearningObjectives { get; } = new CLPLearningObjectives();
        public CLPTeachingStrategy RootTeachingStrategy => TeachingStrategy ?? ParentHeading?.RootTeachingStrategy;
        public IntegerAttribute StrategyHeadingIDAttribute => I(IdCol);
        public EntityAttribute TeachingStrategyAttribute => I("teaching_strategy_id");
        public void BuildStrategyHeadingSaveXML(DatabaseXMLParameter p)
        { P("teaching_strategy_id", RootTeachingStrategy?.ID ?? 0); P("parent_heading_id", ParentHeading?.ID); P("status_code", Status.ToString()); p.Add(this); }
        public static string[] GetSaveXMLColumnNames() => new[] { "strategy_heading_id", "teaching_strategy_id", "parent_heading_id", "code", "label", "display_order", "active", "status_code" };
        internal override XmlElement Export(XmlDocument d) => Export(d, "StrategyHeading", StrategyHeadings.L.Cast<Entity>().Concat(LearningObjectives.L), "code", "label");
    }
    public class CLPStrategyHeadings : CLPNodes<CLPStrategyHeading> { internal override int Key(CLPStrategyHeading x) => x.ID; }
    public class CLPLearningObjective : CLPNode<CLPLearningObjective, CLPStrategyHeading>, IIDEntity
    {
        public const string ENTITY_NAME = "learning objective";
        public CLPLearningObjective() { }
        public CLPLearningObjective(DataRow row) : base(row) { }
        public CLPLearningObjective(CLPLearningObjective source) : base(source) { }
        internal override string IdCol => "learning_objective_id";
        public int ID => Id;
        public bool KeyObjective { get => G<bool>("key_objective"); set => P("key_objective", value); }
        public CLPStrategyHeading ParentHeading { get => Head; set => P("parent", value); }
        public CLPTeachingStrategy RootTeachingStrategy => ParentHeading?.RootTeachingStrategy;
        public int LearningObjectiveID => Id;
        public IntegerAttribute LearningObjectiveIDAttribute => I(IdCol);
        public EntityAttribute KeyObjectiveAttribute => B("key_objective");
        public void BuildLearningObjectiveSaveXML(DatabaseXMLParameter p) { P("strategy_heading_id", ParentHeading?.ID); P("status_code", Status.ToString()); p.Add(this); }
        public static string[] GetSaveXMLColumnNames() => new[] { "learning_objective_id", "strategy_heading_id", "code", "label", "key_objective", "display_order", "active", "status_code" };
        internal override XmlElement Export(XmlDocument d) => Export(d, "LearningObjective", new Entity[0], "code", "label", "key_objective");
    }
    public class CLPLearningObjectives : CLPNodes<CLPLearningObjective> { internal override int Key(CLPLearningObjective x) => x.ID; }
}
