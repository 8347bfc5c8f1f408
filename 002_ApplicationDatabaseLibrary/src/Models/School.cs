/*
 * Entity Framework maps this entity onto a table of school records, and each Column attribute
 * binds a property to a snake_case column. Id is the string primary key that
 * SchoolRepository.FindSchoolById looks up, and CreatedAt is a DateTime value that cannot be null.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ApplicationDatabaseLibrary.Models
{
    public class School
    {
        [Key]
        [Column("id")]
        public string Id { get; set; }
        [Column("licence_key")]
        public string LicenceKey { get; set; }
        [Column("server")]
        public string Server { get; set; }
        [Column("database")]
        public string Database { get; set; }
        [Column("name")]
        public string Name { get; set; }
        [Column("la_code")]
        public string LaCode { get; set; }
        [Column("establishment_number")]
        public string EstablishmentNumber { get; set; }
        [Column("phase_of_education")]
        public string PhaseOfEducation { get; set; }
        [Column("created_at")]
        public DateTime CreatedAt { get; set; }
    }
}
