/*
 * Maps the Rol table: a role's key and the name shown for users holding it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace IntercambiaCasa.Models
{
    [Table("Rol")]
    public class Rol
    {
        [Key]
        public Int32 IdRol { get; set; }
        public String Nombre { get; set; }
    }
}
