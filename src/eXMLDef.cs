/*
 * Wraps an XmlDocument with slash-path read and write helpers and file load and save. GetPath
 * resolves a path relative to a node, or to the document root, optionally with an attribute
 * predicate on its last step, and can build each missing element along the way. SetValue and every
 * GetValue overload go through it. The typed GetValue overloads convert an element's text and fall
 * back to the caller's default when the conversion fails. FileName records the last file loaded or
 * saved, so that the parameterless Save writes back to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Xml;

namespace BoulderDashPortal.Code
{
    public class eXMLDef
    {
        public XmlDocument XML;
        public string FileName;

        public eXMLDef()
        {
            // A new document holds only an XML 1.0 UTF-8 declaration; a successful Load replaces
            // it.
            XML = new XmlDocument();
            XmlNode XMLDeclaration = XML.CreateXmlDeclaration("1.0", "UTF-8", null);
            XML.AppendChild(XMLDeclaration);
            FileName = "";
        }

        public XmlNode GetPath(XmlNode Node, string Path, string Attribute, bool AutoCreate)
        {
            XmlNode Result;

            // Strips one leading and one trailing slash, so "/Cave/Level/" becomes "Cave/Level"
            // and the query is relative to Node.
            Path = Path.Trim();

            if (Path.Length > 0)
            {
                if (Path.Substring(0, 1) == @"/")
                {
                    Path = Path.Remove(0, 1);
                }
                if (Path.Substring(Path.Length - 1, 1) == @"/")
                {
                    Path = Path.Remove(Path.Length - 1, 1);
                }
            }

            string[] Fields = Path.Split('/');

            string Check;
            if (Attribute != "")
            {
                // Attribute is a predicate body such as "id='1'", and it is applied only to the
                // last step of the path.
                Check = "[@" + Attribute + "]";
            }
            else
            {
                Check = "";
            }

            if (Node == null)
            {
                // A null node means the search starts at the document root.
                Node = XML.SelectSingleNode("/");
            }

            // The whole path is tried in one query first; it is walked step by step only if that
            // finds nothing.
            Result = Node.SelectSingleNode(Path + Check);
            if (Result != null)
            {
                Node = Result;
            }
            else
            {
                if (AutoCreate)
                {
                    // Walks the steps one at a time, reusing existing children and creating
                    // missing ones. For example, "Cave/Level" where Cave already exists creates
                    // only Level under it.
                    for (int i = 0; i < Fields.Count(); i++)
                    {
                        string SubCheck = Fields[i];
                        if (i == Fields.Count() - 1)
                        {
                            SubCheck += Check;
                        }
                        // Because the predicate is on the last step only, an element with the same
                        // name but a different attribute value is not reused, and a new sibling is
                        // added instead.
                        Result = Node.SelectSingleNode(SubCheck);
                        if (Result == null)
                        {
                            Result = XML.CreateElement(Fields[i]);
                            if (Attribute != "")
                            {
                                if (i == Fields.Count() - 1)
                                {
                                    // Splits on '=' and drops the quotes around the right side,
                                    // so "id='1'" gives the value 1 that the predicate matches; an
                                    // Attribute with no '=' throws here.
                                    string[] Fields2 = Attribute.Split('=');
                                    XmlAttribute Attr = XML.CreateAttribute(Fields2[0]);
                                    Attr.Value = Fields2[1].Trim('"', '\'');
                                    Result.Attributes.Append(Attr);
                                }
                            }
                            Node.AppendChild(Result);
                        }
                        Node = Result;
                    }
                }
                else
                {
                    // Without AutoCreate, a path that is not found returns null.
                    Node = null;
                }
            }

            return Node;
        }
        public XmlNode SetValue(XmlNode Node, string Name, string Value)
        {
            // The path is created if missing, and setting InnerText replaces any existing
            // children.
            Node = GetPath(Node, Name, "", true);

            if (Node != null)
            {
                Node.InnerText = Value;
            }

            return Node;
        }
        public string GetValue(XmlNode Node, string Name)
        {
            string Result = "";

            Node = GetPath(Node, Name, "", false);
            if (Node != null)
            {
                // Text is returned only for an element with at most one child node. An element
                // with several children, or a path that is not found, reads as "".
                if (Node.ChildNodes.Count <= 1 && Node.NodeType == XmlNodeType.Element)
                {
                    Result = Node.InnerText;
                }
            }

            return Result;
        }
        public int GetValue(XmlNode Node, string Name, int Default)
        {
            int Result;
            string Value = GetValue(Node, Name);
            try
            {
                // "12" gives 12; "abc", or "" from a path that is not found, gives Default.
                Result = System.Convert.ToInt32(Value);
            }
            catch 
            {
                Result = Default;
            }

            return Result;
        }
        public double GetValue(XmlNode Node, string Name, double Default)
        {
            double Result;
            string Value = GetValue(Node, Name);
            try
            {
                // Parsed with the current culture's number format, and Default is used on failure.
                Result = System.Convert.ToDouble(Value);
            }
            catch
            {
                Result = Default;
            }

            return Result;
        }
        public bool GetValue(XmlNode Node, string Name, bool Default)
        {
            bool Result;
            string Value = GetValue(Node, Name);
            try
            {
                // Accepts "True" or "false" in any letter case; "1" or "" throws, so Default is
                // used.
                Result = System.Convert.ToBoolean(Value);
            }
            catch
            {
                Result = Default;
            }

            return Result;
        }
        public DateTime GetValue(XmlNode Node, string Name, DateTime Default)
        {
            DateTime Result;
            string Value = GetValue(Node, Name);
            try
            {
                Result = System.Convert.ToDateTime(Value);
            }
            catch
            {
                Result = Default;
            }

            return Result;
        }

        public bool Load(string FileName)
        {
            bool Result = false;

            // An empty name returns false and changes nothing. A file that does not exist also
            // returns false and keeps the current document.
            if (FileName == "")
            {
                return Result;
            }

            if (System.IO.File.Exists(FileName))
            {
                XML.Load(FileName);
                this.FileName = FileName;
                Result = true;
            }

            return Result;
        }
        public bool Save(string FileName)
        {
            bool Result = false;

            if (FileName == "")
            {
                return Result;
            }

            // FileName is updated only after XML.Save returns, so a failed write leaves the
            // previous name in place.
            XML.Save(FileName);
            this.FileName = FileName;
            Result = true;

            return Result;
        }
        public bool Save()
        {
            // Writes to the last file loaded or saved. Before any Load or Save, FileName is "", so
            // this returns false.
            return Save(this.FileName);
        }
    }
}
