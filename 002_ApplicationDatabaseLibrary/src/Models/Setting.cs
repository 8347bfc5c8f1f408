/*
 * A key/value row keyed by Type, which SettingsService reads and writes by name; Value holds free
 * text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ApplicationDatabaseLibrary.Models
{
    public class Setting
    {
        [Key]
        [Column("type")]
        public string Type { get; set; }
        [Column("value")]
        public string Value { get; set; }
        [Column("created_at")]
        public DateTime CreatedAt { get; set; }
    }
}
