// Part of the stand-in for the SYMETRO host: employees (browse, edit, absences,
// line managers), students' and employees' user defined fields, and groups with their staff, over
// the store's tables (Host006Data.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SYMETRO.Entities.DinnerMoney;

namespace SYMETRO.Entities
{
    public class UDFField
    {
        internal UDFField(XmlElement r) { ID = r.I("id"); Code = r.S("code"); Description = r.S("description"); Type = r.S("type"); }
        public int ID { get; }
        public string Code { get; }
        public string Description { get; }
        internal readonly string Type;
    }

    /// <summary>A person's value of a user defined field (udf_values row); reads as the value.</summary>
    public class UDFValue
    {
        readonly string value;
        internal UDFValue(UDFField field, string value) { FieldAttribute = new Holder<UDFField> { Value = field }; this.value = value; }
        public Holder<UDFField> FieldAttribute { get; }
        public object FieldTypeCode => FieldAttribute.Value.Type;
        public override string ToString() => value;
        internal static List<UDFValue> Of(int person) => Data.Rows("udf_values", "person_id", person)
            .Select(v => new UDFValue(new UDFField(Data.Row("udf_fields", "id", v.I("field_id"))), v.S("value"))).ToList();
    }

    public class Student
    {
        internal Student(int id) { UDFValues = UDFValue.Of(id); }
        public List<UDFValue> UDFValues { get; }
    }

    public enum EmployeeFilter { CurrentEmployee, LeavingEmployee, FutureEmployee, FormerEmployee }

    public class EmployeeSummary
    {
        internal EmployeeSummary(int id) { ID = id; }
        public int ID { get; }
    }

    public class PersonAddress
    {
        internal PersonAddress(XmlElement r) { R = r; }
        readonly XmlElement R;
        public CodeDescription AddressType => CodeDescription.Of(R.S("type"));
        public string HouseNumber => R.S("house_number");
        public string HouseName => R.S("house_name");
        public string Apartment => R.S("apartment");
        public string Street => R.S("street");
        public string District => R.S("district");
        public string Town => R.S("town");
        public string County => R.S("county");
        public string Postcode => R.S("postcode");
        /// <summary>Null when the address has no country.</summary>
        public object Country => R.S("country") == "" ? null : R.S("country");
    }
    public class PersonAddresses
    {
        readonly int person;
        internal PersonAddresses(int person) { this.person = person; }
        public List<PersonAddress> GetCurrentAddresses(DateTime date) =>
            Data.Rows("employee_addresses", "employee_id", person).Where(r => Data.InForce(r, date)).Select(r => new PersonAddress(r)).ToList();
    }
    public class NextOfKin { internal NextOfKin(string relationship) { RelationshipType = relationship; } public object RelationshipType { get; } }
    public class DietaryNeeds : IEnumerable
    {
        internal readonly List<EmployeeDietaryNeed> L;
        internal DietaryNeeds(int employee) { L = Data.Rows("employee_dietary_needs", "employee_id", employee).Select(r => new EmployeeDietaryNeed(r)).ToList(); }
        public int Count => L.Count;
        public IEnumerator GetEnumerator() => L.GetEnumerator();
    }

    /// <summary>A line manager of an employee (employee_line_managers row).</summary>
    public class LineManager
    {
        internal LineManager(XmlElement r) { Manager = new EmployeeSummary(r.I("manager_id")); StartDate = r.D("start_date"); EndDate = r.D("end_date"); }
        public EmployeeSummary Manager { get; }
        public DateTime StartDate { get; }
        public DateTime EndDate { get; }
    }

    /// <summary>An employee's absence (employee_absences row); ID 0 until saved.</summary>
    public class StaffAbsence
    {
        public StaffAbsence() { }
        public int ID { get; internal set; }
        public AbsenceType AbsenceType { get; set; }
        public IllnessCategory IllnessCategory { get; set; }
        public AbsencePayRate PayRate { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Notes { get; set; }
    }
    public class StaffAbsences : IEnumerable
    {
        internal readonly List<StaffAbsence> L = new List<StaffAbsence>();
        public void Add(StaffAbsence absence) => L.Add(absence);
        public bool Remove(StaffAbsence absence) => L.Remove(absence);
        /// <summary>The absence with the ID; null when the employee has none with it.</summary>
        public StaffAbsence ItemByID(int id) => L.FirstOrDefault(a => a.ID == id);
        public IEnumerator GetEnumerator() => L.GetEnumerator();
    }

