// Replacement for Smack 4.4 (XMPP client library, IKVM-converted Java): only the members the callers use.
// A data form (XEP-0004) as a service sends it, and its fillable copy that is sent back as a submit form.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace org.jivesoftware.smackx.xdata.form
{
    public class Form
    {
        internal static readonly XNamespace Namespace = "jabber:x:data";

        private readonly XElement _form;

        internal Form(XElement form) => _form = form;

        public FillableForm getFillableForm() => new(_form.Elements(Namespace + "field").Select(f => (string)f.Attribute("var")).Where(v => v is not null));
    }

    public sealed class FillableForm
    {
        private readonly List<string> _fields;
        private readonly Dictionary<string, string> _answers = new();

        internal FillableForm(IEnumerable<string> fields) => _fields = fields.ToList();

        public void setAnswer(string fieldName, string answer)
        {
            if (!_fields.Contains(fieldName))
            {
                throw new ArgumentException($"Field '{fieldName}' not found in the form");
            }

            _answers[fieldName] = answer;
        }

        public void setAnswer(string fieldName, int answer) => setAnswer(fieldName, answer.ToString());

        internal XElement ToSubmitForm() =>
            new(Form.Namespace + "x", new XAttribute("type", "submit"),
                _answers.Select(a => new XElement(Form.Namespace + "field", new XAttribute("var", a.Key), new XElement(Form.Namespace + "value", a.Value))));
    }
}
