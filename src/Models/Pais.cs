/*
 * Maps the Pais table: a country's key and name, with IdContinente as a plain column linking it to
 * its continent.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace IntercambiaCasa.Models
{
    [Table("Pais")]
    public class Pais
    {
        [Key]
        public Int32 IdPais { get; set; }
        public String Nombre { get; set; }
        public Int32 IdContinente { get; set; }
    }
}
