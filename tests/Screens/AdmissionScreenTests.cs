/*
 * Tests the admission screen and its POST endpoints end to end through SchoolFixture, which gives
 * the program an empty database per test class. Apply posts the create form as a registrar and
 * returns the new admission ID. Most tests then look for that ID in what search, the filters and
 * paging answer, read through the Post and Each helpers. All tests in the class share one
 * database, so checks use Contains or lower bounds rather than exact counts wherever other tests'
 * rows could show up. Role gating is checked with a second client signed in under the Teacher
 * role.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Backend.Tests.Program;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using PelvoNia.EntityFramework;
using SchoolAdministrationSystem.ResponseModels;
using Xunit;

namespace Backend.Tests.Screens
{
    public class AdmissionScreenTests : IClassFixture<SchoolFixture>
    {
        private readonly SchoolFixture school;
        private readonly HttpClient registrar;

        public AdmissionScreenTests(SchoolFixture school)
        {
            this.school = school;
            // xUnit builds a new instance per test, so each test gets a fresh client signed in
            // under role SR.
            registrar = school.SignedInClient("ada", "SR");
        }

        /// <summary>
        /// An application for "{name}", {name}@school.test, in Lagos, Nigeria, as the create form posts it.
        /// </summary>
        private async Task<string> Apply(string name, string state = "Lagos", string enrollmentType = "Day", string disability = "No")
        {
            // Posts every field the create form sends. Callers vary only the name, state,
            // enrollment type and disability, so the filter tests can target one value.
            var added = await registrar.Post("/admission/add", ("ClassID", "jss1"), ("ClassName", "JSS 1"), ("FullName", name), ("EmailAddress", name + "@school.test"),
                ("PhoneNumber", "0800"), ("DateOfBirth", "2012-03-04"), ("Gender", "Female"), ("Country", "Nigeria"), ("State", state),
                ("EnrollmentType", enrollmentType), ("Disability", disability));
            Assert.True(added.GetProperty("status").GetBoolean(), added.ToString());
            // The ID is read from the add response and is the key every later call uses.
            return added.GetProperty("data").GetProperty("admissionID").GetString();
        }

        [Fact]
        public async Task TheScreenRendersTheApplicationsTheCountriesAndTheRoleGatedButtons()
        {
            // No screen writes classes, so one is seeded directly through the fixture's context,
            // and the page must list it as an option.
            school.Open().ClassCurrs.Add(new ClassCurr { ClassID = "jss2", Name = "JSS 2" });
            await Apply("Rendered Applicant");

            var response = await registrar.GetAsync("/Admission");
            var html = await response.Content.ReadAsStringAsync();
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("Admission(s)", html);
            Assert.Contains("Rendered Applicant", html);
            Assert.Contains(">JSS 2</option>", html);
            Assert.Contains(">Nigeria</option>", html);
            // States of a country other than the applicant's are rendered too.
            Assert.Contains(">Ashanti</option>", html);
            Assert.Contains("Create New", html);

            var teacher = await school.SignedInClient("bo", "Teacher").GetStringAsync("/Admission");
            // Under the Teacher role the page renders without the create button or the search box.
            Assert.DoesNotContain("Create New", teacher);
            Assert.DoesNotContain("searchInput", teacher);
        }

        [Fact]
        public async Task AnApplicationIsAddedPendingAndAMissingFieldIsRefused()
        {
            var id = await Apply("Ada Obi");
            var got = (await registrar.Post("/admission/get", ("AdmissionID", id))).GetProperty("data");
            Assert.Equal("Pending", got.GetProperty("status").GetString());
            Assert.StartsWith("2012-03-04", got.GetProperty("dateOfBirth").GetString());

            var refused = await registrar.Post("/admission/add", ("FullName", "No Class"), ("DateOfBirth", "2012-03-04"));
            Assert.False(refused.GetProperty("status").GetBoolean());
            // A post lacking ClassID is refused with a message naming that field.
            Assert.Contains("ClassID is required", refused.GetProperty("message").GetString());
        }

        [Fact]
        public async Task EachRequestResolvesTheServiceWithItsOwnDependencies()
        {
            int made = 0;
            // A copy of the host registers a counting transient DatabaseOptions factory, so every
            // resolution bumps the counter.
            using var counted = school.WithWebHostBuilder(b => b.ConfigureTestServices(s => s.AddTransient(x =>
            {
                System.Threading.Interlocked.Increment(ref made);
                return new DatabaseOptions { ConnectionString = school.Database.ConnectionString("School") };
            })));
            var client = counted.CreateClient();
            await client.Post("/admission/search", ("Search", "x"));
            int afterOne = made;
            await client.Post("/admission/search", ("Search", "x"));
            await client.Post("/admission/search", ("Search", "x"));
            // The first request may include startup resolutions, so counting starts after it. Each
            // later request must then resolve exactly one new options object.
            Assert.Equal(afterOne + 2, made);
        }

        [Fact]
        public async Task AJsonBodyBindsToTheRouteModel()
        {
            var id = await Apply("Json Applicant", state: "Kwara");
            // The filter is posted as a JSON body instead of a form.
            var response = await registrar.PostAsync("/admission/getbystate", new StringContent("{\"State\":\"Kwara\"}", System.Text.Encoding.UTF8, "application/json"));
            var found = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
            // Only this test uses that state, so exactly this one ID comes back.
            Assert.Equal(new[] { id }, found.Each("admissionID"));
        }

        [Fact]
        public async Task SearchFindsByNameOrEmailAndAnUnknownValueFindsNothing()
        {
            var id = await Apply("Searched Applicant");
            // A lower-case part of the name matches, and so does a leading part of the email
            // address.
            Assert.Contains(id, (await registrar.Post("/admission/search", ("Data", "searched"))).Each("admissionID"));
            Assert.Contains(id, (await registrar.Post("/admission/search", ("Data", "Searched Applicant@school"))).Each("admissionID"));
            var none = await registrar.Post("/admission/search", ("Data", "nobody at all"));
            // A search with no match still reports success, with an empty list.
            Assert.True(none.GetProperty("status").GetBoolean(), none.ToString());
            Assert.Empty(none.Each("admissionID"));
        }

        [Fact]
        public async Task TheFiltersAnswerTheApplicationsWithTheChosenValue()
        {
            var id = await Apply("Filtered Applicant", "Kano", "Boarding", "Yes");
            Assert.Contains(id, (await registrar.Post("/admission/getbystate", ("State", "Kano"))).Each("admissionID"));
            Assert.DoesNotContain(id, (await registrar.Post("/admission/getbystate", ("State", "Lagos"))).Each("admissionID"));
            Assert.Contains(id, (await registrar.Post("/admission/getbyenrollmenttype", ("EnrollmentType", "Boarding"))).Each("admissionID"));
            Assert.Contains(id, (await registrar.Post("/admission/getbydisability", ("Disability", "Yes"))).Each("admissionID"));
            Assert.Contains(id, (await registrar.Post("/admission/getbystatus", ("Status", "Pending"))).Each("admissionID"));
            Assert.DoesNotContain(id, (await registrar.Post("/admission/getbystatus", ("Status", "Accepted"))).Each("admissionID"));
        }

        [Fact]
        public async Task PagingAnswersTenRowsAPageAndPrevAndNextMoveByOne()
        {
            // Eleven applications guarantee a second page, whatever other tests have added.
            for (int i = 0; i < 11; i++) await Apply("Paged Applicant " + i);
            var first = (await registrar.Post("/admission/paging", ("Data", "1"))).Each("admissionID").ToList();
            var second = (await registrar.Post("/admission/paging", ("Data", "2"))).Each("admissionID").ToList();
            Assert.Equal(10, first.Count);
            Assert.NotEmpty(second);
            Assert.Empty(first.Intersect(second));
            // Next from page 1 answers page 2, and prev from page 2 answers page 1.
            Assert.Equal(second, (await registrar.Post("/admission/next", ("Data", "1"))).Each("admissionID"));
            Assert.Equal(first, (await registrar.Post("/admission/prev", ("Data", "2"))).Each("admissionID"));
        }

        [Fact]
        public async Task UpdateChangesTheStatusWhichTheStatsCount()
        {
            var id = await Apply("Accepted Applicant");
            var updated = await registrar.Post("/admission/update", ("AdmissionID", id), ("FullName", "Accepted Applicant"), ("DateOfBirth", "2012-03-04"), ("Status", "Accepted"), ("Note", ""));
            Assert.True(updated.GetProperty("status").GetBoolean(), updated.ToString());
            Assert.Equal("Accepted", (await registrar.Post("/admission/get", ("AdmissionID", id))).GetProperty("data").GetProperty("status").GetString());
            // Stats are keyed by status name. Other tests may also accept applications, hence a
            // lower bound.
            Assert.True((await registrar.Post("/admission/getstats")).GetProperty("data").GetProperty("Accepted").GetDecimal() >= 1);
            // A Teacher may not update an application.
            Assert.Contains("not permitted", (await school.SignedInClient("bo", "Teacher").Post("/admission/update", ("AdmissionID", id), ("Status", "Rejected"))).GetProperty("message").GetString());
        }

        [Fact]
        public async Task DeleteRemovesTheApplication()
        {
            var id = await Apply("Removed Applicant");
            Assert.True((await registrar.Post("/admission/delete", ("AdmissionID", id))).GetProperty("status").GetBoolean());
            Assert.Contains("can not be found", (await registrar.Post("/admission/get", ("AdmissionID", id))).GetProperty("message").GetString());
            // Deleting again fails because the row is gone.
            Assert.False((await registrar.Post("/admission/delete", ("AdmissionID", id))).GetProperty("status").GetBoolean());
        }

        [Fact]
        public async Task GetStateAnswersTheStatesOfTheChosenCountry()
        {
            var states = (await registrar.Post("/admission/getstate", ("Country", "Ghana"))).Each("name");
            Assert.Contains("Ashanti", states);
            Assert.DoesNotContain("Lagos", states);
            // An unknown country answers an empty list rather than an error.
            Assert.Empty((await registrar.Post("/admission/getstate", ("Country", "Atlantis"))).Each("name"));
        }
    }
}
