/*
 * Maps the table pairing houses with facilities; the two ids form an ordered composite key, so a
 * facility appears once per house.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace IntercambiaCasa.Models
{
    [Table("InstalacionEnVivienda")]
    public class InstalacionEnVivienda
    {
        [Key, Column(Order = 0)]
        public Int32 IdVivienda { get; set; }
        [Key, Column(Order = 1)]
        public Int32 IdInstalacion { get; set; }
    }
}
