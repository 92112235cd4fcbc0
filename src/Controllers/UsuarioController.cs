/*
 * Manages user accounts: login by email and hashed password, self-registration with a welcome
 * email, logout, and admin-only listing, editing and deletion. After login the role name is kept
 * in Session["Rol"]. EsAdministrador reads it to gate the admin actions, and Registration reads it
 * to decide whether a role chosen on the form is honoured. Login sets both a request principal and
 * a forms authentication cookie, and LogOut clears both the cookie and the session role. The
 * controller holds one DataBase context for its lifetime and disposes it, while Isvalid opens its
 * own short-lived context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using IntercambiaCasa.Models;

using System.Security.Principal;
using System.Net.Mail;
using System.Net;
using System.IO;
using System.Data.Entity.Validation;
using System.Configuration;
using System.Reflection;
namespace IntercambiaCasa.Controllers
{
    public class UsuarioController : Controller
    {
        /// <summary>
        /// Shared by every action of this controller instance and released in Dispose.
        /// </summary>
        private DataBase db = new DataBase();

        // GET: /Usuario/
        public ActionResult Index()
        {
            // Only a session whose stored role is exactly "Administrador" passes, so anonymous
            // callers also get a 401.
            if (!EsAdministrador())
            {
                return new HttpUnauthorizedResult();
            }

            // The inner join keeps only users whose IdRol matches an existing Rol row, and the
            // projection returns the user rather than the role.
            var usuario = db.Usuario.Join(db.Rol, u => u.IdRol, r => r.IdRol, (u, r) => u);

            return View(usuario.ToList());
        }
        // Invocamos el men perfil de usuario
        [HttpGet]
        public ActionResult logIn()
        {
            return View();

        }

        [HttpPost]
        public ActionResult logIn(Usuario Usuario)
        {
            // Comprobamos si el email está null

            if(Usuario.Email == null)
            {
                // An empty key makes this a model-level error for the validation summary; the
                // branches are exclusive, so only the first missing field is reported.
                ModelState.AddModelError("", "Por favor, informe el correo electrónico con el cuál se registró");
            }

            else if (Usuario.Password == null)
            {
                ModelState.AddModelError("", "Por favor, informe la contraseña con la cuál se registró");
            }

            else
            {
                //Comprobamos si metió bien la contraseña y el email
                if (Isvalid(ref Usuario))
                {
                    // Recogemos que tipo de rol es el usuario
                    Rol rol = db.Rol.FirstOrDefault(r => r.IdRol == Usuario.IdRol);

                    // Le indicamos en la sesión el rol y el email del usuario
                    HttpContext.User = new GenericPrincipal(new GenericIdentity(Usuario.Email), new[] { rol.Nombre });
                    // HttpContext.User above lasts only for this request, whereas the session
                    // value carries the role to later requests.
                    Session["Rol"] = rol.Nombre;
                    // Creamos la cookie de autorización
                    System.Web.Security.FormsAuthentication.SetAuthCookie(Usuario.Email, false);
                    // The cookie is non-persistent (false), so it ends with the browser session.
                    return RedirectToAction("Index", "Buscador");
                }
                // Si los datos no son correctos, devolvemos el modelo
            }
            // On failure the form is shown again with errors; when the email matched but the
            // password did not, Isvalid has already swapped in the stored record.
            return View(Usuario);
        }

        // Invocamos el registro
        public ActionResult Registration()
        {
            return View();
        }

        //Comprobamos errores en el proceso
        [HttpPost]
        public ActionResult Registration(Usuario Usuario)
        {
            if (ModelState.IsValid)
            {
                // Email uniqueness is checked before inserting; a match adds two summary errors
                // and saves nothing.
                Usuario existente = db.Usuario.FirstOrDefault(u => u.Email == Usuario.Email);
                if (existente != null)
                {
                    ModelState.AddModelError("", "El correo electrónico informado ya existe en el sistema.");
                    ModelState.AddModelError("", "Por favor, diríjase a 'Identificación' e informe su correo electrónico y password para identificarse");
                }
                else
                {                    
                    // This is the role of whoever is logged in now, not of the account being
                    // created, and it is null for anonymous visitors.
                    var nombreRol = Session["Rol"] as String;
                 
                    // Only an admin may pick the role through the form; if Rol.Nombre is null, the
                    // bound IdRol is kept as posted.
                    if (nombreRol == "Administrador")
                    {
                        // si se hace de manera manual, lo tiene que insertar manualmente
                        if (Usuario.Rol.Nombre != null)
                        {
                            // Looking the role up by name and copying both the navigation property
                            // and the key keeps the two in agreement.
                            Rol rol = db.Rol.FirstOrDefault(r => r.Nombre == Usuario.Rol.Nombre);
                            Usuario.Rol = rol;
                            Usuario.IdRol = rol.IdRol; 
                        }
                    }
                    else
                    {
                        // Any non-admin registration gets the "Usuario" role whatever was posted.
                        Usuario.Rol = db.Rol.FirstOrDefault(r=>r.Nombre == "Usuario");
                    }

                    // guardamos en la BBDD con el hash de la contraseña
                    Usuario.Password = System.Web.Helpers.Crypto.HashPassword(Usuario.Password);
                    // The password was replaced by its salted hash just above, and Isvalid later
                    // checks logins against this hash.
                    db.Usuario.Add(Usuario);
                    try
                    {
                        // Saving comes first, so the account exists even if sending the mail
                        // fails; only DbEntityValidationException is caught here.
                        db.SaveChanges();

                        // Proceso para notificar por correo que se ha creado la cuenta

                        MailMessage mail = new MailMessage();
                        SmtpClient smtp = new SmtpClient();
                        // Port and SSL flag are parsed from appSettings, and a missing or
                        // malformed value throws at this point.
                        smtp.Port = Int32.Parse(ConfigurationManager.AppSettings["PuertoCorreo"]);
                        smtp.Host = ConfigurationManager.AppSettings["ServidorCorreo"];
                        // Timeout is in milliseconds, so 10 seconds.
                        smtp.Timeout = 10000;
                        smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
                        smtp.UseDefaultCredentials = false;
                        // The same setting serves as the SMTP login and as the From address below.
                        smtp.Credentials = new NetworkCredential(ConfigurationManager.AppSettings["CorreoIntercambiaCasa"], ConfigurationManager.AppSettings["PasswordIntercambiaCasa"]);
                        smtp.EnableSsl = Boolean.Parse(ConfigurationManager.AppSettings["SslCorreo"]);

                        // The second argument is only the display name.
                        mail.From = new MailAddress(ConfigurationManager.AppSettings["CorreoIntercambiaCasa"], "noContestar@intercambiacasa.example");

                        mail.To.Add(new MailAddress(Usuario.Email));
                        mail.Subject = "Bienvenido a IntercambiaCasa";

                        // Leemos el fichero del HTML para que coja el estilo de HTML

                        string path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase).Replace(@"file:\", "").Replace("file:", ""), @"Content\HtmlModels\MailBienvenido.html");

                        string html = System.IO.File.ReadAllText(path);
                        // Values are HTML-encoded so characters like < or & in names do not break
                        // the markup; for example, "Ana" and "Gil" fill [nombreUsuario] with "Ana
                        // Gil".
                        html = html.Replace("[nombreUsuario]", HttpUtility.HtmlEncode(Usuario.Nombre + " " + Usuario.Apellidos)).Replace("[mailUsuario]", HttpUtility.HtmlEncode(Usuario.Email));

                        mail.IsBodyHtml = true;

                        // Cargamos el fichero
                        mail.Body = html;
                        // Enviamos el correo
                        smtp.Send(mail);

                        // The view shows these messages only on success; after a caught error they
                        // stay unset.
                        ViewBag.Mensaje = "En breve, recibirás un correo electrónico de bienvenida, recordandote tus credeciales";
                        ViewBag.Link = "Ahora ¡Identifícate!";
                    }

                    
                    catch (DbEntityValidationException)
                    {
                        //Ocurrio un error
                        ModelState.AddModelError("Error", "Ha ocurrido un error en el sistema por favor, reintentelo de nuevo");
                    }

                    // Returns the view without a model both after success and after a validation
                    // error.
                    return View();
                }
            }
            // Reached when the model is invalid or the email already exists.
            return View();

        }
        //Salir del Logeo
        public ActionResult LogOut()
        {
            // Once the cookie and session role are gone, EsAdministrador fails from the next
            // request on.
            System.Web.Security.FormsAuthentication.SignOut();
            Session["Rol"] = null;
            return RedirectToAction("Index", "Buscador");

        }
        //Comprobar que la contraseña y el Email son correctos y se mete dentro
        private bool Isvalid(ref Usuario Usuario)
        {
            // Becomes true only when the email exists and the hash matches.
            bool isvalid = false;
            string mail = Usuario.Email;
            string password = Usuario.Password;
            using (var db = new DataBase())
            {
                // Reassigns the ref parameter, so on a match logIn receives the stored entity with
                // its IdRol for the role lookup; with no match, the caller's variable becomes
                // null.
                Usuario = db.Usuario.FirstOrDefault(u => u.Email == mail);
                if (Usuario != null)
                {
                    // The stored hash goes first and the typed plain password second.
                    if (System.Web.Helpers.Crypto.VerifyHashedPassword(Usuario.Password, password))
                    {
                        isvalid = true;
                    }
                    else
                    {
                        ModelState.AddModelError("", "El password informado no es el correcto. Inténtelo de nuevo.");
                    }
                }
                else
                {
                    ModelState.AddModelError("", "El correo electrónico informado no existe. Inténtelo de nuevo.");
                }
            }
            return isvalid;
        } 

        private bool EsAdministrador()
        {
            // A missing or non-string session value becomes null through "as", which never equals
            // "Administrador".
            return Session["Rol"] as String == "Administrador";
        }

        // GET: /Usuario/Delete/5

        public ActionResult Delete(int id = 0)
        {
            if (!EsAdministrador())
            {
                return new HttpUnauthorizedResult();
            }
            // The id defaults to 0 when the route has none, and a key with no row yields 404.
            Usuario usuario = db.Usuario.Find(id);
            if (usuario == null)
            {
                return HttpNotFound();
            }
            return View(usuario);
        }

        // POST: /Usuario/Delete/5

        [HttpPost, ActionName("Delete")]
        public ActionResult DeleteConfirmed(int id)
        {
            if (!EsAdministrador())
            {
                return new HttpUnauthorizedResult();
            }
            Usuario usuario = db.Usuario.Find(id);
            if (usuario == null)
            {
                return HttpNotFound();
            }
            db.Usuario.Remove(usuario);
            try
            {
                // The database may reject the removal; the innermost exception message is then
                // shown on the confirmation view.
                db.SaveChanges();
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateException ex)
            {
                ModelState.AddModelError("", ex.GetBaseException().Message);
                return View(usuario);
            }
            // Only a successful delete returns to the list.
            return RedirectToAction("Index");
        }

        //Formulario para poder editar el usuario

        public ActionResult Edit(int id = 0)
        {
            if (!EsAdministrador())
            {
                return new HttpUnauthorizedResult();
            }
            Usuario usuario = db.Usuario.Find(id);
            if (usuario == null)
            {
                return HttpNotFound();
            }
            return View(usuario);
        }

        // POST: /Usuario/Edit/5

        [HttpPost]
        public ActionResult Edit(Usuario u)
        {
            if (!EsAdministrador())
            {
                return new HttpUnauthorizedResult();
            }
            if (ModelState.IsValid)
            {
                // The role is resolved by the posted name, replacing the bound Rol object so the
                // key and the navigation property match.
                Rol rol = db.Rol.FirstOrDefault(r => r.Nombre == u.Rol.Nombre);
                u.Rol = rol;
                u.IdRol = rol.IdRol; 
                // Marking the detached posted entity Modified attaches it and writes all its
                // columns from the form values.
                db.Entry(u).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
                return RedirectToAction("Index");
            }
            return View(u);
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the shared context; Isvalid's own context is disposed by its using block.
            db.Dispose();
            base.Dispose(disposing);
        }
    }
}
