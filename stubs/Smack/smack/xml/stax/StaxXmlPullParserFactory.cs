// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
// The pull parser over .NET's XmlReader (in place of StAX). An empty element gives a start and an end event.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace org.jivesoftware.smack.xml.stax
{
    /// <summary>
    /// Each call to next clears the attributes and text of the previous event and fills them anew
    /// from the XmlReader, so they belong only to the current event; an empty element leaves a flag
    /// that makes the following call report its end without reading. getAttributeValue treats a
    /// null namespace as no namespace, and ReadElement takes the whole element at once and leaves
    /// the state as on its end.
    /// </summary>
    public class StaxXmlPullParserFactory : XmlPullParserFactory
    {
        public XmlPullParser newXmlPullParser(TextReader reader) => new StaxXmlPullParser(XmlReader.Create(reader));
    }

    internal sealed class StaxXmlPullParser : XmlPullParser
    {
        private const string XmlnsNamespace = "http://www.w3.org/2000/xmlns/";

        private readonly XmlReader _reader;
        private readonly List<(string Namespace, string Name, string Value)> _attributes = new();
        private XmlPullParser.Event _event = XmlPullParser.Event.START_DOCUMENT;
        private string _name;
        private string _text;
        private bool _inEmptyElement;

        internal StaxXmlPullParser(XmlReader reader) => _reader = reader;

        public XmlPullParser.Event next()
        {
            _attributes.Clear();
            _text = null;
            if (_inEmptyElement)
            {
                _inEmptyElement = false;
                return _event = XmlPullParser.Event.END_ELEMENT;
            }

            while (_reader.Read())
            {
                switch (_reader.NodeType)
                {
                    case XmlNodeType.Element:
                        _name = _reader.LocalName;
                        _inEmptyElement = _reader.IsEmptyElement;
                        for (var more = _reader.MoveToFirstAttribute(); more; more = _reader.MoveToNextAttribute())
                        {
                            if (_reader.NamespaceURI != XmlnsNamespace)
                            {
                                _attributes.Add((_reader.NamespaceURI, _reader.LocalName, _reader.Value));
                            }
                        }

                        _reader.MoveToElement();
                        return _event = XmlPullParser.Event.START_ELEMENT;
                    case XmlNodeType.EndElement:
                        _name = _reader.LocalName;
                        return _event = XmlPullParser.Event.END_ELEMENT;
                    case XmlNodeType.Text or XmlNodeType.CDATA or XmlNodeType.Whitespace or XmlNodeType.SignificantWhitespace:
                        _text = _reader.Value;
                        return _event = XmlPullParser.Event.TEXT_CHARACTERS;
                }
            }

            return _event = XmlPullParser.Event.END_DOCUMENT;
        }

        public string nextText()
        {
            if (_event != XmlPullParser.Event.START_ELEMENT)
            {
                throw new XmlException("nextText needs the parser on a start element");
            }

            var text = new StringBuilder();
            while (next() == XmlPullParser.Event.TEXT_CHARACTERS)
            {
                text.Append(_text);
            }

            return _event == XmlPullParser.Event.END_ELEMENT ? text.ToString() : throw new XmlException("An element follows the text of " + _name);
        }

        public string getName() => _event == XmlPullParser.Event.START_ELEMENT || _event == XmlPullParser.Event.END_ELEMENT ? _name : null;

        public string getText() => _text;

        public XmlPullParser.Event getEventType() => _event;

        public int getAttributeCount() => _attributes.Count;

        public string getAttributeName(int index) => _attributes[index].Name;

        public string getAttributeValue(int index) => _attributes[index].Value;

        public string getAttributeValue(string namespaceUri, string attributeName) =>
            _attributes.FirstOrDefault(a => a.Name == attributeName && a.Namespace == (namespaceUri ?? string.Empty)).Value;

        /// <summary>From a start element, the whole element; the parser then stands on its end.</summary>
        internal XElement ReadElement()
        {
            XElement element;
            using (var subtree = _reader.ReadSubtree())
            {
                element = XElement.Load(subtree);
            }

            _inEmptyElement = false;
            _attributes.Clear();
            _event = XmlPullParser.Event.END_ELEMENT;
            return element;
        }
    }
}
