/*
 * Bundles the option lists a form needs to describe a home, along with the single home being shown
 * and a list of homes.
 */
using System.Collections.Generic;
using System.Web;
using IntercambiaCasa.Models;

namespace IntercambiaCasa.ViewModels
{
    public class ViviendaViewModel
    {
        public IEnumerable<Ciudad> Ciudades { get; set; }
        public IEnumerable<Pais> Paises { get; set; }
        public IEnumerable<Continente> Continentes { get; set; }
        public IEnumerable<TipoVivienda> TiposVivienda { get; set; }
        /// <summary>
        /// An unset type stays at 0, because the field is a plain int.
        /// </summary>
        public int SelectedTipoVivienda { get; set; }
        public List<Instalacion> Instalaciones { get; set; }
        public List<Imagen> Imagenes { get; set; }
        public List<Vivienda> Vivendas { get; set; }
        public Vivienda Vivienda { get; set; }
    }
}
