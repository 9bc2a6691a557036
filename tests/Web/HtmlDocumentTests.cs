/*
 * Checks HtmlDocument's reads, edits, attribute access and URL extraction on small markup strings.
 * Documents come from CreateFromHtmlContent or CreateFromHtmlFile with a flag that chooses whether
 * edits update the parsed tree. Most getters also accept markup as a last argument and then read
 * that markup instead of the document. Results are compared as exact strings, so serialisation
 * details such as attribute order and quoting are part of what is asserted.
 */
using System.IO;
using PelvoNia.Web.TELLETIX.Utilities;
using Xunit;

namespace Backend.Tests.Web
{
    public class HtmlDocumentTests
    {
        /// <summary>
        /// Shared markup: a div with nested p and b, a list, a span carrying data-f-id="pbf" and a
        /// trailing em.
        /// </summary>
        private const string Page = "<div id=\"box\" title=\"old\"><p>Hi <b>there</b></p></div><ul><li>a</li></ul><span data-f-id=\"pbf\">ad</span><em>x</em>";

        [Fact]
        public void ReadsChildrenTagNamesAndTextFromContentOrFile()
        {
            var file = System.IO.Path.Combine(Directory.CreateTempSubdirectory("html").FullName, "page.html");
            File.WriteAllText(file, Page);

            // Reading from the string and from the same text written to a file must give identical
            // results.
            foreach (var doc in new[] { HtmlDocument.CreateFromHtmlContent(Page, false), HtmlDocument.CreateFromHtmlFile(file, false) })
            {
                // ById without AndSelf answers the inner markup; the AndSelf variant below adds
                // the element's own tags.
                Assert.Equal("<p>Hi <b>there</b></p>", doc.GetChildrenById("box"));
                Assert.Equal("<div id=\"box\" title=\"old\"><p>Hi <b>there</b></p></div>", doc.GetChildrenAndSelfById("box"));
                Assert.Equal("<li>a</li>", doc.GetChildrenByTagName("ul"));
                Assert.Equal("<b>there</b>", doc.GetChildrenAndSelfByTagName("b"));
                // Tag names of the element and its descendants in document order: div, then p,
                // then b.
                Assert.Equal(new[] { "div", "p", "b" }, doc.GetChildrenTagName("div"));
                // All text nodes joined without separators: "Hi " + "there" + "a" + "ad" + "x"
                // gives "Hi thereaadx".
                Assert.Equal("Hi thereaadx", doc.GetInnerText());
            }
            var page = HtmlDocument.CreateFromHtmlContent(Page, false);
            // A missing id answers null, while a missing tag in GetChildrenAndSelfByTagName
            // answers "".
            Assert.Null(page.GetChildrenById("nothing"));
            Assert.Equal("", page.GetChildrenAndSelfByTagName("table"));

            // Names that occur only as text match no element.
            var words = HtmlDocument.CreateFromHtmlContent("<p>section, input and data-x are words here</p>", false);
            Assert.Null(words.GetChildrenTagName("section"));
            Assert.Null(words.GetChildrenTagNameBySelf("section"));
            // The attribute getters answer "" rather than null when nothing matches.
            Assert.Equal("", words.GetAttributeValue("section", "id"));
            Assert.Equal("", words.GetAttributeValue("input", "value", "q"));
            Assert.Equal("", words.GetUnknownAttributeValue("data-x", "class"));
        }