    /// <summary>An employee (employees row); ID -1 when the row is missing.</summary>
    public class Employee
    {
        readonly XmlElement R;
        internal Employee(XmlElement r)
        {
            R = r;
            if (r == null) return;
            foreach (var a in Data.Rows("employee_absences", "employee_id", ID))
                Absences.Add(new StaffAbsence
                {
                    ID = a.I("id"), StartDate = a.D("start_date"), EndDate = a.D("end_date"), Notes = a.S("notes"),
                    AbsenceType = LookupList.Find<AbsenceType>("absence_types", a.I("absence_type_id")),
                    IllnessCategory = LookupList.Find<IllnessCategory>("illness_categories", a.I("illness_category_id")),
                    PayRate = LookupList.Find<AbsencePayRate>("absence_pay_rates", a.I("pay_rate_id")),
                });
        }
        public int ID => R == null ? -1 : R.I("id");
        public object Title => R.S("title") == "" ? null : R.S("title");
        public string ChosenName => R.S("chosen_name") != "" ? R.S("chosen_name") : Forename;
        public string Surname => R.S("surname");
        public string EmployeeCode => R.S("employee_code");
        public string MiddleName => R.S("middle_name");
        public string Forename => R.S("forename");
        public string LegalSurname => R.S("legal_surname") != "" ? R.S("legal_surname") : Surname;
        public CodeDescription Gender => CodeDescription.Of("", R.S("gender"));
        public DateTime DateOfBirth => R.D("date_of_birth");
        public string EmployeeId => R.S("employee_id");
        public string EmployeePayrollNumber => R.S("payroll_number");
        public PersonAddresses Addresses => new PersonAddresses(ID);
        public bool Teacher => R.B("teacher");
        public string TeacherNumber => R.HasAttribute("teacher_number") ? R.S("teacher_number") : null;
        public CodeDescription TeacherCategory => CodeDescription.Of(R.S("teacher_category"));
        public CodeDescription TeacherStatus => CodeDescription.Of(R.S("teacher_status"));
        public DateTime EmploymentStartDate => R.D("start_date");
        public DateTime EmploymentEndDate => R.D("end_date");
        public DateTime LocalAuthorityStartDate => R.D("la_start_date");
        public string RoleText => R.S("role_text");
        public Holder<CodeDescription> MaritalStatusAttribute => new Holder<CodeDescription> { Value = CodeDescription.Of(R.S("marital_status")) };
        public NextOfKin NextOfKin => R.S("next_of_kin") == "" ? null : new NextOfKin(R.S("next_of_kin"));
        public Holder<CodeDescription> ReligionAttribute => new Holder<CodeDescription> { Value = CodeDescription.Of(R.S("religion")) };
        public Holder<CodeDescription> EthnicityAttribute => new Holder<CodeDescription> { Value = CodeDescription.Of(R.S("ethnicity"), R.S("ethnicity_code")) };
        public DietaryNeeds DietaryNeeds => new DietaryNeeds(ID);
        public List<UDFValue> UDFValues => UDFValue.Of(ID);
        public List<LineManager> LineManagers => Data.Rows("employee_line_managers", "employee_id", ID).Select(r => new LineManager(r)).ToList();
        public StaffAbsences Absences { get; } = new StaffAbsences();

        /// <summary>Where the employee stands on a date: leaving means started with an end date still to come.</summary>
        internal bool Is(EmployeeFilter filter, DateTime on)
        {
            DateTime start = EmploymentStartDate, end = EmploymentEndDate;
            bool started = start <= on, ended = end != DateTime.MinValue && end < on;
            switch (filter)
            {
                case EmployeeFilter.FutureEmployee: return !started;
                case EmployeeFilter.FormerEmployee: return ended;
                case EmployeeFilter.LeavingEmployee: return started && !ended && end != DateTime.MinValue;
                default: return started && end == DateTime.MinValue;
            }
        }
    }

