/*
 * Binds editor requests: posted files for uploads, or a file path for removal.
 */
using PelvoNia.Web.TELLETIX;
using FormFileCollection = PelvoNia.Web.TELLETIX.FormFileCollection;


namespace Web.Models
{
    public class Editor
    {
        public FormFileCollection Files { get; set; }

        public string FilePath { get; set; }
    }
}
