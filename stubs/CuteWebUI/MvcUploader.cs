// Stand-in for CuteWebUI's uploader, a commercial component that no registry serves.
// It offers only the members that ViviendaController calls: the page's file chooser,
// UploadHandler (named by ~/UploadHandler.ashx) that keeps each file under a new GUID
// in a temporary folder, and GetUploadedFile to take the file back by its GUID.
using System;
using System.IO;
using System.Linq;
using System.Web;

namespace CuteWebUI
{
    public class MvcUploader : IDisposable
    {
        private readonly HttpContext context;
        public string UploadUrl { get; set; }
        public string Name { get; set; }
        public string AllowedFileExtensions { get; set; }
        public bool MultipleFilesUpload { get; set; }
        public string InsertButtonID { get; set; }

        public MvcUploader(HttpContext context)
        {
            this.context = context;
        }

        internal static string Carpeta(Guid guid)
        {
            return Path.Combine(Path.GetTempPath(), "MvcUploader", guid.ToString());
        }

        // The chosen files go one by one to UploadUrl; then the page's form is posted
        // with their GUIDs, '/'-separated, in the field named Name.
        public string Render()
        {
            string accept = AllowedFileExtensions.Replace("*", "");
            return "<input type=\"file\" id=\"" + Name + "_archivos\" accept=\"" + accept + "\"" + (MultipleFilesUpload ? " multiple" : "") + " style=\"display:none\" />"
                + "<input type=\"hidden\" name=\"" + Name + "\" id=\"" + Name + "\" />"
                + "<script>(function () { var f = document.getElementById('" + Name + "_archivos'), h = document.getElementById('" + Name + "');"
                + " document.getElementById('" + InsertButtonID + "').onclick = function () { f.click(); return false; };"
                + " f.onchange = function () { Promise.all(Array.from(f.files).map(function (a) { var d = new FormData(); d.append('archivo', a);"
                + " return fetch('" + UploadUrl + "', { method: 'POST', body: d }).then(function (r) { return r.text(); }); }))"
                + ".then(function (g) { h.value = g.join('/'); h.form.submit(); }); }; })();</script>";
        }

        public MvcUploadFile GetUploadedFile(Guid guid)
        {
            string carpeta = Carpeta(guid);
            return Directory.Exists(carpeta) ? new MvcUploadFile(context, carpeta) : null;
        }

        public void Dispose()
        {
        }
    }

    public class MvcUploadFile
    {
        private readonly HttpContext context;
        private readonly string carpeta;
        private readonly string ruta;

        internal MvcUploadFile(HttpContext context, string carpeta)
        {
            this.context = context;
            this.carpeta = carpeta;
            ruta = Directory.GetFiles(carpeta).Single();
        }

        public string FileName
        {
            get { return Path.GetFileName(ruta); }
        }

        public void CopyTo(string destino)
        {
            File.Copy(ruta, context.Server.MapPath(destino), true);
        }

        public void Delete()
        {
            Directory.Delete(carpeta, true);
        }
    }

    public class UploadHandler : IHttpHandler
    {
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            HttpPostedFile archivo = context.Request.Files[0];
            Guid guid = Guid.NewGuid();
            string carpeta = MvcUploader.Carpeta(guid);
            Directory.CreateDirectory(carpeta);
            archivo.SaveAs(Path.Combine(carpeta, Path.GetFileName(archivo.FileName)));
            context.Response.ContentType = "text/plain";
            context.Response.Write(guid.ToString());
        }
    }
}
