/*
 * Holds a form's uploaded files in the order they were added and looks them up by position or
 * field name. ModelActivity fills a collection from a request's files, and FormFile carries each
 * file's metadata and in-memory content.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PelvoNia.Web.TELLETIX
{
    public class FormFileCollection : IEnumerable<FormFile>
    {
        private readonly IList<FormFile> files;

        public FormFileCollection()
        {
            files = new List<FormFile>();
        }

        public void Add(FormFile formFile)
        {
            this.files.Add(formFile);
        }

        public FormFile Get(int index)
        {
            // Out-of-range indexes, negatives included, return null instead of throwing.
            if(index < 0 || index >= files.Count)
            {
                return null;
            }
            return files[index];
        }

        public FormFile Get(string fieldName)
        {
            if(string.IsNullOrEmpty(fieldName))
            {
                return null;
            }

            // Names match without regard to case and the earliest file wins, so with two files
            // under "photo", Get("PHOTO") returns the first one.
            return files.FirstOrDefault(x=>x.FieldName.Equals(fieldName, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator<FormFile> GetEnumerator()
        {
            return files.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class FormFile
    {
        public string FieldName { get; set; }
        public string FileName { get; set; }
        public string Extension { get; set; }
        /// <summary>
        /// ModelActivity leaves the position at the end of the copied data, so a reader seeks to 0
        /// first.
        /// </summary>
        public MemoryStream ContentStream { get; set; }
        public long Length { get; set; }
        public string ContentType { get; set; }
    }
}
