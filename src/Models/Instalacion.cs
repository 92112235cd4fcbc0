/*
 * Maps the Instalacion table: a facility's key and name, attached to houses through
 * InstalacionEnVivienda.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace IntercambiaCasa.Models
{
    [Table("Instalacion")]
    public class Instalacion
    {
        [Key]
        public Int32 IdInstalacion { get; set; }
        public String Nombre { get; set; }
    }
}
