// Stand-in for the Winista HTML parser (Winista.Text.HtmlParser), which no registry serves:
// only what BLL.ParseFileName calls. The parsing itself is handed on to AngleSharp.
using System;
using System.Collections.Generic;
using AngleSharp.Dom;
using Winista.Text.HtmlParser.Lex;
using Winista.Text.HtmlParser.Nodes;
using Winista.Text.HtmlParser.Tags;
using Winista.Text.HtmlParser.Util;

namespace Winista.Text.HtmlParser
{
    public interface INode
    {
        string ToPlainTextString();
    }

    public interface NodeFilter
    {
        bool Accept(INode node);
    }

    public class Parser
    {
        Lexer lexer;

        public Parser(Lexer lexer)
        {
            this.lexer = lexer;
        }

        //文档中所有符合 filter 的标签
        public NodeList Parse(NodeFilter filter)
        {
            NodeList list = new NodeList();
            IDocument doc = new AngleSharp.Html.Parser.HtmlParser().ParseDocument(lexer.Html);
            foreach (IElement element in doc.All)
            {
                // Only elements from AngleSharp's HTML5 tree reach the filter: text and comment
                // nodes are never offered, and html, head and body are added when the page lacks
                // them, unlike Winista's own parser.
                INode node = element.LocalName == "a" ? new ATag(element) : new TagNode(element);
                if (filter.Accept(node))
                    list.Add(node);
            }
            return list;
        }
    }
}

namespace Winista.Text.HtmlParser.Lex
{
    public class Lexer
    {
        public Lexer(string html)
        {
            Html = html;
        }

        internal string Html;
    }
}

namespace Winista.Text.HtmlParser.Nodes
{
    public class TagNode : INode
    {
        IElement element;

        public TagNode(IElement element)
        {
            this.element = element;
        }

        public string ToPlainTextString()
        {
            return element.TextContent;
        }

        public string GetAttribute(string name)
        {
            return element.GetAttribute(name);
        }
    }
}

namespace Winista.Text.HtmlParser.Tags
{
    public class ATag : TagNode
    {
        public ATag(IElement element)
            : base(element)
        {
        }
    }
}

namespace Winista.Text.HtmlParser.Filters
{
    public class NodeClassFilter : NodeFilter
    {
        Type type;

        public NodeClassFilter(Type type)
        {
            this.type = type;
        }

        public bool Accept(INode node)
        {
            return type.IsInstanceOfType(node);
        }
    }
}

namespace Winista.Text.HtmlParser.Util
{
    public class NodeList : List<INode>
    {
    }
}
