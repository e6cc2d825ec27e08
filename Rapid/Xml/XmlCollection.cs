/*
 * Parses an XML string into a tree of XmlNode objects rooted at Root, and writes that tree back
 * out after a declaration line. LoadData resets Root and scans for the first element. The scan and
 * every Read method share one cursor, _itter; each reader leaves it on the last character it
 * consumed, so the calling loop's increment moves past it. ReadNodesRecursive reads a name, then
 * attributes through ReadAttributes, ReadAttribute and ReadValues, then text, comments and child
 * elements up to the closing tag. An encoding named in a parsed declaration is kept, and ToString
 * later writes it back.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace Rapid.Xml
{
    public sealed class XmlCollection
    {
        /// <summary>
        /// Version text written into the declaration by ToString.
        /// </summary>
        public static readonly string XmlVersion = "1.0";
        /// <summary>
        /// Starting encoding for each new collection, because the _encoding initializer reads it at
        /// construction. Encoding.Unicode's WebName is "utf-16", and ToString writes that unless a
        /// parsed declaration named another encoding. Changing this static affects only collections
        /// created afterwards.
        /// </summary>
        public static Encoding XmlDefaultEncoding = Encoding.Unicode;

        public const char ValueSeparator=' ';
        /// <summary>
        /// Used with string.Split, so resolved attribute text such as "a b" becomes two separate
        /// values.
        /// </summary>
        public static char[] ValueSplit = new char[] { ValueSeparator };

        /// <summary>
        /// Second character of "&lt;?xml". It is also the first character of the declarator node's
        /// name, which is what XmlNode.IsDeclarator checks.
        /// </summary>
        internal const char DeclerationFlag = '?';
        internal const char SpecialFlag = '!';
        internal const char CommentFlag = '-';
        internal const char CDataStartFlag = '[';
        internal const char CDataEndFlag = ']';
        internal const char TagStartFlag = '<';
        internal const char TagEndFlag = '>';
        internal const char TagBreakFlag = '/';
        internal const char AttributeAssignFlag = '=';
        internal const char AttributeContainFlag = '"';
    
        /// <summary>
        /// Called with each finished node. A false result moves _itter to the end of the input,
        /// which ends every enclosing read loop, so parsing stops.
        /// </summary>
        private XmlParsedNode OnNodeParsed;
        private bool _ignoreLinebreaks;
        /// <summary>
        /// When non-null, ReadValues passes each attribute value through it before splitting on
        /// spaces.
        /// </summary>
        private XmlGlobalsSheet _globalsResolver;
        
        public XmlNode Root 
        {
            get;
            set;
        }

        public bool IgnoreLinebreaks
        {
            set { _ignoreLinebreaks = value; }
        }

        public XmlGlobalsSheet GlobalsResolver 
        {
            get { return _globalsResolver; }
        }

        /// <summary>
        /// Shared read cursor into the string being parsed. Each Read method continues from where
        /// the previous one left it, so the calls only work in the order CollectParsedData and
        /// ReadNodesRecursive make them.
        /// </summary>
        internal int _itter = 0;
        /// <summary>
        /// Replaced only when a parsed declaration carries an encoding attribute.
        /// </summary>
        private Encoding _encoding = XmlDefaultEncoding;

        public string SourcePath = "";
        
        //---> construct
        public XmlCollection()
        {
            IgnoreLinebreaks = true;
            Root = new XmlNode();
        }

        public string EncodingString
        {
            get { return _encoding.WebName; }
        }

        public override string ToString()
        {
            StringBuilder s = new StringBuilder(2048);
            ToString(s);
            return s.ToString();
        }

        /// <summary>
        /// Writes the declaration, e.g. &lt;?xml version="1.0" encoding="utf-16" ?&gt;, and a
        /// newline, then the whole Root tree starting at indent 0. The encoding is only named here;
        /// the builder still holds a .NET string.
        /// </summary>
        public void ToString(StringBuilder builder)
        {
            builder.Append(TagStartFlag); //start xml declearation
            builder.Append(DeclerationFlag); //start xml declearation
            builder.Append("xml version=\"");
            builder.Append(XmlVersion);
            builder.Append("\" encoding=\"");
            builder.Append(this.EncodingString);
            builder.Append("\" ");
            builder.Append(DeclerationFlag); //end xml declearation

            builder.Append(TagEndFlag + System.Environment.NewLine); //end xml declearation

            Root.ToString(0, builder);
        }

        public void LoadData(string datastring)
        {
            CollectParsedData(datastring);
        }
        
        private void CollectParsedData(string xml_data)
        {
            // Root is reset first. Input shorter than 8 characters, or with no element in it,
            // therefore leaves an empty node named "Undefined".
            Root = new XmlNode("Undefined");
            
            // Stopping two characters before the end keeps the look-ahead reads at _itter+1 and
            // _itter+2 inside the string.
            int strlen = xml_data.Length-2;
            
            if(xml_data.Length < 8) //low minimum size count - to pass this even for empty nodes
            {
                return;
            }

            _itter = 0;

            for(;_itter < strlen; _itter++)
            {
                // Everything before the first '<' is skipped.
                if(xml_data[_itter] == TagStartFlag) //node start
                {
                    char c = xml_data[_itter+1];
                    if(c == DeclerationFlag) //tags within the xml declarator
                    {
                        // Afterwards _itter sits on the declaration's closing '?', and the loop
                        // continues past it.
                        ReadXmlInfo(ref xml_data);
                    }
                    else if(c == SpecialFlag) //special node
                    {
                        if(xml_data[_itter+2] == CDataStartFlag) 
                        {
                            // A top-level "<![" section is not skipped as a whole; the scan just
                            // moves on one character and keeps looking for the next '<'.
                            continue; //skip CDATA flags
                        }
                        else
                        {
                            // Moves _itter to the next '>'; nothing from the comment is kept.
                            ReadComment(ref xml_data);
                        }
                    }
                    else
                    {
                        // The first ordinary element becomes Root, and nothing after it is read.
                        Root = ReadNodesRecursive(ref xml_data);
                        return;
                    }
                }
            }
        }

        //parse <?xml *></?xml>
        private void ReadXmlInfo(ref string xml_data)
        {
            XmlNode declarator = new XmlNode(DeclerationFlag + "xml");
            // _itter starts on '<', so +5 steps over "<?xml" and lands on the character right
            // after "xml".
            this._itter += 5; //move past the declearation flag and the 'xml' declearation
            //read the attributes
            ReadAttributes(ref xml_data, declarator);

            // The declarator node exists only to collect these attributes and is dropped when this
            // method returns.
            if(declarator.HasAttribute("encoding"))
            {
                this._encoding = XmlDefaultEncoding;
                string enc = declarator.GetAttribute("encoding").Value;
                
                try
                {
                    // For example, encoding="utf-8" selects UTF-8. An unknown name raises the
                    // exception below, with the name in its message.
                    this._encoding = Encoding.GetEncoding(enc);
                }
                catch
                {
                    throw new Exception("\""+enc+"\" is not a valid encoding");
                }
            }
        }

        private void ReadComment(ref string xml_data)
        {
            //do nothing yet - only increment
            while(xml_data[_itter] != TagEndFlag)
            {
                _itter++;
            }
        }

        /// <summary>
        /// Starts on the '&lt;', which is skipped, and collects characters until whitespace, '/' or
        /// '&gt;', leaving _itter on that stop character. For "&lt;item id="1"&gt;" it returns
        /// "item" with _itter on the space.
        /// </summary>
        private string ReadNodeType(ref string xml_data)
        {
            string ntype = "";
            for(;_itter<xml_data.Length;_itter++)
            {
                char c = xml_data[_itter];
                if(StringTools.IsWhiteSpaceOrNewLine(c) || 
                    c == TagBreakFlag || 
                    c == TagEndFlag)
                {
                    break;
                }
                else if(c != TagStartFlag)
                {
                    ntype += c;
                }
            }

            return ntype;
        }

        //A recursive function that parses child nodes
        private XmlNode ReadNodesRecursive(ref string xml_data)
        {
            // Collects the node's text content between its tags.
            StringBuilder strb = new StringBuilder(128); //use a string builder instead

            XmlNode node = new XmlNode()
            {
                Name = ReadNodeType(ref xml_data)
            };

            // ReadAttributes returns at once on '/' or '>', so an element without attributes
            // passes straight through.
            if(xml_data[_itter] != TagBreakFlag || 
                xml_data[_itter] != TagEndFlag)
            {
                //read the attributes
                ReadAttributes(ref xml_data, node);
            }

            // Each branch below either consumes a construct and lets the loop's increment step
            // past its last character, or returns with _itter on the '>' that closes this node.
            for(;_itter<xml_data.Length; _itter++)
            {
                // Self-closing form "/>": the node ends here with whatever name and attributes
                // were read.
                if(xml_data[_itter] == TagBreakFlag && 
                    _itter+1 < xml_data.Length && 
                    xml_data[_itter+1] == TagEndFlag)
                {
                    while(_itter < xml_data.Length) //skip past anything unread trailing the node name
                    {
                        if(xml_data[_itter] == TagEndFlag)
                        {
                            break;
                        }

                        _itter++;
                    }

                    node.ValueString = strb.ToString();
                    strb.Length = 0;

                    // A false result from the callback jumps the cursor to the end, so all
                    // callers' loops finish without reading further.
                    if(OnNodeParsed != null && !OnNodeParsed(node))
                    {
                        _itter = xml_data.Length;
                    }

                    return node; //in case of short hand notation
                }
                
                // A '<' starts this node's end tag, a comment, a CDATA section, or a child
                // element.
                if(xml_data[_itter] == TagStartFlag)
                {
                    //end, return node
                    if(xml_data[_itter+1] == TagBreakFlag)
                    {
                        // Any "</" ends the current node. The name after it is skipped up to '>'
                        // and is not compared with Name.
                        node.ValueString = strb.ToString();
                        strb.Length = 0;

                        while(_itter < xml_data.Length) //skip past anything unread trailing the node name
                        {
                            if(xml_data[_itter] == TagEndFlag)
                            {
                                break;
                            }
                    
                            _itter++;
                        }

                        if(OnNodeParsed != null && !OnNodeParsed(node))
                        {
                            _itter = xml_data.Length;
                        }

                        return node;
                    }
                    //special node, a comment, or CDATA
                    else if(xml_data[_itter+1] == SpecialFlag)
                    {
                        char nextc = xml_data[_itter+2];

                        if(nextc == CommentFlag)
                        {
                            // +4 steps over "<!--". The scan then looks for "-->" and stops with
                            // _itter on its '>', so the comment text never reaches strb.
                            _itter+=4;

                            while(_itter < xml_data.Length-3)
                            {
                                if(xml_data[_itter] == CommentFlag && xml_data[_itter+1] == CommentFlag && xml_data[_itter+2] == TagEndFlag)
                                {
                                    _itter+=2;
                                    break;
                                }
                                _itter++;
                            }
                        }
                        else if(nextc == CDataStartFlag)
                        {
                            // +4 steps over "<![C". The search for "]]>" skips the rest of the
                            // section, so CDATA text is not added to the node's value.
                            _itter+=4;

                            while(_itter < xml_data.Length-3)
                            {
                                if(xml_data[_itter] == CDataEndFlag && xml_data[_itter+1] == CDataEndFlag && xml_data[_itter+2] == TagEndFlag)
                                {
                                    _itter+=2;
                                    break;
                                }
                                _itter++;
                            }
                        }
                    }
                    else
                    {
                        //recursively read nodes
                        node.Children.Add(ReadNodesRecursive(ref xml_data));
                    }
                } //read node value string
                else if(xml_data[_itter] != TagEndFlag)
                {
                    // Text is kept verbatim, whitespace and line breaks included, so "<a> hi </a>"
                    // gives ValueString " hi ".
                    strb.Append(xml_data[_itter]);
                }
            }

            // Reached when the input ends before a closing tag; the node is returned with whatever
            // was read.
            if(OnNodeParsed != null && !OnNodeParsed(node))
            {
                _itter = xml_data.Length;
            }

            return node;
        }
        
        //general function, returns only the node that could be parsed past the first xml data flag
        private XmlNode ReadAttributes(ref string xml_data, XmlNode node)
        {
            // Stops on '/', '>' or '?', leaving _itter there for the caller. ReadXmlInfo relies on
            // the '?' stop.
            while(_itter < xml_data.Length)
            {
                char c = xml_data[_itter];
                if(c == TagBreakFlag || c == TagEndFlag || c == DeclerationFlag)
                {
                    break;
                }

                if(!StringTools.IsWhiteSpaceOrNewLine(c)) //skip empty spaces
                {
                    // ReadAttribute returns with _itter on the closing '"', so the increment below
                    // moves past it.
                    node = ReadAttribute(ref xml_data, node);
                }

                _itter++;
            }

            return node;
        }

        private XmlNode ReadAttribute(ref string xml_data, XmlNode node)
        {
            XmlAttribute attribute = new XmlAttribute();
            // Every character up to '=' becomes part of the name, so the expected form is
            // name="value" with no spaces around '='.
            for(;_itter < xml_data.Length; _itter++)
            {
                char c = xml_data[_itter];
                
                switch(c)
                {
                    case AttributeAssignFlag:
                        {
                            _itter+=2; //skip 2 chars: '=' and '"'
                            // Setting through the indexer first removes any attribute of the same
                            // name, so a repeated attribute keeps only its last occurrence.
                            node[attribute.Name] = ReadValues(ref xml_data, attribute);
                        }
                        return node;
                    default:
                        {
                            attribute.Name += c;
                        }
                        break;
                }
            }

            return node;
        }

        /// <summary>
        /// Reads from just after the opening '"' up to the closing '"', splitting on spaces. v="1 2
        /// 3" yields Values "1", "2", "3", and two spaces in a row add an empty value. Returns with
        /// _itter on the closing quote.
        /// </summary>
        private XmlAttribute ReadValues(ref string xmlData, XmlAttribute attrib)
        {
            StringBuilder sb = new StringBuilder(32);

            for(;_itter < xmlData.Length; _itter++)
            {
                switch(xmlData[_itter])
                {
                    case ValueSeparator:
                    case AttributeContainFlag: //end of string
                        {
                            string valueStr = sb.ToString();
                            if(this.GlobalsResolver != null) //scan for globals and comparators
                            {
                                sb.Length = 0;
                                // The resolved text is split again, so a global whose value
                                // contains spaces adds several values.
                                valueStr = GlobalsResolver.ResolveString(valueStr);
                                attrib.Values.AddRange(valueStr.Split(ValueSplit));
                            }
                            else
                            {
                                attrib.Values.Add(valueStr);
                            }
                            
                            sb.Length = 0;
                            
                            if(xmlData[_itter] == AttributeContainFlag)
                            {
                                return attrib;
                            }
                        }
                        break;
                    default:
                        {
                            sb.Append(xmlData[_itter]);
                        }
                        break;
                }
            }

            // Reached only when the input ends inside the value.
            return attrib;
        }

    }

}
