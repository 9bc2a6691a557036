/*
 * Exercises the class-subject screen and its JSON endpoints over HTTP through one shared
 * SchoolFixture, using a client signed in with the Principal role unless a test passes another.
 * Each test first seeds a class, a teacher and numbered subjects under its own name prefix with
 * Seed. It then creates assignments through Add, which builds its form fields from the same prefix
 * so they point at the seeded rows. Forms.Post posts the fields and Forms.Each pulls ids out of
 * the JSON envelope. Because every test writes to the same fixture, list assertions check
 * membership or lower bounds rather than exact totals.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Backend.Tests.Program;
using SchoolAdministrationSystem.ResponseModels;
using Xunit;

namespace Backend.Tests.Screens
{
    /// <summary>
    /// xUnit builds one SchoolFixture for the whole class, so rows added by one test stay visible
    /// to the others; the distinct prefixes ("render", "add", "search", ...) keep them from
    /// colliding.
    /// </summary>
    public class ClassSubjectScreenTests : IClassFixture<SchoolFixture>
    {
        private readonly SchoolFixture school;
        private readonly HttpClient principal;

        public ClassSubjectScreenTests(SchoolFixture school)
        {
            this.school = school;
            // Built per test instance; Add and the posts below fall back to this client when no
            // other is given.
            principal = school.SignedInClient("ada", "Principal");
        }

        /// <summary>
        /// A class "{name}-class" with subjects "{name}-subject{i}" and a teacher "{name}-teacher".
        /// </summary>
        private void Seed(string name, int subjects = 1)
        {
            // Ids follow the pattern in the summary, e.g. Seed("maths", 2) adds maths-class,
            // maths-teacher, maths-subject1 and maths-subject2, which is what
            // GetSubjectAnswersTheSubjectsOfTheChosenClass expects back.
            var db = school.Open();
            db.ClassCurrs.Add(new ClassCurr { ClassID = name + "-class", Name = name + " Class" });
            db.Teachers.Add(new Teacher { TeacherID = name + "-teacher", FullName = name + " Teacher" });
            for (int i = 1; i <= subjects; i++)
            {
                db.SubjectCurrs.Add(new SubjectCurr { SubjectID = name + "-subject" + i, ClassID = name + "-class", Name = name + " Subject " + i });
            }
        }

        private Task<System.Text.Json.JsonElement> Add(string name, int subject = 1, HttpClient client = null)
        {
            // The fields mirror Seed's naming, so Add("x", 2) refers to x-class, x-subject2 and
            // x-teacher; a prefix that was never seeded, such as "nowhere", names a class the
            // server does not know.
            return (client ?? principal).Post("/classsubject/add", ("ClassID", name + "-class"), ("SubjectID", name + "-subject" + subject),
                ("Name", name + " Subject " + subject), ("TeacherID", name + "-teacher"), ("TeacherName", name + " Teacher"));
        }

        [Fact]
        public async Task TheScreenRendersTheSubjectsTheSelectsAndTheRoleGatedButtons()
        {
            Seed("render");
            await Add("render");

            var response = await principal.GetAsync("/ClassSubject");
            var html = await response.Content.ReadAsStringAsync();
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("ClassSubject(s)", html);
            Assert.Contains("render Subject 1", html);
            Assert.Contains("<option value=\"render-class\">render Class</option>", html);
            Assert.Contains("value=\"render-teacher\"", html);
            Assert.Contains(">render Teacher</option>", html);
            // The principal sees the create button, while the student below gets the page without
            // it but still with the search box.
            Assert.Contains("Create New", html);

            var student = await school.SignedInClient("bo", "Student").GetStringAsync("/ClassSubject");
            Assert.DoesNotContain("Create New", student);
            Assert.Contains("searchInput", student);
        }

        [Fact]
        public async Task AnAssignedSubjectIsAddedOnceToAKnownClassByAPrincipal()
        {
            Seed("add");
            var added = await Add("add");
            Assert.True(added.GetProperty("status").GetBoolean(), added.ToString());
            Assert.Equal("add Class", added.GetProperty("data").GetProperty("className").GetString());
            Assert.Equal("Active", added.GetProperty("data").GetProperty("status").GetString());

            // Repeating the same class, subject and teacher is refused as a duplicate.
            Assert.Contains("already assigned", (await Add("add")).GetProperty("message").GetString());
            Assert.Contains("class can not be found", (await Add("nowhere")).GetProperty("message").GetString());
            // Subject 2 has never been added, so a duplicate is not what gets refused here; the
            // Teacher role is.
            Assert.Contains("not permitted", (await Add("add", 2, school.SignedInClient("bo", "Teacher"))).GetProperty("message").GetString());
        }

        [Fact]
        public async Task SearchFindsByNameOrTeacherIdAndAnUnknownValueFindsNothing()
        {
            Seed("search");
            var id = (await Add("search")).GetProperty("data").GetProperty("id").GetString();

            // "SEARCH subject" matches the stored name "search Subject 1" only when case is
            // ignored, so this line covers case-insensitive name search; the next line searches by
            // teacher id.
            Assert.Contains(id, (await principal.Post("/classsubject/search", ("Data", "SEARCH subject"))).Each("id"));
            Assert.Contains(id, (await principal.Post("/classsubject/search", ("Data", "search-teacher"))).Each("id"));
            var none = await principal.Post("/classsubject/search", ("Data", "no such subject"));
            // A search with no match still answers status true, with an empty data array.
            Assert.True(none.GetProperty("status").GetBoolean(), none.ToString());
            Assert.Empty(none.Each("id"));
        }

        [Fact]
        public async Task UpdateChangesTheTeacherAndStatusAndGetAnswersIt()
        {
            Seed("update");
            Seed("other");
            var id = (await Add("update")).GetProperty("data").GetProperty("id").GetString();

            // Name is sent as two comma-joined copies, and the get below expects a single "update
            // Subject 1" back; the teacher moves to the one seeded by Seed("other").
            var updated = await principal.Post("/classsubject/update", ("Id", id), ("Name", "update Subject 1,update Subject 1"), ("TeacherID", "other-teacher"), ("TeacherName", "other Teacher"), ("Status", "Disabled"));
            Assert.True(updated.GetProperty("status").GetBoolean(), updated.ToString());

            var got = (await principal.Post("/classsubject/get", ("Id", id))).GetProperty("data");
            Assert.Equal("other-teacher", got.GetProperty("teacherID").GetString());
            Assert.Equal("Disabled", got.GetProperty("status").GetString());
            Assert.Equal("update Subject 1", got.GetProperty("name").GetString());
            // An id that was never issued makes update answer status false.
            Assert.False((await principal.Post("/classsubject/update", ("Id", "CSnone"), ("Status", "Active"))).GetProperty("status").GetBoolean());
        }

        [Fact]
        public async Task FilterByStatusAndStatsCountTheStatuses()
        {
            Seed("status");
            var id = (await Add("status")).GetProperty("data").GetProperty("id").GetString();

            Assert.Contains(id, (await principal.Post("/classsubject/getbystatus", ("Status", "Active"))).Each("id"));
            Assert.DoesNotContain(id, (await principal.Post("/classsubject/getbystatus", ("Status", "Disabled"))).Each("id"));
            var stats = (await principal.Post("/classsubject/getstats")).GetProperty("data");
            // The count is checked as at least 1 because other tests in the class may add Active
            // rows to the same fixture; for Disabled only the key's presence is checked.
            Assert.True(stats.GetProperty("Active").GetDecimal() >= 1, stats.ToString());
            Assert.True(stats.TryGetProperty("Disabled", out _));
        }

        [Fact]
        public async Task PagingAnswersTenRowsAPageAndPrevAndNextMoveByOne()
        {
            Seed("paging", 11);
            // Eleven assignments give at least one row beyond the first page of ten, even before
            // counting rows from other tests.
            for (int i = 1; i <= 11; i++) Assert.True((await Add("paging", i)).GetProperty("status").GetBoolean());

            var first = (await principal.Post("/classsubject/paging", ("Data", "1"))).Each("id").ToList();
            var second = (await principal.Post("/classsubject/paging", ("Data", "2"))).Each("id").ToList();
            Assert.Equal(10, first.Count);
            Assert.NotEmpty(second);
            // The pages share no id, so page 2 starts after page 1 instead of repeating rows.
            Assert.Empty(first.Intersect(second));
            // next from page 1 equals page 2 and prev from page 2 equals page 1; the exact
            // sequence comparison also requires a stable row order between calls.
            Assert.Equal(second, (await principal.Post("/classsubject/next", ("Data", "1"))).Each("id"));
            Assert.Equal(first, (await principal.Post("/classsubject/prev", ("Data", "2"))).Each("id"));
            // A page number that does not parse, "x", answers the same rows as page 1.
            Assert.Equal(first, (await principal.Post("/classsubject/paging", ("Data", "x"))).Each("id"));
        }

        [Fact]
        public async Task GetSubjectAnswersTheSubjectsOfTheChosenClass()
        {
            Seed("maths", 2);
            var subjects = (await principal.Post("/classsubject/getsubject", ("ClassID", "maths-class"))).GetProperty("data").EnumerateArray().ToList();
            // Sorted before comparing, because the test does not depend on the order in which the
            // endpoint lists the subjects.
            Assert.Equal(new[] { "maths-subject1", "maths-subject2" }, subjects.Select(x => x.GetProperty("value").GetString()).OrderBy(x => x));
            Assert.Contains(subjects, x => x.GetProperty("name").GetString() == "maths Subject 1");
        }
    }
}