    /// <summary>A group (groups row) and its staff (group_staff rows).</summary>
    public class Group
    {
        internal Group(XmlElement r) { ID = r.I("id"); Code = r.S("code"); Description = r.S("description"); Type = r.S("type"); }
        public int ID { get; }
        public string Code { get; }
        public string Description { get; }
        public string Type { get; }
        public List<GroupStaffLink> StaffLinks => Data.Rows("group_staff", "group_id", ID).Select(r => new GroupStaffLink(r)).ToList();
    }
    public class GroupStaffLink
    {
        internal GroupStaffLink(XmlElement r) { Employee = new EmployeeSummary(r.I("employee_id")); Role = r.S("role"); StartDate = r.D("start_date"); EndDate = r.D("end_date"); }
        public EmployeeSummary Employee { get; }
        public string Role { get; }
        public DateTime StartDate { get; }
        public DateTime EndDate { get; }
    }
    public static class GroupCache
    {
        public static List<Group> Groups = new List<Group>();
        internal static void Fill() => Groups = Data.Rows("groups").Select(r => new Group(r)).ToList();
    }
}

namespace SYMETRO.Processes
{
    using SYMETRO.Entities;

    public class EditStudentInformationReadOnly
    {
        public EditStudentInformationReadOnly() { }
        public Student Student { get; private set; }
        /// <summary>Loads the student; an unknown student throws.</summary>
        public void Load(PersonID person, DateTime date)
        {
            Student = null;
            if (Data.Row("students", "id", person.ID) == null) throw new ArgumentException("Student " + person.ID + " is not known");
            Student = new Student(person.ID);
        }
    }

    /// <summary>Employees who stand under a filter on a date; surname and forename take host wildcards.</summary>
    public class BrowseEmployee
    {
        public BrowseEmployee() { }
        public List<EmployeeSummary> Employees { get; private set; } = new List<EmployeeSummary>();
        public void Load(EmployeeFilter filter, string surname, string forename, string c, string d, string e, string f, bool g, DateTime date) =>
            Employees = Data.Rows("employees").Select(r => new Employee(r))
                .Where(x => x.Is(filter, date) && Data.Like(x.Surname, surname) && Data.Like(x.Forename, forename))
                .Select(x => new EmployeeSummary(x.ID)).ToList();
    }

    /// <summary>One employee, with the absences that Save writes back.</summary>
    public class EditEmployee
    {
        public EditEmployee() { }
        public Employee Employee { get; private set; }
        public ValidationErrors ValidationErrors { get; } = new ValidationErrors();
        public void Load(int employeeId, DateTime date) => Employee = new Employee(Data.Row("employees", "id", employeeId));

        public bool Valid()
        {
            ValidationErrors.Clear();
            if (Employee == null || Employee.ID == -1) ValidationErrors.Add(new ValidationError("No employee is loaded", "Employee"));
            else foreach (StaffAbsence a in Employee.Absences)
                {
                    if (a.AbsenceType == null) ValidationErrors.Add(new ValidationError("Absence type is required", "AbsenceType"));
                    if (a.StartDate == DateTime.MinValue) ValidationErrors.Add(new ValidationError("Start date is required", "StartDate"));
                    if (a.EndDate != DateTime.MinValue && a.EndDate < a.StartDate) ValidationErrors.Add(new ValidationError("End date is before the start date", "EndDate"));
                }
            return ValidationErrors.Count == 0;
        }

        /// <summary>Writes the employee's absences back (new ones get the next ID); false when not valid.</summary>
        public bool Save()
        {
            if (!Valid()) return false;
            foreach (var r in Data.Rows("employee_absences", "employee_id", Employee.ID)) r.ParentNode.RemoveChild(r);
            foreach (StaffAbsence a in Employee.Absences)
            {
                if (a.ID == 0) a.ID = Data.NextID("employee_absences");
                Data.Add("employee_absences", "id", a.ID, "employee_id", Employee.ID, "absence_type_id", a.AbsenceType.ID,
                    "illness_category_id", a.IllnessCategory?.ID, "pay_rate_id", a.PayRate?.ID, "start_date", a.StartDate,
                    "end_date", a.EndDate, "notes", a.Notes);
            }
            Data.Save();
            return true;
        }
    }
}
