/*
 * Holds search criteria and their dropdown options, plus the homes that match the search.
 */
using System;
using System.Collections.Generic;
using System.Web;
using IntercambiaCasa.Models;

namespace IntercambiaCasa.ViewModels
{
    public class BuscadorViewModel
    {
        public IEnumerable<Continente> Continentes { get; set; }
        /// <summary>
        /// Each selected id is an int, so an unselected option arrives as 0. The options come from
        /// the matching IEnumerable property above or below it.
        /// </summary>
        public int SelectedValueContinente { get; set; }
        public IEnumerable<Ciudad> Ciudades { get; set; }
        public int SelectedValueCiudad { get; set; }
        public IEnumerable<Pais> Paises { get; set; }
        public int SelectedValuePais { get; set; }
        public IEnumerable<TipoVivienda> TiposVivienda { get; set; }
        public int SelectedTipoVivienda { get; set; }
        public Int32 NumeroDormitorios { get; set; }
        public Int32 NumeroMaximoInquilinos { get; set; }
        public Boolean PermiteAlquiler { get; set; }
        /// <summary>
        /// Holds the homes found by the search.
        /// </summary>
        public List<Vivienda> Viviendas { get; set; }
    }
}