        [Fact]
        public void EditsReplaceAppendAndRemoveMarkup()
        {
            // true makes each edit update the tree, so later edits see the earlier ones.
            var doc = HtmlDocument.CreateFromHtmlContent(Page, true);

            doc.ReplaceContentById("box", "<b>new</b>");
            doc.AppendContentById("box", "<i>more</i>");
            doc.AppendContentByTagName("ul", "<li>b</li>");
            doc.RemoveByAttribute("data-f-id", "pbf");
            doc.RemoveByTagName("em");
            // The span goes because its data-f-id is "pbf" and the em goes by tag; the other edits
            // land inside the div and the ul.
            Assert.Equal("<div id=\"box\" title=\"old\"><b>new</b><i>more</i></div><ul><li>a</li><li>b</li></ul>", doc.HtmlString);

            doc.ReplaceContentByTagName("ul", "<li>z</li>");
            doc.RemoveById("box");
            Assert.Equal("<ul><li>z</li></ul>", doc.HtmlString);

            // A document that is not updating keeps its first tree, so a second edit of the same element finds stale markup.
            var stale = HtmlDocument.CreateFromHtmlContent(Page, false);
            stale.ReplaceContentById("box", "<b>new</b>");
            stale.AppendContentById("box", "<i>more</i>");
            Assert.StartsWith("<div id=\"box\" title=\"old\"><b>new</b></div><ul>", stale.HtmlString);

            var kept = HtmlDocument.CreateFromHtmlContent(Page, true);
            // null content leaves the markup unchanged, so the result equals a freshly parsed
            // Page.
            kept.ReplaceContentById("box", null);
            kept.AppendContentById("box", null);
            Assert.Equal(HtmlDocument.CreateFromHtmlContent(Page, true).HtmlString, kept.HtmlString);

            // Only the b with class "note" is removed, with its text; the surrounding "Hi " stays
            // and the result is returned as markup.
            Assert.Equal("<div id=\"box\" title=\"old\"><p>Hi </p></div>", HtmlDocument.CreateFromHtmlContent("<div id=\"box\" title=\"old\"><p>Hi <b class=\"note\">there</b></p></div>", false).RemoveChildrenAdSelfByTagNameAndAttribute("b", "class", "note"));

            // The paragraph carrying data-f-id="pbf" is dropped and other markup is kept.
            Assert.Equal("<p>kept</p>", HtmlDocument.RemoveFroalaFootPrint("<p>kept</p><p data-f-id=\"pbf\">Powered by Froala</p>"));
        }

        [Fact]
        public void AttributesAreReadAndSet()
        {
            var doc = HtmlDocument.CreateFromHtmlContent("<form><input name=\"user\" value=\"ann\"><input name=\"pass\" value=\"x\"></form><div id=\"box\" title=\"old\" data-on=\"1\">d</div>", true);

            // The first argument works as an id ("box") or a tag name ("input"); with a tag name
            // the first matching element answers.
            Assert.Equal("old", doc.GetAttributeValue("box", "title"));
            Assert.Equal("ann", doc.GetAttributeValue("input", "value"));
            // NameValue picks the input whose name is "pass" instead of the first input.
            Assert.Equal("x", doc.GetAttributeValue("input", "value", NameValue: "pass"));
            // The element is found by carrying a data-on attribute, and its title is read.
            Assert.Equal("old", doc.GetUnknownAttributeValue("data-on", "title"));

            doc.SetAttribute("box", "title", "new");
            // Sets value to "y" only on the input whose name is "pass"; the other input keeps
            // "ann".
            doc.SetAttribute("input", "name", "pass", "value", "y");
            // A new attribute is added after the existing ones, as the expected markup below
            // shows.
            doc.SetUnknownAttribute("data-on", "class", "on");
            doc.ReplaceContentByAttribute("data-on", "e");

            Assert.Equal("<form><input name=\"user\" value=\"ann\"><input name=\"pass\" value=\"y\"></form><div id=\"box\" title=\"new\" data-on=\"1\" class=\"on\">e</div>", doc.HtmlString);
        }

