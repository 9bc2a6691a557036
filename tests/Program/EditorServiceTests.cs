/*
 * Tests the program's editor upload and remove endpoints and its HSTS header, hosted in-process by
 * ProgramFixture. Requests go through clients from SignedInClient, so the sign-in, role and
 * antiforgery checks all run. Responses are JSON with status, data and message, parsed by Json.
 * The refusal tests each drop one precondition (an allowed extension, a signed-in user, the
 * antiforgery token) and expect its message.
 */
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Xunit;

namespace Backend.Tests.Program
{
    public class EditorServiceTests : IClassFixture<ProgramFixture>
    {
        private readonly ProgramFixture program;

        public EditorServiceTests(ProgramFixture program)
        {
            this.program = program;
        }

        private static MultipartFormDataContent Upload(string fileName, byte[] content)
        {
            // Sends the bytes as one multipart part named Files, carrying the given file name.
            return new MultipartFormDataContent { { new ByteArrayContent(content), "Files", fileName } };
        }

        private static async Task<JsonElement> Json(HttpResponseMessage response)
        {
            return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        }

        [Fact]
        public async Task AnUploadedImageIsServedAtItsUrlAndRemoved()
        {
            var client = program.SignedInClient("ada", "Admin");
            var bytes = new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };

            // The upload name has an upper-case extension, while the returned path ends in
            // "_photo.png", so the stored name is prefixed and lower-cased.
            var uploaded = await Json(await client.PostAsync("/editor/upload", Upload("photo.PNG", bytes)));
            Assert.True(uploaded.GetProperty("status").GetBoolean(), uploaded.ToString());
            Assert.Equal("image", uploaded.GetProperty("data").GetProperty("file_type").GetString());
            var url = uploaded.GetProperty("data").GetProperty("file_path").GetString();
            Assert.EndsWith("_photo.png", url);

            var name = Path.GetFileName(url);
            // The file is served under /files/ by name only, and must come back byte for byte.
            Assert.Equal(bytes, await client.GetByteArrayAsync("/files/" + name));

            // Remove takes the full returned path, and data is true when a file was deleted.
            var removed = await Json(await client.PostAsync("/editor/remove", new FormUrlEncodedContent(new[] { new System.Collections.Generic.KeyValuePair<string, string>("FilePath", url) })));
            Assert.True(removed.GetProperty("status").GetBoolean());
            Assert.True(removed.GetProperty("data").GetBoolean());

            // A second remove by bare name still reports status true, but data is false because
            // nothing was left to delete.
            var again = await Json(await client.PostAsync("/editor/remove", new FormUrlEncodedContent(new[] { new System.Collections.Generic.KeyValuePair<string, string>("FilePath", name) })));
            Assert.True(again.GetProperty("status").GetBoolean());
            Assert.False(again.GetProperty("data").GetBoolean());
        }

        [Fact]
        public async Task HstsIsSentOutsideDevelopmentOnly()
        {
            // HSTS is only added to HTTPS responses and is skipped for localhost names, hence an
            // https base address on a non-local host.
            var https = new Microsoft.AspNetCore.Mvc.Testing.WebApplicationFactoryClientOptions { BaseAddress = new System.Uri("https://school.test") };
            using var production = program.WithWebHostBuilder(b => b.UseEnvironment("Production"));

            Assert.True((await production.CreateClient(https).GetAsync("/")).Headers.Contains("Strict-Transport-Security"));
            // The fixture itself runs in the factory's default Development environment, so no
            // header is expected there.
            Assert.False((await program.CreateClient(https).GetAsync("/")).Headers.Contains("Strict-Transport-Security"));
        }

        [Fact]
        public async Task AnUploadOfAnUnlistedTypeIsRefused()
        {
            var response = await Json(await program.SignedInClient("ada", "Admin").PostAsync("/editor/upload", Upload("notes.exe", new byte[] { 1 })));
            Assert.False(response.GetProperty("status").GetBoolean());
            Assert.Contains("Invalid file type", response.GetProperty("message").GetString());
        }

        [Fact]
        public async Task ARequestWithoutSignInIsRefused()
        {
            var response = await Json(await program.SignedInClient(null, null).PostAsync("/editor/upload", Upload("photo.png", new byte[] { 1 })));
            Assert.False(response.GetProperty("status").GetBoolean());
            Assert.Contains("not authorized", response.GetProperty("message").GetString());
        }

        [Fact]
        public async Task ARequestWithoutTheAntiforgeryTokenIsRefused()
        {
            var response = await Json(await program.SignedInClient("ada", "Admin", antiforgery: false).PostAsync("/editor/upload", Upload("photo.png", new byte[] { 1 })));
            Assert.False(response.GetProperty("status").GetBoolean());
            Assert.Contains("Antiforgery", response.GetProperty("message").GetString());
        }
    }
}
