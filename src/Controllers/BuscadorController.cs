/*
 * Serves the house search page. A GET loads every Vivienda row, a POST keeps only the rows that
 * pass the posted filters, and both hand the view model to Mostrar. Mostrar adds the lookup lists
 * and the image banner, then renders the Index view. One DataBase context per controller instance
 * serves all these queries and is disposed with the controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using IntercambiaCasa.Models;
using IntercambiaCasa.ViewModels;

namespace IntercambiaCasa.Controllers
{
    public class BuscadorController : Controller
    {
        private DataBase db = new DataBase();

        //
        // GET: /Buscador/

        [HttpGet]
        public ActionResult Index()
        {
            BuscadorViewModel buscador = new BuscadorViewModel();
            buscador.Viviendas = db.Vivienda.ToList();
            return Mostrar(buscador);
        }

        //
        // POST: /Buscador/
        // Un id a 0 acepta cualquier valor; dormitorios e inquilinos son mínimos.

        [HttpPost]
        public ActionResult Index(BuscadorViewModel buscador)
        {
            // The rental checkbox narrows in one direction only: unticked accepts houses with or
            // without rental. Example: SelectedValuePais 2, every other id at 0 and both minimums
            // at 0 keeps just the houses whose IdPais is 2.
            buscador.Viviendas = db.Vivienda.Where(v =>
                (buscador.SelectedValueContinente == 0 || v.IdContinente == buscador.SelectedValueContinente) &&
                (buscador.SelectedValuePais == 0 || v.IdPais == buscador.SelectedValuePais) &&
                (buscador.SelectedValueCiudad == 0 || v.IdCiudad == buscador.SelectedValueCiudad) &&
                (buscador.SelectedTipoVivienda == 0 || v.IdTipoVivienda == buscador.SelectedTipoVivienda) &&
                v.NumeroDormitorios >= buscador.NumeroDormitorios &&
                v.NumeroMaximoInquilinos >= buscador.NumeroMaximoInquilinos &&
                (!buscador.PermiteAlquiler || v.PermiteAlquiler)).ToList();
            return Mostrar(buscador);
        }

        private ActionResult Mostrar(BuscadorViewModel buscador)
        {
            // Both actions pass through here, so these lists are loaded whole on every render,
            // whatever the filters.
            buscador.Continentes = db.Continente.ToList();
            buscador.Paises = db.Pais.ToList();
            buscador.Ciudades = db.Ciudad.ToList();
            buscador.TiposVivienda = db.TipoVivienda.ToList();

            BannerViewModel banner = new BannerViewModel();
            // The inner join keeps only images linked to a house, giving one banner entry per
            // image and house pair with its path.
            banner.imagenes = db.Imagen.Join(db.ImagenEnVivienda, im => im.IdImagen, imv => imv.IdImagen,
                (im, imv) => new BannerViewModel.Imagen { idImagen = im.IdImagen, idVivienda = imv.IdVivienda, ruta = im.Ruta }).ToList();
            ViewBag.Banner = banner;
            return View("Index", buscador);
        }

        protected override void Dispose(bool disposing)
        {
            db.Dispose();
            base.Dispose(disposing);
        }
    }
}