        [Fact]
        public void UrlsAreFilteredByType()
        {
            var doc = HtmlDocument.CreateFromHtmlContent("<head><link rel=\"stylesheet\" href=\"site.css\"><link rel=\"icon\" href=\"favicon.ico\"><script src=\"app.js\"></script></head>"
                + "<body><a href=\"#\">top</a><a href=\"/home\">Home</a><img src=\"logo.png\"><video src=\"clip.mp4\"></video><audio src=\"song.mp3\"></audio></body>", false);

            // Without a type every URL comes back in document order, and the "#" anchor is left
            // out.
            Assert.Equal(new[] { "site.css", "favicon.ico", "app.js", "/home", "logo.png", "clip.mp4", "song.mp3" }, doc.GetAllUrls());
            Assert.Equal(new[] { "site.css" }, doc.GetAllUrls(HtmlUrlType.Css));
            // Link answers the icon link only; the stylesheet link counts as Css.
            Assert.Equal(new[] { "favicon.ico" }, doc.GetAllUrls(HtmlUrlType.Link));
            Assert.Equal(new[] { "app.js" }, doc.GetAllUrls(HtmlUrlType.Javascript));
            Assert.Equal(new[] { "logo.png" }, doc.GetAllUrls(HtmlUrlType.Image));
            Assert.Equal(new[] { "clip.mp4" }, doc.GetAllUrls(HtmlUrlType.Video));
            Assert.Equal(new[] { "song.mp3" }, doc.GetAllUrls(HtmlUrlType.Audio));
            Assert.Equal("/home", doc.GetSingleUrl(HtmlUrlType.Anchor));
            Assert.Equal(new[] { "/home" }, doc.GetAllUrls(HtmlUrlType.Anchor));
            // The anchor is found even when an audio source comes first.
            Assert.Equal("/next", HtmlDocument.CreateFromHtmlContent("<audio src=\"song.mp3\"></audio><a href=\"/next\">Next</a>", false).GetSingleUrl(HtmlUrlType.Anchor));
            Assert.Equal("clip.mp4", HtmlDocument.GetAllUrl(HtmlUrlType.Video, doc.HtmlString, "none.mp4"));
            // GetAllUrl answers its last argument when the markup has no URL of the type.
            Assert.Equal("none.mp4", HtmlDocument.GetAllUrl(HtmlUrlType.Video, "<p>text</p>", "none.mp4"));

            // A bare controls attribute and controls="controls" do not hide the src values.
            var player = HtmlDocument.CreateFromHtmlContent("<video controls src=\"clip.mp4\"></video><audio src=\"song.mp3\" controls=\"controls\"></audio>", false);
            Assert.Equal(new[] { "clip.mp4", "song.mp3" }, player.GetAllUrls());
            Assert.Equal(new[] { "clip.mp4" }, player.GetAllUrls(HtmlUrlType.Video));
            // With no type, GetSingleUrl answers the first URL in the document.
            Assert.Equal("clip.mp4", player.GetSingleUrl());
        }

        [Fact]
        public void GettersGivenMarkupReadThatMarkup()
        {
            var doc = HtmlDocument.CreateFromHtmlContent("<img src=\"a.png\"><a href=\"/next\">N</a><i data-x=\"1\" class=\"note\"><input name=\"q\" value=\"page\"></i>", false);
            // Each getter reads the markup passed last, not the document built above.
            Assert.Equal(new[] { "n.png" }, doc.GetAllUrls(HtmlUrlType.Image, "<img src=\"n.png\">"));
            Assert.Equal("/other", doc.GetSingleUrl(HtmlUrlType.Anchor, "<a href=\"/other\">O</a>"));
            Assert.Equal("z.png", doc.GetAttributeValue("img", "src", "<img src=\"z.png\">"));
            Assert.Equal("bold", doc.GetUnknownAttributeValue("data-x", "class", "<b data-x=\"1\" class=\"bold\">B</b>"));
            Assert.Equal("given", doc.GetAttributeValue("input", "value", "q", "<input name=\"q\" value=\"given\">"));
        }

        [Fact]
        public void ImageUrlsComeFromTheImageItself()
        {
            var doc = HtmlDocument.CreateFromHtmlContent("<a href=\"/page\"><img src=\"t.png\"></a>", false);
            // An image inside a link answers the image's src, not the link's href.
            Assert.Equal(new[] { "t.png" }, doc.GetAllUrls(HtmlUrlType.Image));
            Assert.Equal("t.png", doc.GetSingleUrl(HtmlUrlType.Image));
        }

        [Fact]
        public void ImageLinksFallBackToTheDefault()
        {
            // An img without src contributes the default in its place, and a page with no img
            // answers just the default.
            Assert.Equal(new[] { "a.png", "blank.png" }, HtmlDocument.CreateFromHtmlContent("<img src=\"a.png\"><p><img alt=\"b\"></p>", false).GetImageLinks("blank.png"));
            Assert.Equal(new[] { "blank.png" }, HtmlDocument.CreateFromHtmlContent("<p>none</p>", false).GetImageLinks("blank.png"));
            // With markup passed first, only that markup's images count, so a.png from the
            // document is not returned.
            Assert.Equal(new[] { "c.png" }, HtmlDocument.CreateFromHtmlContent("<img src=\"a.png\">", false).GetImageLinks("<p><img src=\"c.png\"></p>", "blank.png"));
        }
    }
}
