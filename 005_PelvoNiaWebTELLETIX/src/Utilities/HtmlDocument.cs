/*
 * Wraps an HtmlAgilityPack tree together with a markup string, and offers lookups by id, tag name
 * or attribute value, edits, and extraction of URLs, images and attributes. The tree and the
 * string start out identical. Most editing methods reparse the tree from the string only when the
 * instance was built as updating. They then find the first matching node with XPath, change a
 * clone of it, and write the result back by replacing the original node's markup in the string, so
 * the tree itself is left as it was. Read methods query the tree, and several accept markup that
 * replaces the string before the lookup; HtmlString hands back the edited text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HtmlAgilityPack;

namespace PelvoNia.Web.TELLETIX.Utilities
{
    public class HtmlDocument
    {
        /// <summary>
        /// The parsed tree that every lookup runs against, so it decides what the getters see even
        /// after the string has been edited.
        /// </summary>
        private readonly global::HtmlAgilityPack.HtmlDocument Document;
        /// <summary>
        /// Working copy of the markup that the editing methods rewrite; it starts as the tree's
        /// serialized OuterHtml, so node markup taken from the tree can be found in it verbatim.
        /// </summary>
        private string _htmlString;
        public string HtmlString => this._htmlString;

        /// <summary>
        /// Written only by the constructors; when true, editing methods reparse the tree from the
        /// string before each lookup, so later calls see earlier edits.
        /// </summary>
        private bool _isUpdating;
        public bool Updating => this._isUpdating;

        /// <summary>
        /// Parses the markup from a file path once, then takes the string from the resulting tree.
        /// </summary>
        public HtmlDocument(string htmlFilePath,bool isUpdating,string fileExtension="")
        {
            this.Document = new global::HtmlAgilityPack.HtmlDocument();
            this._isUpdating = isUpdating;
            // Set before loading so that the option is in effect when the parse happens.
            this.Document.DisableServerSideCode = false;

            this.Document.Load(htmlFilePath);
            this._htmlString = this.Document.DocumentNode.OuterHtml;
        }
        /// <summary>
        /// Same setup as the file constructor, but parses markup passed in directly as text.
        /// </summary>
        public HtmlDocument(string htmlContent,bool isUpdating)
        {
            this.Document = new global::HtmlAgilityPack.HtmlDocument();
            this._isUpdating = isUpdating;
            this.Document.DisableServerSideCode = false;
            this.Document.LoadHtml(htmlContent);
            this._htmlString = this.Document.DocumentNode.OuterHtml;
        }
        
        /// <summary>
        /// The empty third argument makes overload resolution pick the file-loading constructor;
        /// without it the call would bind to the content constructor and parse the path itself as
        /// markup.
        /// </summary>
        public static HtmlDocument CreateFromHtmlFile(string htmlFilePath, bool isUpdating) => new HtmlDocument(htmlFilePath, isUpdating, "");
        public static HtmlDocument CreateFromHtmlContent(string htmlContent, bool isUpdating) => new HtmlDocument(htmlContent, isUpdating);
      
        
        /// <summary>
        /// For a non-updating instance this does nothing, so lookups keep running against the
        /// markup first loaded even after the string has changed.
        /// </summary>
        private void Update(string htmlContent)
        {
            if (this._isUpdating)
            {
                this.Document.LoadHtml(htmlContent);
            }
        }
        /// <summary>
        /// The getters that take markup read it: given markup is loaded into the tree, whether or
        /// not the instance is updating.
        /// </summary>
        private void LoadGiven(string htmlContent)
        {
            if (htmlContent != null)
            {
                this.Document.LoadHtml(htmlContent);
            }
        }
        /// <summary>
        /// Replaces all children of the node with the parsed Content; a null Content leaves the
        /// node alone and returns its markup unchanged.
        /// </summary>
        private string ChangeContent(HtmlNode htmlNode,string Content)
        {
            if (Content != null)
            {
                htmlNode.ChildNodes.Clear();
                var doc = new global::HtmlAgilityPack.HtmlDocument();
                var container = doc.CreateElement("temp");
                container.InnerHtml = Content;
                foreach (var node in container.ChildNodes)
                {
                    htmlNode.ChildNodes.Add(node);
                }
                return htmlNode.OuterHtml;
            }
            return htmlNode.OuterHtml;
        }
        /// <summary>
        /// Parses HtmlContent inside a throwaway temp element and adds each parsed top-level node
        /// after the node's existing children; null leaves the node as it was, and both paths
        /// return the node's markup.
        /// </summary>
        private string AppendContent(HtmlNode htmlNode, string HtmlContent)
        {
            if (HtmlContent != null)
            {
                var doc = new global::HtmlAgilityPack.HtmlDocument();
                var container = doc.CreateElement("temp");
                container.InnerHtml = HtmlContent;
                foreach (var node in container.ChildNodes)
                {
                    htmlNode.ChildNodes.Add(node);
                }
                return htmlNode.OuterHtml;
            }
            return htmlNode.OuterHtml;
        }

        /// <summary>
        /// Replaces the inner markup of the element whose id equals Id, in the string only.
        /// Example: with `&lt;div id="a"&gt;x&lt;/div&gt;` and Content "&lt;b&gt;y&lt;/b&gt;", the
        /// string gets `&lt;div id="a"&gt;&lt;b&gt;y&lt;/b&gt;&lt;/div&gt;`.
        /// </summary>
        public void ReplaceContentById(string Id,string Content)
        {
            // Throws only when both arguments are null or empty; either one alone passes the
            // guard.
            if (string.IsNullOrEmpty(Id) && string.IsNullOrEmpty(Content))
            {
                throw new ArgumentNullException("Id & Content");
            }
            // Reparses first (when updating) so that the node found still matches text present in
            // the string.
            Update(this._htmlString);
            // A plain substring test before the XPath query; the id text appearing anywhere in the
            // markup is enough to let the query run.
            if (this._htmlString.Contains(Id))
            {
                var node = this.Document.DocumentNode.SelectSingleNode("//*[@id='" + Id + "']");
                if (node != null)
                {
                    // The clone is edited so that the tree node keeps its old markup, which is the
                    // text searched for in the string.
                    var clone = node.Clone();
                    var Html = this.ChangeContent(clone, Content);
                    // string.Replace swaps every occurrence of the old markup, so identical
                    // elements elsewhere change too; if the old markup no longer appears in the
                    // string, nothing changes.
                    this._htmlString = this._htmlString.Replace(node.OuterHtml, Html);
                }
            }
        }
        public void ReplaceContentByAttribute(string attributeName,string Content)
        {
            if (string.IsNullOrEmpty(attributeName) && string.IsNullOrEmpty(Content))
            {
                throw new ArgumentNullException("AttributeName & Content");
            }
            Update(this._htmlString);
            if (this._htmlString.Contains(attributeName))
            {
                var node = this.Document.DocumentNode.SelectSingleNode("//*[@"+attributeName+"='"+1+"']");
                if (node != null)
                {
                    var clone = node.Clone();
                    var Html = this.ChangeContent(clone, Content);
                    this._htmlString = this._htmlString.Replace(node.OuterHtml, Html);
                }
            }
        }
        /// <summary>
        /// Replaces the inner markup of the first element in document order with this tag name; the
        /// text test before the query only checks that the tag name appears somewhere.
        /// </summary>
        public void ReplaceContentByTagName(string TagName, string Content)
        {
            if (string.IsNullOrEmpty(TagName) && string.IsNullOrEmpty(Content))
            {
                throw new ArgumentNullException("TagName & Content");
            }
            Update(this._htmlString);
            if (this._htmlString.Contains(TagName))
            {
                var node = this.Document.DocumentNode.SelectSingleNode("//"+TagName);
                if (node != null)
                {
                    var clone = node.Clone();
                    var Html = this.ChangeContent(clone, Content);
                    this._htmlString = this._htmlString.Replace(node.OuterHtml, Html);
                }
            }
        }
        /// <summary>
        /// Adds the parsed HtmlContent after the existing children of the element whose id is
        /// ParentId, rewriting the string only. Example: `&lt;ul
        /// id="l"&gt;&lt;li&gt;1&lt;/li&gt;&lt;/ul&gt;` with "&lt;li&gt;2&lt;/li&gt;" becomes
        /// `&lt;ul id="l"&gt;&lt;li&gt;1&lt;/li&gt;&lt;li&gt;2&lt;/li&gt;&lt;/ul&gt;`.
        /// </summary>
        public void AppendContentById (string ParentId,string HtmlContent)
        {
            if (string.IsNullOrEmpty(ParentId) && string.IsNullOrEmpty(HtmlContent))
            {
                throw new ArgumentNullException("ParentId & HtmlContent");
            }
            Update(this._htmlString);
            if (this._htmlString.Contains(ParentId))
            {
                var node = this.Document.DocumentNode.SelectSingleNode("//*[@id='" + ParentId+"']");
                if (node != null)
                {
                    var clone = node.Clone();
                    var Html = this.AppendContent(clone, HtmlContent);
                    this._htmlString = this._htmlString.Replace(node.OuterHtml, Html);
                }
            }
        }
        /// <summary>
        /// Same append, but on the first element in document order named TagName.
        /// </summary>
        public void AppendContentByTagName(string TagName, string HtmlContent)
        {
            if (string.IsNullOrEmpty(TagName) && string.IsNullOrEmpty(HtmlContent))
            {
                throw new ArgumentNullException("TagName & HtmlContent");
            }
            this.Update(this._htmlString);
            if (this._htmlString.Contains(TagName))
            {
                var node = this.Document.DocumentNode.SelectSingleNode("//"+TagName);
                if (node != null)
                {
                    var clone = node.Clone();
                    var Html = this.AppendContent(clone, HtmlContent);
                    this._htmlString = this._htmlString.Replace(node.OuterHtml, Html);
                }
            }
        }
        
        /// <summary>
        /// Deletes the markup of the element with this id, children included, from the string; the
        /// tree still holds the element until a reparse happens.
        /// </summary>
        public void RemoveById(string Id)
        {
            if (string.IsNullOrEmpty(Id))
            {
                throw new ArgumentNullException("Id");
            }
            Update(this._htmlString);
            if (this._htmlString.Contains(Id))
            {
                var node = this.Document.DocumentNode.SelectSingleNode("//*[@id='" + Id + "']");
                if (node != null)
                {
                    this._htmlString = this._htmlString.Replace(node.OuterHtml, string.Empty);
                }
            }
        }
        /// <summary>
        /// Deletes the first element named TagName, with its children, from the string; because
        /// Replace removes every identical copy, repeated identical elements all disappear.
        /// </summary>
        public void RemoveByTagName(string TagName)
        {
            if (string.IsNullOrEmpty(TagName))
            {
                throw new ArgumentNullException("TagName & HtmlContent");
            }
            this.Update(this._htmlString);
            if (this._htmlString.Contains(TagName))
            {
                var node = this.Document.DocumentNode.SelectSingleNode("//" + TagName);
                if (node != null)
                {
                    this._htmlString = this._htmlString.Replace(node.OuterHtml, string.Empty);
                }
            }

        }

        public void RemoveByAttribute(string AttributeName, string AttributeValue)
        {
            if (string.IsNullOrEmpty(AttributeName))
            {
                throw new ArgumentNullException("Attribute & HtmlContent");
            }
            this.Update(this._htmlString);
            if (this._htmlString.Contains(AttributeName))
            {
                // A null AttributeValue concatenates as nothing, so the query then looks for an
                // attribute with an empty value.
                var node = this.Document.DocumentNode.SelectSingleNode("//*[@"+AttributeName + "='"+AttributeValue+"']");
                if (node != null)
                {
                    this._htmlString = this._htmlString.Replace(node.OuterHtml, string.Empty);
                }
            }

        }

        /// <summary>
        /// Returns the temp container element that holds the parsed content as its children, not
        /// the first parsed node.
        /// </summary>
        private HtmlNode ConvertHtmlStringToNode(string HtmlContent)
        {
            var doc = new global::HtmlAgilityPack.HtmlDocument();
            var container = doc.CreateElement("temp");
            container.InnerHtml = HtmlContent;
            return container;
        }

        public string RemoveChildrenAdSelfByTagNameAndAttribute(string TagName, string AttributeName, string AttributeValue)
        {
            // Throws only when all three arguments are null or empty.
            if (string.IsNullOrEmpty(TagName) && string.IsNullOrEmpty(AttributeName) && string.IsNullOrEmpty(AttributeValue))
            {
                throw new ArgumentNullException("values cannot be null");
            }
            var output = "";
            // These substring tests ignore case, while the XPath comparison of the attribute value
            // that follows is exact.
            if (this._htmlString.Contains(TagName,StringComparison.OrdinalIgnoreCase) && this._htmlString.Contains(AttributeName,StringComparison.OrdinalIgnoreCase) && this._htmlString.Contains(AttributeValue,StringComparison.OrdinalIgnoreCase))
            {
                var node = this.Document.DocumentNode.SelectSingleNode("//"+TagName+"[@"+AttributeName+"='"+AttributeValue+"']");
                var documentNode = this.Document.DocumentNode;
                if (node != null)
                {
                    // The matched node itself is taken out of the tree, wherever it is nested.
                    node.Remove();
                    // The document node is serialized after the removal, so the returned markup no
                    // longer contains the node.
                    output = documentNode.OuterHtml;
                }
            }
            return output;
        }

        /// <summary>
        /// Reads from the tree, not the string, so edits made through the string show up here only
        /// after a reparse in updating mode; returns null when no element has the id.
        /// </summary>
        public string GetChildrenById(string Id)
        {
            if (string.IsNullOrEmpty(Id))
            {
                throw new ArgumentNullException(Id);
            }
            string value = null;
            if (this._htmlString.Contains(Id))
            {
                var node = this.Document.DocumentNode.SelectSingleNode("//*[@id='"+Id+"']");
                if (node != null)
                {
                    value =node.InnerHtml;
                }
            }
            return value;
        }

        /// <summary>
        /// Returns the inner markup of the first element named TagName, or null when the text check
        /// or the query finds nothing.
        /// </summary>
        public string GetChildrenByTagName(string TagName)
        {
            if (string.IsNullOrEmpty(TagName))
            {
                throw new ArgumentNullException(TagName);
            }
            string value = null;
            if (this._htmlString.Contains(TagName))
            {
                var node = this.Document.DocumentNode.SelectSingleNode("//" + TagName);
                if (node != null)
                {
                    value = node.InnerHtml;
                }
            }
            return value;
        }

        /// <summary>
        /// Returns the outer markup (the element with its own tags) of the element with this id, or
        /// null when it is absent.
        /// </summary>
        public string GetChildrenAndSelfById(string Id)
        {
            if (string.IsNullOrEmpty(Id))
            {
                throw new ArgumentNullException(Id);
            }
            string value = null;
            if (this._htmlString.Contains(Id))
            {
                var node = this.Document.DocumentNode.SelectSingleNode("//*[@id='" + Id + "']");
                if (node != null)
                {
                    value =node.OuterHtml;
                }
            }
            return value;
        }
        /// <summary>
        /// Returns the outer markup of the first element named TagName; unlike the id version, a
        /// miss gives an empty string rather than null.
        /// </summary>
        public string GetChildrenAndSelfByTagName(string TagName)
        {
            if (string.IsNullOrEmpty(TagName))
            {
                throw new ArgumentNullException(TagName);
            }
            var value = string.Empty;
            if (this._htmlString.Contains(TagName))
            {
                var node = this.Document.DocumentNode.SelectSingleNode("//" + TagName);
                
                if (node != null)
                {
                    value = node.OuterHtml;
                }
            }
            return value;
        }

        /// <summary>
        /// Returns element names for the whole document, or for the first element matching
        /// parentTagName and its descendants; if no element parentTagName is found, the result is
        /// null.
        /// </summary>
        public IEnumerable<string> GetChildrenTagNameBySelf(string parentTagName=null)
        {
            HtmlNode[] htmlNodes = null;
            string[] tagNames = null;
            // A non-null parentTagName must first appear as text in the string; otherwise the
            // result stays null.
            if (parentTagName == null || this._htmlString.Contains(parentTagName))
            {
                if (parentTagName==null)
                {
                    // The document node itself is not an element, so only real elements are
                    // listed, in document order. Example: `<div><p>a</p></div>` gives div, p.
                    htmlNodes = this.Document.DocumentNode.DescendantsAndSelf().Where(x => x.NodeType == HtmlNodeType.Element).ToArray();
                }
                else
                {
                    htmlNodes = this.Document.DocumentNode.SelectSingleNode("//" + parentTagName)?.DescendantsAndSelf().Where(x => x.NodeType == HtmlNodeType.Element).ToArray();
                }
                // OriginalName keeps the tag name's case as it was written in the markup.
                tagNames = htmlNodes == null ? null : Array.ConvertAll(htmlNodes, b => b.OriginalName);
            }
            return tagNames;
        }
        /// <summary>
        /// Gives the same result as GetChildrenTagNameBySelf: the element names of the whole
        /// document, or of the first parentTagName element and its descendants, with null when that
        /// element is missing. Example: "ul" on
        /// `&lt;ul&gt;&lt;li&gt;1&lt;/li&gt;&lt;li&gt;2&lt;/li&gt;&lt;/ul&gt;` gives ul, li, li.
        /// </summary>
        public IEnumerable<string> GetChildrenTagName(string parentTagName=null)
        {
            HtmlNode[] htmlNodes = null;
            string[] tagNames = null;
            if (parentTagName == null || this._htmlString.Contains(parentTagName))
            {
                if (parentTagName==null)
                {
                    htmlNodes = this.Document.DocumentNode.DescendantsAndSelf().Where(x => x.NodeType == HtmlNodeType.Element).ToArray();
                }
                else
                {
                    htmlNodes = this.Document.DocumentNode.SelectSingleNode("//" + parentTagName)?.DescendantsAndSelf().Where(x => x.NodeType == HtmlNodeType.Element).ToArray();
                }
                tagNames = htmlNodes == null ? null : Array.ConvertAll(htmlNodes,b=>b.OriginalName);
            }
            return tagNames;
        }

        /// <summary>
        /// Collects the src of every img element in the tree, using defaultValue for an img with no
        /// src. Example: `&lt;img src="a.png"&gt;&lt;img&gt;` with "none" gives a.png, none.
        /// </summary>
        public IEnumerable<string> GetImageLinks(string defaultValue)
        {
            var imageLinks = new List<string>();
            // This is a case-sensitive text check; when it fails, the result is a one-item list
            // holding defaultValue, not an empty list.
            if (this._htmlString.Contains("<img"))
            {
                var nodes = (this.Document.DocumentNode.SelectNodes("//img"))?.ToArray();
                // SelectNodes returns null when nothing matches, which leaves the list empty.
                if (nodes!=null)
                {
                    imageLinks = nodes.Select(b => b.GetAttributeValue("src", defaultValue)).ToList();
                }
            }
            else
            {
                imageLinks.Add(defaultValue);
            }
            return imageLinks;
        }

        /// <summary>
        /// This overwrites the stored string and reloads the tree from it; with no images, the
        /// result is null.
        /// </summary>
        public IEnumerable<string> GetImageLinks(string htmlContent,string defaultValue)
        {
            this._htmlString = htmlContent;
            // The reload happens whether or not the instance is updating.
            this.Document.LoadHtml(htmlContent);
            string[] imageLinks = null;
            if (_htmlString.Contains("<img"))
            {
                var nodes = this.Document.DocumentNode.SelectNodes("//img")?.ToArray();
                if (nodes!=null)
                {
                    // An img without src puts defaultValue in its slot, so the positions line up
                    // with the img elements.
                    imageLinks = Array.ConvertAll(nodes,b=>b.GetAttributeValue("src",defaultValue));
                }
            }
            return imageLinks;
        }

        /// <summary>
        /// Sets or overwrites the attribute `name` on the element with this id and writes the
        /// result back to the string. Example: id "logo", name "alt", value "Home" gives that
        /// element alt="Home".
        /// </summary>
        public void SetAttribute(string id,string name,string value)
        {
            // Throws only when both id and name are null or empty.
            if (string.IsNullOrEmpty(id) && string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("Id , Name and Value");
            }
            if (this._htmlString.Contains(id))
            {
                Update(this._htmlString);
                var node = this.Document.DocumentNode.SelectSingleNode("//*[@id='"+id+"']");
                if (node!=null)
                {
                    var clone = node.Clone();
                    // Only the clone takes the new value, so the tree node's unchanged markup can
                    // still be found in the string and replaced.
                    clone.SetAttributeValue(name,value);
                    this._htmlString = this._htmlString.Replace(node.OuterHtml, clone.OuterHtml);
                }
            }
        }
        /// <summary>
        /// Works like SetAttribute, but the target is the first element whose attribute named
        /// attributeName has the value 1.
        /// </summary>
        public void SetUnknownAttribute(string attributeName, string name, string value)
        {
            if (string.IsNullOrEmpty(attributeName) && string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("Attribute Name , Name and Value");
            }
            if (_htmlString.Contains(attributeName))
            {
                Update(_htmlString);
                var node = Document.DocumentNode.SelectSingleNode("//*[@"+attributeName+"='"+1+"']");
                if (node!=null)
                {
                    var clone = node.Clone();
                    clone.SetAttributeValue(name, value);
                    _htmlString = _htmlString.Replace(node.OuterHtml, clone.OuterHtml);
                }
            }
        }
        /// <summary>
        /// Targets the first TagName element whose findName attribute equals findValue exactly,
        /// then sets name to value on it in the string; this overload has no argument guard.
        /// Example: ("img", "class", "hero", "alt", "x") sets alt="x" on the first img whose class
        /// is exactly "hero".
        /// </summary>
        public void SetAttribute(string TagName,string findName,string findValue, string name, string value)
        {
            if (_htmlString.Contains(TagName))
            {
                Update(_htmlString);
                var node = Document.DocumentNode.SelectSingleNode("//"+TagName+"[@"+findName+"='"+findValue+"']");
                if (node != null)
                {
                    var clone = node.Clone();
                    clone.SetAttributeValue(name, value);
                    _htmlString = _htmlString.Replace(node.OuterHtml, clone.OuterHtml);
                }
            }
        }

        /// <summary>
        /// First tries TagNameOrId as an XPath tag name, then as an id. If neither matches, the
        /// result is an empty string.
        /// </summary>
        public string GetAttributeValue(string TagNameOrId, string Name,string htmlContent=null)
        {
            
            if (string.IsNullOrEmpty(TagNameOrId) && string.IsNullOrEmpty(Name))
            {
                throw new ArgumentNullException("TagName or Id And Name");
            }
            // A supplied htmlContent replaces the stored string and the tree is reloaded from it.
            this._htmlString = htmlContent ?? this._htmlString;
            this.LoadGiven(htmlContent);
            string AttrValue = string.Empty;
            if (this._htmlString.Contains(TagNameOrId))
            {
                var node = this.Document.DocumentNode.SelectSingleNode("//"+TagNameOrId);
                if (node==null)
                {
                    node = this.Document.DocumentNode.SelectSingleNode("//*[@id='" + TagNameOrId + "']");
                }
                // A missing node and a missing attribute both give an empty string.
                AttrValue = node?.GetAttributeValue(Name, string.Empty) ?? string.Empty;
            }
            return AttrValue;

        }

        /// <summary>
        /// Supplying htmlContent first replaces the stored string and reloads the tree, even on a
        /// non-updating instance.
        /// </summary>
        public string GetUnknownAttributeValue(string attributeName, string Name, string htmlContent = null)
        {

            if (string.IsNullOrEmpty(attributeName) && string.IsNullOrEmpty(Name))
            {
                throw new ArgumentNullException("TagName or Id And Name");
            }
            this._htmlString = htmlContent ?? this._htmlString;
            this.LoadGiven(htmlContent);
            string AttrValue = string.Empty;
            if (this._htmlString.Contains(attributeName))
            {
                // As in ReplaceContentByAttribute, this looks for the attribute equal to 1; a miss
                // gives an empty string.
                var node = this.Document.DocumentNode.SelectSingleNode("//*[@"+attributeName + "='"+1+"']");
                AttrValue = node?.GetAttributeValue(Name, string.Empty) ?? string.Empty;
            }
            return AttrValue;

        }

        /// <summary>
        /// Looks for the first TagNameOrId element whose name attribute equals NameValue, falling
        /// back to the first element with that tag; no id lookup happens in this overload. Example:
        /// ("input", "value", "email") reads value from `&lt;input name="email"&gt;`, or from the
        /// first input when none is named email.
        /// </summary>
        public string GetAttributeValue(string TagNameOrId, string Name,string NameValue, string htmlContent = null)
        {

            if (string.IsNullOrEmpty(TagNameOrId) && string.IsNullOrEmpty(Name))
            {
                throw new ArgumentNullException("TagName or Id And Name");
            }
            // Supplied markup overwrites the string and reloads the tree, whatever the updating
            // flag is.
            this._htmlString = htmlContent ?? this._htmlString;
            this.LoadGiven(htmlContent);
            string AttrValue = string.Empty;
            if (this._htmlString.Contains(TagNameOrId))
            {
                var node = this.Document.DocumentNode.SelectSingleNode("// " + TagNameOrId+"[@name='"+ NameValue + "']");
                if (node == null)
                {
                    node = this.Document.DocumentNode.SelectSingleNode("// " + TagNameOrId);
                }
                AttrValue = node?.GetAttributeValue(Name, string.Empty) ?? string.Empty;
            }
            return AttrValue;

        }

        /// <summary>
        /// Covers every element with a non-empty src or href other than "#". The values collected
        /// are src and href, filtered by htmlUrlType; with no type, all of them are returned.
        /// </summary>
        public IEnumerable<string> GetAllUrls(HtmlUrlType? htmlUrlType = null, string HtmlContent = null)
        {
            this._htmlString = HtmlContent ?? this._htmlString;
            this.LoadGiven(HtmlContent);
            IList<string> EnumerableValues = new List<string>();
            // A node qualifies when either src or href is non-empty and not "#". Both attributes
            // of a qualifying node are then read, so `<a href="#" src="x.png">` passes because of
            // src and, with no type given, yields both "#" and "x.png".
            var htmlNodes = this.Document.DocumentNode.DescendantsAndSelf().Where(x => (!string.IsNullOrEmpty(x.GetAttributeValue("href", "")) && x.GetAttributeValue("href", "") != "#") || (!string.IsNullOrEmpty(x.GetAttributeValue("src", "")) && x.GetAttributeValue("src", "") != "#"));
            if (htmlNodes != null)
            {
                foreach (var htmlNode in htmlNodes)
                {
                    foreach (var htmlAttr in htmlNode.Attributes.Where(x =>x.Name.Equals("src") || x.Name.Equals("href")))
                    {
                        if (htmlUrlType!=null)
                        {
                            switch (htmlUrlType)
                            {
                                case HtmlUrlType.Image:
                                    // The script and link checks look for text anywhere in the
                                    // node's OuterHtml, so a parent whose markup holds one also
                                    // counts; Image and Anchor check the element's own name.
                                    if (htmlNode.Name == "img")
                                    {
                                        EnumerableValues.Add(htmlAttr.Value);
                                    }
                                    break;
                                case HtmlUrlType.Audio:
                                    // FileInfo is used only to split the file name off the URL
                                    // text; for example, "media/song.mp3" gives "song.mp3", which
                                    // FileModel.FileType then classifies.
                                    FileInfo audioFile = new FileInfo(htmlAttr.Value);
                                    if (FileModel.FileType(audioFile.Name)=="Audio")
                                    {
                                        EnumerableValues.Add(htmlAttr.Value);
                                    }
                                    break;
                                case HtmlUrlType.Video:
                                    FileInfo videoFile = new FileInfo(htmlAttr.Value);
                                    if (FileModel.FileType(videoFile.Name)=="Video")
                                    {
                                        EnumerableValues.Add(htmlAttr.Value);
                                    }
                                    break;
                                case HtmlUrlType.Link:
                                    // Keeps values from markup containing "<link" unless their
                                    // extension is .css, so stylesheet links fall to the Css case
                                    // instead.
                                    FileInfo FileLink = new FileInfo(htmlAttr.Value);
                                    if (htmlNode.OuterHtml.Contains("<link") && !FileLink.Extension.Equals(".css", StringComparison.OrdinalIgnoreCase))
                                    {
                                        EnumerableValues.Add(htmlAttr.Value);
                                    }
                                    break;
                                case HtmlUrlType.Javascript:
                                    if (htmlNode.OuterHtml.Contains("<script"))
                                    {
                                        EnumerableValues.Add(htmlAttr.Value);
                                    }
                                    break;
                                case HtmlUrlType.Css:
                                    // A value from any element counts when its extension is .css,
                                    // compared without regard to case; for example, "css/Site.CSS"
                                    // matches.
                                    FileInfo FileCss = new FileInfo(htmlAttr.Value);
                                    if (FileCss.Extension.Equals(".css", StringComparison.OrdinalIgnoreCase))
                                    {
                                        EnumerableValues.Add(htmlAttr.Value);
                                    }
                                    break;
                                case HtmlUrlType.Anchor:
                                    if (htmlNode.Name == "a")
                                    {
                                        EnumerableValues.Add(htmlAttr.Value);
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        else
                        {
                            // With no type given, every src and href of a qualifying node is
                            // returned, duplicates included.
                            EnumerableValues.Add(htmlAttr.Value);
                        }
                    }
                }
            }
            return EnumerableValues;
        }
        /// <summary>
        /// Uses the same walk and filters as GetAllUrls but returns the first matching value, or an
        /// empty string when none matches.
        /// </summary>
        public string GetSingleUrl(HtmlUrlType? htmlUrlType = null, string HtmlContent = null)
        {
            this._htmlString = HtmlContent ?? this._htmlString;
            this.LoadGiven(HtmlContent);
            var htmlNodes = this.Document.DocumentNode.DescendantsAndSelf().Where(x => (!string.IsNullOrEmpty(x.GetAttributeValue("href", "")) && x.GetAttributeValue("href", "") != "#") || (!string.IsNullOrEmpty(x.GetAttributeValue("src", "")) && x.GetAttributeValue("src", "") != "#"));
            if (htmlNodes != null)
            {
                foreach (var htmlNode in htmlNodes)
                {
                    foreach (var htmlAttr in htmlNode.Attributes.Where(x => x.Name.Equals("src") || x.Name.Equals("href")))
                    {
                        if (htmlUrlType != null)
                        {
                            switch (htmlUrlType)
                            {
                                case HtmlUrlType.Image:
                                    if (htmlNode.Name == "img")
                                    {
                                        return htmlAttr.Value;
                                    }
                                    break;
                                case HtmlUrlType.Audio:
                                    FileInfo audioFile = new FileInfo(htmlAttr.Value);
                                    if (FileModel.FileType(audioFile.Name) == "Audio")
                                    {
                                        return htmlAttr.Value;
                                    }
                                    break;
                                case HtmlUrlType.Video:
                                    FileInfo videoFile = new FileInfo(htmlAttr.Value);
                                    if (FileModel.FileType(videoFile.Name) == "Video")
                                    {
                                        return htmlAttr.Value;
                                    }
                                    break;
                                case HtmlUrlType.Link:
                                    FileInfo FileLink = new FileInfo(htmlAttr.Value);
                                    if (htmlNode.OuterHtml.Contains("<link") && !FileLink.Extension.Equals(".css", StringComparison.OrdinalIgnoreCase))
                                    {
                                        return htmlAttr.Value;
                                    }
                                    break;
                                case HtmlUrlType.Javascript:
                                    if (htmlNode.OuterHtml.Contains("<script"))
                                    {
                                        return htmlAttr.Value;
                                    }
                                    break;
                                case HtmlUrlType.Css:
                                    FileInfo FileCss = new FileInfo(htmlAttr.Value);
                                    if (FileCss.Extension.Equals(".css", StringComparison.OrdinalIgnoreCase))
                                    {
                                        return htmlAttr.Value;
                                    }
                                    break;
                                case HtmlUrlType.Anchor:
                                    if (htmlNode.Name == "a")
                                    {
                                        return htmlAttr.Value;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        else
                        {
                            return htmlAttr.Value;
                        }
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Builds a fresh updating instance from HtmlContent and returns its first URL of the given
        /// type, or defaultUrl when that result is empty; passing null to GetSingleUrl keeps the
        /// markup just loaded.
        /// </summary>
        public static string GetAllUrl(HtmlUrlType? htmlUrlType,string HtmlContent,string defaultUrl)
        {
            HtmlDocument htmlDocument = new HtmlDocument(HtmlContent,true);
            var URL = htmlDocument.GetSingleUrl(htmlUrlType, null);
            if (!string.IsNullOrEmpty(URL))
            {
                return URL;
            }
            return defaultUrl;
        }

        public static string RemoveFroalaFootPrint(string content)
        {
            var htmldocument = HtmlDocument.CreateFromHtmlContent(content, false);
            // A non-updating instance is enough here, because the tree was parsed from this same
            // content and this is the only edit.
            htmldocument.RemoveByAttribute("data-f-id", "pbf");
            // Returns the edited string; the tree still holds the removed element.
            return htmldocument.HtmlString;
        }
        
        /// <summary>
        /// A supplied HtmlContent is reloaded here only when updating; otherwise the text comes
        /// from the tree first loaded.
        /// </summary>
        public string GetInnerText(string HtmlContent=null)
        {
            // Passing markup changes the stored string even when the tree is not reloaded from it.
            this._htmlString = HtmlContent ?? this._htmlString;
            this.Update(this._htmlString);
            // InnerText joins the text of all nodes, with the markup stripped.
            return this.Document.DocumentNode.InnerText;
        }
    }

}
