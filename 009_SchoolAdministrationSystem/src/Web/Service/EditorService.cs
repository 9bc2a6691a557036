/*
 * Handles media uploads and deletions for an editor through two routed endpoints that share the
 * wwwroot/files folder under the current directory. Upload takes the first posted file, checks its
 * size and extension, saves it under a GUID-prefixed name and returns an absolute URL plus a media
 * type. Remove takes such a URL or path back, reduces it to a bare file name and deletes the
 * matching file in the same folder. Both report rejected input through the JsonResponse they are
 * given.
 */
using Microsoft.AspNetCore.Http;
using PelvoNia.Web.TELLETIX;
using PelvoNia.Web.TELLETIX.Http;
using System;
using System.IO;
using System.Linq;
using Web.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Route = PelvoNia.Web.TELLETIX.Route;
using FormFileCollection = PelvoNia.Web.TELLETIX.FormFileCollection;

namespace Web.Service
{
    [PelvoNia.Web.TELLETIX.Service]
    public class EditorService
    {
        /// <summary>
        /// Writes the stream's whole buffer into wwwroot/files under a GUID-prefixed copy of
        /// fileName, creating the folder when absent, and returns the generated name.
        /// </summary>
        private string generateFileName(MemoryStream ms,string fileName)
        {
            // 确保目录存在
            string dirPath = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "files");
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }

            // 先生成一次文件名并尝试写入
            string generatedFileName = Guid.NewGuid().ToString() + "_" + fileName;
            string fullPath = Path.Combine(dirPath, generatedFileName);
            // A collision is checked only once; the second GUID is used without checking again,
            // and WriteAllBytes overwrites any existing file.
            if (System.IO.File.Exists(fullPath))
            {
                generatedFileName = Guid.NewGuid().ToString() + "_" + fileName;
                fullPath = Path.Combine(dirPath, generatedFileName);
            }
            System.IO.File.WriteAllBytes(fullPath, ms.ToArray());
            // 返回生成的文件名
            return generatedFileName;
        }
        private string getFilePath(string pathUrl)
        {

            string fileName = Path.GetFileName(pathUrl);
            return Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "files", fileName);
        }

        [Route("/editor/upload", RouteMethod.GET, Method = RouteMethod.POST, EnableAntiforgery = true, EnableAuthorization=true, AccessRole ="")]
        public JsonResponse Upload(Models.Editor model, JsonResponse response, TELLETIXContext context)
        {
           
           FormFileCollection files = model.Files;
            Console.WriteLine(files?.Count() ?? 0);
            // A null or empty collection ends the call with Status false before any disk access.
            if (files is null || files.Any() == false)
            {
                response.Status = false;
                response.Message = "No file uploaded";
                return response;
            }

            // Only the first file is handled; any further files in the request are ignored.
            var file = files.First();
            // 50 * 1024 * 1024 = 52,428,800 bytes; a file of exactly that size is accepted.
            long maxSize = 50 * 1024 * 1024;
            if (file.Length > maxSize)
            {
                response.Status = false;
                response.Message = "File too large (max 50MB)";
                return response;
            }

            
            string[] allowedExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".mp4", ".webm", ".ogg", ".mp3", ".wav" };
            // The extension comes from the client's file name and is lowercased, so "Clip.MP4"
            // yields ".mp4" and passes; a name with no extension yields an empty string, which the
            // list rejects.
            string ext = Path.GetExtension(file.FileName).ToLower();
            Console.WriteLine("Extension:"+ext);
            if (!allowedExtensions.Contains(ext))
            {
                response.Status = false;
                response.Message = "Invalid file type";
                return response;
            }

           
            string folder = Path.Combine(Directory.GetCurrentDirectory(),  "wwwroot", "files");
            if (!Directory.Exists(folder)) 
            {
                Directory.CreateDirectory(folder);
            }
            Console.WriteLine("Folder:"+folder);
            string safeName = Path.GetFileNameWithoutExtension(file.FileName);
            // For "holiday photo.JPG" this gives "{guid}_holiday photo.jpg": the stem keeps its
            // case and spaces, only the extension is lowercased, and the GUID keeps names from
            // colliding.
            string uniqueName = $"{Guid.NewGuid()}_{safeName}{ext}"; 
            string filePath = Path.Combine(folder, uniqueName);
            Console.WriteLine("full path:"+filePath);
            // 保存文件
            using (var stream = new FileStream(filePath, FileMode.Create))
            {
                // FileMode.Create truncates any existing file of the same name before this single
                // write.
                stream.Write(file.ContentStream.ToArray()); 
            }

            // 返回类型判断
            string type = "file";
            // Every allowed extension maps to a type here: .ogg is always treated as video, never
            // audio, so "file" remains only as a default.
            if (ext.StartsWith(".jpg") || ext == ".jpeg" || ext.StartsWith(".png") || ext.StartsWith(".gif"))
            {
                type = "image";
            }
            else if (ext == ".mp4" || ext == ".webm" || ext == ".ogg")
            {
                type = "video";
            }
            else if (ext == ".mp3" || ext == ".wav")
            {
                type = "audio";
            }
            // 生成绝对 URL
            var request = context.HttpContext.Request;
            // Scheme and host come from the incoming request, so the URL points at whatever host
            // name the client used.
            string baseUrl = $"{request.Scheme}://{request.Host}";
            string fileUrl = baseUrl + "/files/" + uniqueName;

                Console.WriteLine("fileUrl:"+fileUrl);
            Console.WriteLine("type:"+type);
              // On success only Data is set; Status and Message stay as the response arrived.
              response.Data = new { file_path = fileUrl, file_type = type };
              return response;
        }
      

        /// <summary>
        /// Takes back the file_path that Upload returned.
        /// </summary>
        [Route("/editor/remove", RouteMethod.GET, Method = RouteMethod.POST, EnableAntiforgery = true,EnableAuthorization=true,AccessRole ="")]
        public JsonResponse Remove(Models.Editor model, JsonResponse response, TELLETIXContext context)
        {
            // Null, empty or whitespace-only paths are rejected before touching the disk.
            if (string.IsNullOrWhiteSpace(model.FilePath))
            {
                response.Status = false;
                response.Message = "Invalid file path";
                return response;
            }

            try
            {
                // 从传过来的完整 URL 中取文件名
                string fileName = Path.GetFileName(model.FilePath);
                string folder = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "files");
                // Path.GetFileName drops any directories, so "../x" or a full URL still resolves
                // to a name directly inside the files folder.
                string filePath = Path.Combine(folder, fileName);

                if (System.IO.File.Exists(filePath))
                {
                    System.IO.File.Delete(filePath);
                    response.Data = true;
                    response.Message = "File deleted";
                }
                else
                {
                    // A missing file is not treated as an error: Status is left as it was, and
                    // Data false tells the caller nothing was deleted.
                    response.Data = false;
                    response.Message = "File not found";
                }
            }
            catch (Exception ex)
            {
                // Any exception from the lookup or deletion, such as denied access, becomes Status
                // false carrying the exception's message.
                response.Status = false;
                response.Message = ex.Message;
            }

            return response;
        }
    }
}
