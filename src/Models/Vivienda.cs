/*
 * Defines the home listing that is stored in the "Vivienda" table and linked by id to its owner,
 * type and location records. Each linked id is paired with a virtual navigation property, and the
 * ForeignKey attribute ties the two together by name. Validation attributes carry the Spanish
 * messages users see when a required field is missing.
 */
using System;
using System.Web;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace IntercambiaCasa.Models
{
    [Table("Vivienda")]
    public class Vivienda
    {
        [Required]
        [Key]
        public Int32 IdVivienda { get; set; }
        /// <summary>
        /// The ForeignKey strings must match the navigation property names exactly, or the mapping
        /// will not pair the id with its property.
        /// </summary>
        [ForeignKey("Usuario")]
        [Required]
        public virtual int IdUsuario { get; set; }
        public virtual Usuario Usuario { get; set; }
        [ForeignKey("TipoVivienda")]
        [Required(ErrorMessage = "El tipo de vivienda es obligatório.")]
        public virtual Int32 IdTipoVivienda { get; set; }
        public virtual TipoVivienda TipoVivienda { get; set; }
        [ForeignKey("Continente")]
        [Required(ErrorMessage = "El continente es obligatório.")]
        public virtual Int32 IdContinente { get; set; }
        public virtual Continente Continente { get; set; }
        [ForeignKey("Pais")]
        [Required(ErrorMessage = "El pais es obligatório.")]
        public virtual Int32 IdPais { get; set; }
        public virtual Pais Pais { get; set; }
        [ForeignKey("Ciudad")]
        [Required(ErrorMessage="La ciudad es obligatória.")]
        public virtual Int32 IdCiudad { get; set; }
        public virtual Ciudad Ciudad { get; set; }
        /// <summary>
        /// Descriptions longer than 500 characters fail validation.
        /// </summary>
        [StringLength(500)]
        [Required(ErrorMessage="Escriba una breve descripción de su vivienda.")]
        public String DescripcionVivienda { get; set; }
        /// <summary>
        /// The exchange dates are non-nullable DateTime values, so a date that is never set holds
        /// DateTime.MinValue rather than null. They display as day/month/year.
        /// </summary>
        [DisplayFormat(DataFormatString = "{0:dd/MM/yyyy}")]
        [Display(Name="Fecha Inicio")]
        public DateTime FechaInicioIntercambio { get; set; }
        [DisplayFormat(DataFormatString = "{0:dd/MM/yyyy}")]
        [Display(Name="Fecha Fin")]
        public DateTime FechaFinIntercambio { get; set; }
        [Display(Name="Nº de dormitorios")]
        [Required]
        public Int32 NumeroDormitorios { get; set; }
        [Required]
        [Display(Name="Nº máximo de inquilinos")]
        public Int32 NumeroMaximoInquilinos { get; set; }
        [Display(Name="Permite Alquiler")]
        public Boolean PermiteAlquiler { get; set; }
    }
}
