/*
 * Manages the signed-in user's saved alerts (Alerta) through one Entity Framework context: it
 * lists, creates, edits and deletes them, and returns JSON lists of countries and cities so the
 * form's dropdowns can cascade. The current user is always found by matching the authenticated
 * identity name against Usuario.Email. Every edit and delete path checks that the alert's
 * IdUsuario equals that user's id, and answers 404 when it does not. The context lives as long as
 * the controller and is disposed with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Ajax;
using IntercambiaCasa.Models;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace IntercambiaCasa.Controllers
{
    public class AlertaController : Controller
    {
        
        /// <summary>
        /// A single context shared by every action and by PerteneceAlUsuario, so entities loaded in
        /// one step stay tracked for the later SaveChanges.
        /// </summary>
        DataBase db = new DataBase();
        //
        // GET: /Alerta/
        public ActionResult Index()
        {
            // Busco el usuario en la base de datos
            var usuarioTemp = db.Usuario.FirstOrDefault((u) => u.Email== HttpContext.User.Identity.Name);
            // Starts empty, so when no user matches the identity the view gets an empty list
            // rather than null.
            List<Alerta> alertas = new List<Alerta>();
            if (usuarioTemp != null)
            {
                alertas = db.Alerta.Where(a => a.IdUsuario == usuarioTemp.IdUsuario).ToList();
            }
            return View(alertas);
        }

        public ActionResult LoadPaises(int idContinente)
        {
            ViewBag.IdTipoVivienda = new SelectList(db.TipoVivienda, "IdTipoVivienda", "Nombre");
            ViewBag.IdContinente = new SelectList(db.Continente, "IdContinente", "Nombre");

            // An unknown continent id yields an empty JSON array. Json without
            // JsonRequestBehavior.AllowGet only answers POST requests, and MVC rejects a GET.
            List<Pais> paises = db.Pais.Where(p => p.IdContinente == idContinente).ToList();
            return Json(paises);
        }

        public ActionResult LoadCiudades(int idPais)
        {
            ViewBag.IdTipoVivienda = new SelectList(db.TipoVivienda, "IdTipoVivienda", "Nombre");
            ViewBag.IdContinente = new SelectList(db.Continente, "IdContinente", "Nombre");

            // Same pattern as LoadPaises, filtering cities by country id.
            List<Ciudad> ciudades = db.Ciudad.Where(p => p.IdPais == idPais).ToList();
            return Json(ciudades);
        }
        
        //
        // GET: /Alerta/Create

        public ActionResult Create()
        {
            var usuarioTemp = db.Usuario.FirstOrDefault((u) => u.Email == HttpContext.User.Identity.Name);
            // The new alert is prefilled with the user's id so the form can carry it, and keeps
            // the default id when no user matches.
            Alerta alerta = new Alerta();
            if (usuarioTemp != null)
            {
                alerta.IdUsuario = usuarioTemp.IdUsuario;
            }
            ViewBag.IdTipoVivienda = new SelectList(db.TipoVivienda, "IdTipoVivienda", "Nombre");
            ViewBag.IdContinente = new SelectList(db.Continente, "IdContinente", "Nombre");
            ViewBag.IdPais = new SelectList(db.Pais, "IdPais", "Nombre");
            return View(alerta);
        }

        //
        // POST: /Alerta/Create
        [HttpPost]
        public ActionResult Create(string nombre, int idTipoVivienda, int idContinente, int idPais, int idCiudad, Boolean permiteAlquiler, int numeroDormitorios, int numeroMaximoInquilinos)
        {
            Alerta alerta = new Alerta();
            if (ModelState.IsValid)
            {
                var usuarioTemp = db.Usuario.FirstOrDefault((u) => u.Email == HttpContext.User.Identity.Name);
                if (usuarioTemp != null)
                {
                    alerta.IdUsuario = usuarioTemp.IdUsuario;
                }
                alerta.Nombre = nombre;
                alerta.IdTipoVivienda = idTipoVivienda;
                alerta.IdContinente = idContinente;
                // A zero id is stored as null instead of 0. For example, idPais=5 and idCiudad=0
                // give IdPais 5 and IdCiudad null.
                if(idPais == 0){
                    alerta.IdPais = null;
                }
                else
                {
                    alerta.IdPais = idPais;
                }
                if (idCiudad == 0)
                {
                    alerta.IdCiudad = null;
                }
                else
                {
                    alerta.IdCiudad = idCiudad;
                }
                alerta.PermiteAlquiler = permiteAlquiler;
                alerta.NumeroDormitorios = numeroDormitorios;
                alerta.NumeroMaximoInquilinos = numeroMaximoInquilinos;

                db.Alerta.Add(alerta);
                db.SaveChanges();
                // Sends the target URL back as JSON for the caller to navigate to, instead of an
                // HTTP redirect.
                return Json("/Alerta/Index");
            }

            // Reached only when binding failed, so alerta still holds only default values and the
            // lists preselect those defaults.
            ViewBag.IdUsuario = new SelectList(db.Usuario, "IdUsuario", "Email", alerta.IdUsuario);
            ViewBag.IdTipoVivienda = new SelectList(db.TipoVivienda, "IdTipoVivienda", "Nombre", alerta.IdTipoVivienda);
            ViewBag.IdContinente = new SelectList(db.Continente, "IdContinente", "Nombre", alerta.IdContinente);
            return View(alerta);
        }

        //
        // GET: /Alerta/Edit/5

        public ActionResult Edit(int id = 0)
        {
            Alerta alerta = db.Alerta.Find(id);
            // A missing id and an alert owned by another user both give 404, so the response does
            // not reveal whether the id exists.
            if (alerta == null || !PerteneceAlUsuario(alerta))
            {
                return HttpNotFound();
            }
            ViewBag.IdUsuario = new SelectList(db.Usuario, "IdUsuario", "Email", alerta.IdUsuario);
            ViewBag.IdTipoVivienda = new SelectList(db.TipoVivienda, "IdTipoVivienda", "Nombre", alerta.IdTipoVivienda);

            // Each list holds at most the alert's one stored continent, country or city, so those
            // choices cannot be changed from this view.
            ViewBag.IdContinente = new SelectList(db.Continente.Where(c => c.IdContinente == alerta.IdContinente).ToList(), "IdContinente", "Nombre", alerta.IdContinente);
            ViewBag.IdPais = new SelectList(db.Pais.Where(p => p.IdPais == alerta.IdPais).ToList(), "IdPais", "Nombre", alerta.IdPais);
            ViewBag.IdCiudad = new SelectList(db.Ciudad.Where(c => c.IdCiudad == alerta.IdCiudad).ToList(), "IdCiudad", "Nombre", alerta.IdCiudad);
            return View(alerta);
        }

        //
        // POST: /Alerta/Edit/5

        [HttpPost]
        public ActionResult Edit(Alerta alerta)
        {
            if (ModelState.IsValid)
            {
                var usuarioTemp = db.Usuario.FirstOrDefault((u) => u.Email == HttpContext.User.Identity.Name);
                // The posted entity is attached as Modified first so GetDatabaseValues can read
                // the stored row. The owner is therefore taken from the database, not from the
                // form.
                var entrada = db.Entry(alerta);
                entrada.State = EntityState.Modified;
                var valoresGuardados = entrada.GetDatabaseValues();
                // Example: the form posts IdUsuario 7, the row's IdUsuario is 3 and the current
                // user is 3, so the check passes. A null from GetDatabaseValues means the row no
                // longer exists.
                if (usuarioTemp == null || valoresGuardados == null || !Equals(valoresGuardados["IdUsuario"], usuarioTemp.IdUsuario))
                {
                    // Detaching keeps the rejected entity from staying tracked in the shared
                    // context.
                    entrada.State = EntityState.Detached;
                    return HttpNotFound();
                }
                // Forces the owner back to the current user whatever was posted; every other
                // posted field overwrites the stored row.
                alerta.IdUsuario = usuarioTemp.IdUsuario;
                db.SaveChanges();
                return RedirectToAction("Index");
            }
            ViewBag.IdUsuario = new SelectList(db.Usuario, "IdUsuario", "Email", alerta.IdUsuario);
            ViewBag.IdTipoVivienda = new SelectList(db.TipoVivienda, "IdTipoVivienda", "Nombre", alerta.IdTipoVivienda);

            ViewBag.IdContinente = new SelectList(db.Continente.Where(c => c.IdContinente == alerta.IdContinente).ToList(), "IdContinente", "Nombre", alerta.IdContinente);
            ViewBag.IdPais = new SelectList(db.Pais.Where(p => p.IdPais == alerta.IdPais).ToList(), "IdPais", "Nombre", alerta.IdPais);
            ViewBag.IdCiudad = new SelectList(db.Ciudad.Where(c => c.IdCiudad == alerta.IdCiudad).ToList(), "IdCiudad", "Nombre", alerta.IdCiudad);
            return View(alerta);
        }

        //
        // GET: /Alerta/Delete/5

        public ActionResult Delete(int id = 0)
        {
            Alerta alerta = db.Alerta.Find(id);
            // Same ownership rule as Edit.
            if (alerta == null || !PerteneceAlUsuario(alerta))
            {
                return HttpNotFound();
            }
            return View(alerta);
        }

        //
        // POST: /Alerta/Delete/5

        [HttpPost, ActionName("Delete")]
        public ActionResult DeleteConfirmed(int id)
        {
            Alerta alerta = db.Alerta.Find(id);
            // The check is repeated on POST because a request can reach this action without going
            // through the GET confirmation.
            if (alerta == null || !PerteneceAlUsuario(alerta))
            {
                return HttpNotFound();
            }
            db.Alerta.Remove(alerta);
            try
            {
                db.SaveChanges();
            }
            catch(DbUpdateException e)
            {
                // Shows the innermost exception message as a page-level error and redisplays the
                // confirmation view with the alert still loaded.
                ModelState.AddModelError("", e.GetBaseException().Message);
                return View(alerta);
            }
            return RedirectToAction("Index");
        }

        /// <summary>
        /// Runs one user query per call, and returns true only when a user with the identity name
        /// as Email exists and owns the alert.
        /// </summary>
        private bool PerteneceAlUsuario(Alerta alerta)
        {
            var usuarioTemp = db.Usuario.FirstOrDefault((u) => u.Email == HttpContext.User.Identity.Name);
            return usuarioTemp != null && alerta.IdUsuario == usuarioTemp.IdUsuario;
        }

        protected override void Dispose(bool disposing)
        {
            // The context is released before the base controller cleanup.
            db.Dispose();
            base.Dispose(disposing);
        }
    }
}
