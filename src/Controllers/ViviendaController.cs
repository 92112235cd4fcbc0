/*
 * Manages a signed-in user's housing listings through MVC actions that share one database context.
 * Creating a listing takes two steps. The POST Create stores the listing and its facility links,
 * mails matching alerts to other users, puts the new id in Session["idVivienda"] and returns the
 * upload page's path as JSON. selecting_multiple_files then reads that session key to store
 * pictures in the listing's folder and image rows. Deletion removes facility links, image rows,
 * the picture folder and then the listing, once PerteneceAlUsuario confirms the caller owns it,
 * while Contactar mails the owner on the caller's behalf.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using IntercambiaCasa.Models;
using IntercambiaCasa.ViewModels;
using System.Net.Mail;
using System.Web.Security;
using System.Configuration;
using System.IO;
using System.Net;
using System.Reflection;

namespace IntercambiaCasa.Controllers
{
    public class ViviendaController : Controller
    {
        /// <summary>
        /// Created per controller instance and released in Dispose; every action and helper uses
        /// it, so entities loaded earlier in a request stay tracked for later SaveChanges calls.
        /// </summary>
        private DataBase db = new DataBase();

        //
        // GET: /Vivienda/

        [HttpGet]
        public ActionResult Index()
        {
            // Clearing the key means an upload postback that did not come through Create is sent
            // back to Index instead of attaching pictures to an earlier listing.
            Session["idVivienda"] = null;

            // The caller is matched by email against the authentication name; an anonymous or
            // unknown name yields null.
            Usuario usuarioTemp = db.Usuario.FirstOrDefault(u => u.Email == HttpContext.User.Identity.Name);

            ViviendaViewModel vivendas = new ViviendaViewModel();
            // Starting from an empty list gives the view an empty collection, not null, when no
            // user row matches.
            vivendas.Vivendas = new List<Vivienda>();
            if (usuarioTemp != null)
            {
                vivendas.Vivendas = db.Vivienda.Where(v => v.IdUsuario == usuarioTemp.IdUsuario).ToList();
            }
            return View(vivendas);
        }

        /// <summary>
        /// Cascading-select helper: returns as JSON the countries of the given continent, sorted by
        /// name in memory after the query has run; the ViewBag lists set here are not part of the
        /// JSON result.
        /// </summary>
        public ActionResult LoadPaises(int idContinente)
        {
            ViewBag.IdTipoVivienda = new SelectList(db.TipoVivienda, "IdTipoVivienda", "Nombre");
            ViewBag.IdContinente = new SelectList(db.Continente, "IdContinente", "Nombre");
            var Paises = db.Pais.Where(p => p.IdContinente == idContinente).ToList().OrderBy(p => p.Nombre);


            return Json(Paises);
        }

        /// <summary>
        /// Same as LoadPaises one level down: returns the cities of the given country as JSON,
        /// unsorted.
        /// </summary>
        public ActionResult LoadCiudades(int idPais)
        {
            ViewBag.IdTipoVivienda = new SelectList(db.TipoVivienda, "IdTipoVivienda", "Nombre");
            ViewBag.IdContinente = new SelectList(db.Continente, "IdContinente", "Nombre");
            var Ciudades = db.Ciudad.Where(p => p.IdPais == idPais).ToList();

            return Json(Ciudades);
        }


        //
        // GET: /Vivienda/Details/5

        public ActionResult Details(int id = 0)
        {
            ViviendaViewModel viviendaModel = new ViviendaViewModel();
            // When the route carries no id the default 0 is looked up; a missing row ends in a
            // 404.
            Vivienda vivienda = db.Vivienda.Find(id);
            if (vivienda == null)
            {
                return HttpNotFound();
            }
            // Related rows are loaded explicitly by their foreign keys so the view can show
            // continent, city, country and type names.
            vivienda.Continente = db.Continente.Find(vivienda.IdContinente);
            vivienda.Ciudad = db.Ciudad.Find(vivienda.IdCiudad);
            vivienda.Pais = db.Pais.Find(vivienda.IdPais);
            vivienda.TipoVivienda = db.TipoVivienda.Find(vivienda.IdTipoVivienda);
            
            // Facilities are reached through the InstalacionEnVivienda link table: the join pairs
            // each facility with its link rows, keeps those for this listing and projects back to
            // the facility; images on the next statement use the same pattern through
            // ImagenEnVivienda.
            viviendaModel.Instalaciones = db.Instalacion.Join(db.InstalacionEnVivienda, i => i.IdInstalacion, iv => iv.IdInstalacion, (i, iv) => new { i, iv }).Where(h => h.iv.IdVivienda == vivienda.IdVivienda).Select(h => h.i).ToList();
            viviendaModel.Vivienda = vivienda;
            viviendaModel.Imagenes = db.Imagen.Join(db.ImagenEnVivienda, im => im.IdImagen, imv => imv.IdImagen, (im, imv) => new { im, imv }).Where(h => h.imv.IdVivienda == vivienda.IdVivienda).Select(h => h.im).ToList();
            
            return View(viviendaModel);
        }

        //
        // GET: /Vivienda/Create

        public ActionResult Create()
        {
            // Vivienda is set on the view model only when a user row is found, so an unknown
            // caller gets the form with a null Vivienda and the full facility list.
            Usuario usuarioTemp = db.Usuario.FirstOrDefault(u => u.Email == HttpContext.User.Identity.Name);

            Vivienda vivienda = new Vivienda();
            ViviendaViewModel viviendaViewModel = new ViviendaViewModel();
            viviendaViewModel.Instalaciones = db.Instalacion.ToList();
            if (usuarioTemp != null)
            {
                vivienda.IdUsuario = usuarioTemp.IdUsuario;
                viviendaViewModel.Vivienda = vivienda;
            }
            // Type, continent and country lists; cities are filled later through LoadCiudades.
            ViewBag.IdTipoVivienda = new SelectList(db.TipoVivienda, "IdTipoVivienda", "Nombre");
            ViewBag.IdContinente = new SelectList(db.Continente, "IdContinente", "Nombre");
            ViewBag.IdPais = new SelectList(db.Pais, "IdPais", "Nombre");


            return View(viviendaViewModel);
        }

        //
        // POST: /Vivienda/Create

        [HttpPost]        
        public ActionResult Create(string descripcionVivienda, int idTipoVivienda, int idContinente, 
            int idPais, int idCiudad, bool permiteAlquiler, int numeroDormitorios, int numeroMaximoInquilinos,
            DateTime fechaInicioIntercambio, DateTime fechaFinIntercambio, string[] instalaciones)
        {
            // The listing is built from individual form values rather than a bound model;
            // IdUsuario keeps its default when the caller has no user row.
            Vivienda vivienda = new Vivienda();

            Usuario usuarioTemp = db.Usuario.FirstOrDefault(u => u.Email == HttpContext.User.Identity.Name);
            if (usuarioTemp != null)
            {
                vivienda.IdUsuario = usuarioTemp.IdUsuario;
            }
            vivienda.DescripcionVivienda = descripcionVivienda;
            vivienda.IdTipoVivienda = idTipoVivienda;
            vivienda.IdContinente = idContinente;
            vivienda.IdPais = idPais;
            vivienda.IdCiudad = idCiudad;
            vivienda.PermiteAlquiler = permiteAlquiler;
            vivienda.NumeroDormitorios = numeroDormitorios;
            vivienda.NumeroMaximoInquilinos = numeroMaximoInquilinos;
            vivienda.FechaInicioIntercambio = fechaInicioIntercambio;
            vivienda.FechaFinIntercambio = fechaFinIntercambio;

            // Saving before the loop makes the generated IdVivienda available for the link rows.
            db.Vivienda.Add(vivienda);
            db.SaveChanges();

            // A null array, as when no facility is checked, skips the loop; each entry is a
            // facility id as text, Int32.Parse throws on non-numeric entries after the listing is
            // already stored, and each link row is saved on its own.
            for (int i = 0; instalaciones != null && i < instalaciones.Count(); i++)
            {
                InstalacionEnVivienda instalacionVivienda = new InstalacionEnVivienda();
                instalacionVivienda.IdVivienda = vivienda.IdVivienda;
                instalacionVivienda.IdInstalacion = Int32.Parse(instalaciones[i]);
                db.InstalacionEnVivienda.Add(instalacionVivienda);
                db.SaveChanges();
            }
            // Alerts are mailed before the response is built, so any mail or template error
            // surfaces as an exception from this action.
            EnviarAlertas(vivienda);

            // Stored as a string because selecting_multiple_files reads it back with "as string"
            // and int.Parse; the JSON value is the path the client moves to for the picture step.
            Session["idVivienda"] = vivienda.IdVivienda.ToString();
            return Json("/Vivienda/selecting_multiple_files");
            
        }

        /// <summary>
        /// Checks the new listing against every user's saved alerts: room and tenant counts are
        /// minimums, type, rental flag and continent must be equal, and country and city apply only
        /// when set. Example: an alert for 2 rooms, 4 tenants, no country and no city matches a
        /// listing with 3 rooms and 4 tenants of the same type, rental flag and continent in any
        /// country.
        /// </summary>
        private void EnviarAlertas(Vivienda vivienda)
        {
            List<Usuario> usuarios = db.Usuario.ToList();
            for (int j = 0; j < usuarios.Count; j++)
            {
                int idUsuario = usuarios[j].IdUsuario;
                // One alert query per user, filtered by that user's id.
                List<Alerta> alertasUsuario = db.Alerta.Where(a => a.IdUsuario == idUsuario).ToList();
                for (int i = 0; i < alertasUsuario.Count; i++)
                {
                    if (vivienda.NumeroDormitorios >= alertasUsuario[i].NumeroDormitorios &&
                        vivienda.NumeroMaximoInquilinos >= alertasUsuario[i].NumeroMaximoInquilinos &&
                        vivienda.IdTipoVivienda == alertasUsuario[i].IdTipoVivienda &&
                        vivienda.PermiteAlquiler == alertasUsuario[i].PermiteAlquiler &&
                        vivienda.IdContinente == alertasUsuario[i].IdContinente &&
                        (!alertasUsuario[i].IdPais.HasValue || vivienda.IdPais == alertasUsuario[i].IdPais) &&
                        (!alertasUsuario[i].IdCiudad.HasValue || vivienda.IdCiudad == alertasUsuario[i].IdCiudad))
                    {                        
                        // Alerts belonging to the listing's owner are skipped, so owners are not
                        // alerted about their own listing.
                        if (alertasUsuario[i].IdUsuario != vivienda.IdUsuario)
                        {
                            string email = usuarios[j].Email;

                            MailMessage mail = new MailMessage();
                            
                            // Settings come from appSettings; a missing or non-numeric
                            // PuertoCorreo or a non-boolean SslCorreo throws on parse, and the
                            // timeout is 10000 ms.
                            SmtpClient smtp = new SmtpClient();
                            smtp.Port = Int32.Parse(ConfigurationManager.AppSettings["PuertoCorreo"]);
                            smtp.Host = ConfigurationManager.AppSettings["ServidorCorreo"];
                            smtp.Timeout = 10000;
                            smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
                            smtp.UseDefaultCredentials = false;
                            smtp.Credentials = new NetworkCredential(ConfigurationManager.AppSettings["CorreoIntercambiaCasa"], ConfigurationManager.AppSettings["PasswordIntercambiaCasa"]);
                            smtp.EnableSsl = Boolean.Parse(ConfigurationManager.AppSettings["SslCorreo"]);

                            mail.From = new MailAddress(ConfigurationManager.AppSettings["CorreoIntercambiaCasa"], "noContestar@correo.example");
                            mail.To.Add(new MailAddress(email));
                            mail.Subject = "Una nueva vivienda se adapta a tu alerta: " + alertasUsuario[i].Nombre;

                            //Cargamos platilla modelo html de mail de alerta de una nueva vivienda
                            string path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase).Replace(@"file:\", "").Replace("file:", ""), @"Content\HtmlModels\MailAlerta.html");
                            // The template path is the directory of the executing assembly's
                            // CodeBase with the file: prefix stripped, plus
                            // Content\HtmlModels\MailAlerta.html; the file is read again for each
                            // matching alert.
                            string html = System.IO.File.ReadAllText(path);
                            // The link uses http with the host and port of the request that
                            // created the listing.
                            string url = "http://" + Request.Url.Authority + "/Vivienda/Details/" + vivienda.IdVivienda;

                            // Bracketed placeholders are replaced literally; user values are
                            // HTML-encoded while the built URL goes in as is, and [nombreUsuario]
                            // receives the recipient's email.
                            html = html.Replace("[nombreUsuario]", HttpUtility.HtmlEncode(usuarios[j].Email)).Replace("[descripcionVivienda]", HttpUtility.HtmlEncode(vivienda.DescripcionVivienda)).Replace("[linkDetalleVivienda]", url);


                            mail.IsBodyHtml = true;
                            mail.Body = html;


                            smtp.Send(mail);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Renders the upload widget into ViewData on every call; when myuploader has a value it
        /// holds upload GUIDs separated by '/', each resolved to a temporary uploaded file and
        /// stored for the listing in the session.
        /// </summary>
        public ActionResult selecting_multiple_files(string myuploader) 
        {
            using (CuteWebUI.MvcUploader uploader = new CuteWebUI.MvcUploader(System.Web.HttpContext.Current))
            {
                // Files are posted to UploadHandler.ashx under the application root, and the
                // widget offers only the listed image extensions.
                uploader.UploadUrl = Response.ApplyAppPathModifier("~/UploadHandler.ashx");
                uploader.Name = "myuploader";
                uploader.AllowedFileExtensions = "*.jpg,*.gif,*.png,*.bmp";
                uploader.MultipleFilesUpload = true;
                uploader.InsertButtonID = "uploadbutton";
                ViewData["uploaderhtml"] = uploader.Render();

                if (!string.IsNullOrEmpty(myuploader))
                {
                    // Sin vivienda en la sesión no hay dónde guardar las fotos
                    if (Session["idVivienda"] == null)
                    {
                        return RedirectToAction("Index");
                    }
                    List<string> uploadedFileName = new List<string>();
                    string[] fileGUIDs = myuploader.Split('/');
                    foreach (string fileGuid in fileGUIDs)
                    {
                        // new Guid throws FormatException on any entry that is not a GUID, such as
                        // the empty entry left by a trailing '/'.
                        Guid uploadedFileGUID = new Guid(fileGuid);
                        CuteWebUI.MvcUploadFile file = uploader.GetUploadedFile(uploadedFileGUID);
                        if (file != null)
                        {
                            // Only the listed extensions are refused, and any other passes; the
                            // temporary file is deleted before the exception, while files handled
                            // earlier in this loop stay saved.
                            if (Path.GetExtension(file.FileName).Equals(".zip",
                                StringComparison.OrdinalIgnoreCase)
                            || Path.GetExtension(file.FileName).Equals(".rar",
                            StringComparison.OrdinalIgnoreCase)
                            || Path.GetExtension(file.FileName).Equals(".txt",
                            StringComparison.OrdinalIgnoreCase)
                            || Path.GetExtension(file.FileName).Equals(".exe",
                            StringComparison.OrdinalIgnoreCase)
                            || Path.GetExtension(file.FileName).Equals(".doc",
                            StringComparison.OrdinalIgnoreCase)
                            || Path.GetExtension(file.FileName).Equals(".docx",
                            StringComparison.OrdinalIgnoreCase)
                            || Path.GetExtension(file.FileName).Equals(".pdf",
                            StringComparison.OrdinalIgnoreCase))
                            {
                                file.Delete();
                                throw new Exception("No se acepta el formato "+ Path.GetExtension(file.FileName) + "como imagen valida");
                            }
                            else
                            {
                                string idVivienda = Session["idVivienda"] as string;
                                
                                // Every "bin" in the assembly directory is replaced by "Images"
                                // and the listing id is appended, so pictures for listing 12 land
                                // in an Images\12 folder beside bin.
                                string directorio = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase).Replace(@"file:\", "").Replace("file:", "").Replace("bin", "Images"), idVivienda ?? "");

                                //Comprobamos que el directorio exista
                                if (!Directory.Exists(directorio))
                                {
                                    //Si no existe, lo creamos
                                    Directory.CreateDirectory(directorio);
                                }

                                // Ruta holds the web-relative "Images/{id}/{name}" and CopyTo gets
                                // it rooted with "~/"; two files with the same name for one
                                // listing map to the same path.
                                string ruta = "Images/" + idVivienda + "/" + file.FileName;
                                file.CopyTo("~/" + ruta);

                                Imagen imgenTmp = new Imagen();
                                imgenTmp.Ruta = ruta;
                                db.Imagen.Add(imgenTmp);
                                // Saved first so the generated IdImagen can fill the link row.
                                db.SaveChanges();

                                ImagenEnVivienda imagenVivienda = new ImagenEnVivienda();
                                imagenVivienda.IdImagen = imgenTmp.IdImagen;
                                // The earlier null check guarantees the session key exists when
                                // this parse runs.
                                imagenVivienda.IdVivienda = int.Parse(idVivienda);
                                db.ImagenEnVivienda.Add(imagenVivienda);
                                db.SaveChanges();

                                uploadedFileName.Add(file.FileName);
                            }
                        }
                    }

                    // The message lists only the files that were stored.
                    if (uploadedFileName.Count > 0)
                    {
                        ViewData["UploadedMessage"] = string.Join(",", uploadedFileName.ToArray()) + " procesado/s correctamente.";
                    }
                }
            }

            return View();
        }

        [HttpPost]
        public ActionResult Contactar(int idVivienda, string texto)
        {
            // The sender address is the caller's authentication name, so MailAddress throws unless
            // that name is a valid email address.
            Vivienda vivienda = db.Vivienda.Find(idVivienda);
            if (vivienda == null)
            {
                return HttpNotFound();
            }
            // The owner is found by the listing's IdUsuario; its Email becomes the recipient.
            Usuario usuario = db.Usuario.Find(vivienda.IdUsuario);

            string userFrom = HttpContext.User.Identity.Name;
            MailMessage mail = new MailMessage();

            // Same appSettings keys and parsing rules as the alert mail.
            SmtpClient smtp = new SmtpClient();  
            smtp.Port = Int32.Parse(ConfigurationManager.AppSettings["PuertoCorreo"]);
            smtp.Host = ConfigurationManager.AppSettings["ServidorCorreo"];
            smtp.Timeout = 10000;
            smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
            smtp.UseDefaultCredentials = false;
            smtp.Credentials = new NetworkCredential(ConfigurationManager.AppSettings["CorreoIntercambiaCasa"], ConfigurationManager.AppSettings["PasswordIntercambiaCasa"]);
            smtp.EnableSsl = Boolean.Parse(ConfigurationManager.AppSettings["SslCorreo"]);

            mail.From = new MailAddress(userFrom, userFrom);
            mail.To.Add(new MailAddress(usuario.Email));
            mail.Subject = "Solicitud de contacto de su vivienda del usuario: " + usuario.Email;

            //Cargamos platilla modelo html de mail de contacto de una vivienda
            string path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase).Replace(@"file:\", "").Replace("file:", ""), @"Content\HtmlModels\MailContacto.html");
            // MailContacto.html is located by the same assembly-directory rule as the alert
            // template.
            string html = System.IO.File.ReadAllText(path);

            // All four placeholders receive HTML-encoded values, including the caller's free text.
            html = html.Replace("[nombreUsuario]", HttpUtility.HtmlEncode(usuario.Nombre)).Replace("[usuarioContacto]", HttpUtility.HtmlEncode(userFrom)).Replace("[descripcionVivienda]", HttpUtility.HtmlEncode(vivienda.DescripcionVivienda)).Replace("[textoContacto]", HttpUtility.HtmlEncode(texto));

            mail.IsBodyHtml = true;
            mail.Body = html;


            smtp.Send(mail);

            // The confirmation shown to the caller repeats their own address as the reply
            // destination.
            return Json("Email enviado correctamente. Si el propietario le interesa le responderá vía email a su correo: " + userFrom);
        }

        //
        // GET: /Vivienda/Delete/5

        public ActionResult Delete(int id = 0)
        {
            // Missing listings and listings of other users both give a 404, so the two cases look
            // the same to the caller.
            Vivienda vivienda = db.Vivienda.Find(id);
            if (vivienda == null || !PerteneceAlUsuario(vivienda))
            {
                return HttpNotFound();
            }
            return View(vivienda);
        }

        //
        // POST: /Vivienda/Delete/5

        [HttpPost, ActionName("Delete")]
        public ActionResult DeleteConfirmed(int id)
        {
            // Ownership is checked again because the confirmation form can be posted without the
            // GET step.
            Vivienda vivienda = db.Vivienda.Find(id);
            if (vivienda == null || !PerteneceAlUsuario(vivienda))
            {
                return HttpNotFound();
            }
            try
            {
                // Link rows go before the listing row; each removal is saved separately, so a
                // failure partway leaves the earlier removals committed.
                List<InstalacionEnVivienda> instalacionesVivienda = db.InstalacionEnVivienda.Where(i => i.IdVivienda == vivienda.IdVivienda).ToList();
                foreach (var item in instalacionesVivienda)
                {
                    db.InstalacionEnVivienda.Remove(item);
                    db.SaveChanges();
                }

                List<ImagenEnVivienda> imagenesVivienda = db.ImagenEnVivienda.Where(i => i.IdVivienda == vivienda.IdVivienda).ToList();
                foreach (var item in imagenesVivienda)
                {
                    // Each image row and its link row are removed together in one save.
                    Imagen imagen = db.Imagen.Find(item.IdImagen);
                    db.Imagen.Remove(imagen);
                    db.ImagenEnVivienda.Remove(item);
                    db.SaveChanges();
                }

                // Same folder rule as the upload step; the folder and its files are deleted
                // recursively before the listing row is removed.
                string directorio = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase).Replace(@"file:\", "").Replace("file:", "").Replace("bin", "Images"), vivienda.IdVivienda.ToString());
                if (Directory.Exists(directorio))
                {
                    Directory.Delete(directorio, true);
                }

                db.Vivienda.Remove(vivienda);
                db.SaveChanges();
            }
            catch (DbUpdateException ex)
            {
                // Only DbUpdateException is caught and shown as the innermost message; file-system
                // and other errors propagate.
                ModelState.AddModelError("", ex.GetBaseException().Message);
                return View(vivienda);
            }
            return RedirectToAction("Index");
        }

        /// <summary>
        /// True only when the authenticated name matches a user whose id equals the listing's
        /// IdUsuario; anonymous callers always get false.
        /// </summary>
        private bool PerteneceAlUsuario(Vivienda vivienda)
        {
            Usuario usuarioTemp = db.Usuario.FirstOrDefault(u => u.Email == HttpContext.User.Identity.Name);
            return usuarioTemp != null && vivienda.IdUsuario == usuarioTemp.IdUsuario;
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the shared context before the base controller's own disposal.
            db.Dispose();
            base.Dispose(disposing);
        }
    }
}
