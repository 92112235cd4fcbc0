/*
 * Carries the list of image paths for a banner, with each image keyed to a home by idVivienda.
 */
using System.Collections.Generic;
using System.Web;
using IntercambiaCasa.Models;

namespace IntercambiaCasa.ViewModels
{
    public class BannerViewModel
    {
        /// <summary>
        /// Inside BannerViewModel, the name Imagen means this nested class rather than any outer
        /// type of the same name.
        /// </summary>
        public class Imagen
        {
            public int idImagen { get; set; }
            public int idVivienda { get; set; }
            public string ruta { get; set; }
        }
        public List<Imagen> imagenes { get; set; }
    }
}
