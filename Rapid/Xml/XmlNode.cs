/*
 * Holds one XML element as a mutable tree node: a name, a text value, an ordered attribute list
 * and an ordered child list. Clear creates both lists, so they are never null after construction.
 * Lookup helpers come in pairs: one form throws when nothing matches, and a Try form returns null
 * or false instead. NodeString writes the opening tag, and ToString writes the whole element
 * recursively. Both use the LayoutOptions flags to decide attribute wrapping, sorting and blank
 * lines, and the sort options reorder Attributes and Children in place as a side effect of
 * writing.
 */
using System;
using System.Text;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace Rapid.Xml
{
    public sealed class XmlNode : IEnumerable<XmlNode>, IEnumerable
    {
        public string Name
        {
            get;
            set;
        }

        public string ValueString
        {
            get;
            set;
        }

        public List<XmlAttribute> Attributes
        {
            get;
            set;
        }

        public List<XmlNode> Children
        {
            get;
            set;
        }

        public XmlLayoutOptions LayoutOptions
        {
            get;
            set;
        }

        public int Count
        {
            // Number of direct children only, not descendants.
            get { return Children.Count; }
        }

        //True if node has children. False, if node is at the last recursive progression of the xml file
        public bool HasChildren
        {
            get { return (Children.Count > 0); }
        }

        public bool HasValue
        {
            // ValueString is "" after Clear, so a fresh node has no value. Text set by the parser
            // counts even when it is only whitespace.
            get { return (ValueString.Length > 0); }
        }

        public bool IsDeclarator
        {
            // XmlCollection names its declaration node "?xml", and this check recognizes it by
            // that first character.
            get { return (!string.IsNullOrEmpty(Name) && Name[0] == XmlCollection.DeclerationFlag); }
        }
        
        public XmlNode this[int index]
        {
            // List indexing throws ArgumentOutOfRangeException when index is outside 0 to Count-1.
            get { return Children[index]; }
        }

        public XmlAttribute this[string attribute]
        {
            set
            {//immediately overwrite the attribute
                // The key is used only to find what to remove; the added attribute keeps its own
                // Name, so the two should match. Only the first attribute with that name is
                // removed.
                TryRemoveAttribute(attribute);
                Attributes.Add(value);
            }
        }

        //constructors
        public XmlNode()
        {
            LayoutOptions = XmlLayoutOptions.Auto;
            // Clear creates the lists and sets Name to "Undefined", so a node built this way
            // always has Attributes and Children.
            Clear();
        }

        public XmlNode(string name)
        {
            LayoutOptions = XmlLayoutOptions.Auto;
            // Clear resets Name, so Name must be assigned after it.
            Clear();
            Name = name;
        }

        public XmlNode(string name, XmlLayoutOptions layout)
            : this(name)
        {
            LayoutOptions = layout;
        }

        public XmlNode(string name, IEnumerable<XmlAttribute> attributes)
            : this(name)
        {
            LayoutOptions = XmlLayoutOptions.Auto;
            // Attributes are appended as given, without checking for duplicate names.
            Attributes.AddRange(attributes);
        }

        public XmlNode(string name, XmlAttribute a)
            : this(name)
        {
            LayoutOptions = XmlLayoutOptions.Auto;
            Attributes.Add(a);
        }

        public XmlNode(string name, XmlAttribute a1, XmlAttribute a2)
            : this(name)
        {
            LayoutOptions = XmlLayoutOptions.Auto;
            Attributes.Add(a1);
            Attributes.Add(a2);
        }

        internal static int DefaultCompareAttributes(XmlAttribute a, XmlAttribute b)
        {
            // Orders attributes by Name with string.CompareTo, which compares using the current
            // culture.
            return a.Name.CompareTo(b.Name);
        }

        internal static int DefaultCompareNodes(XmlNode a, XmlNode b)
        {
            // Nodes with fewer children sort first, e.g. a leaf before a node with 3 children.
            // Equal counts fall back to Name order.
            if (a.Count < b.Count)
            {
                return -1;
            }
            if (b.Count < a.Count)
            {
                return 1;
            }

            return a.Name.CompareTo(b.Name);
        }

        public List<XmlNode>.Enumerator GetEnumerator()
        {
            // Returning the public struct enumerator lets foreach over a node walk its children
            // without boxing.
            return Children.GetEnumerator();
        }

        //explicit interface implementation
        IEnumerator<XmlNode> IEnumerable<XmlNode>.GetEnumerator()
        {
            return Children.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Children.GetEnumerator();
        }

        public bool GetLayoutFlag(XmlLayoutOptions flag)
        {
            // True only when every bit of flag is set in LayoutOptions; both sides are cut to
            // their low 8 bits.
            return (((byte)LayoutOptions) & ((byte)flag)) == ((byte)flag);
        }

        //clears all attributes and children
        public void Clear()
        {
            // Existing lists are emptied rather than replaced, so code holding a reference to
            // Attributes or Children sees them empty too.
            Name = "Undefined";
            ValueString = "";

            if(Attributes == null)
            {
                Attributes = new List<XmlAttribute>();
            }
            else
            {
                Attributes.Clear();
            }

            if(Children == null)
            {
                Children = new List<XmlNode>();
            }
            else
            {
                Children.Clear();
            }
        }

        //counts the amount of nodes that child N has with "requiredAttribute". If the parent node has this attribute, then it is counted as well
        public int CountChildrenRecursive(string requiredAttribute)
        {
            // Counts this node and all descendants that carry the attribute. If the node has it
            // and 2 of its 3 leaf children do, the result is 3.
            int count = TryGetAttribute(requiredAttribute) == null ? 0 : 1;

            for (int i = 0; i < Children.Count; i++)
            {
                count += GetChild(i).CountChildrenRecursive(requiredAttribute);
            }

            return count;
        }

        public void Add(XmlNode child)
        {
            // A null child is ignored rather than added.
            if(child == null)
            {
                return;
            }

            Children.Add(child);
        }

        public XmlNode CreateChild(string nodeName)
        {
            // The new child is appended after the existing children and returned so the caller can
            // fill it in.
            XmlNode child = new XmlNode(nodeName);
            Children.Add(child);
            return child;
        }

        public void Merge(XmlNode node)
        {
            Merge(node, false);
        }

        public void Merge(XmlNode node, bool overwriteAttributes)
		{
			foreach (XmlAttribute attrib in node.Attributes)
			{
                // A match is found through XmlAttribute's Equals, not by name. A matched attribute
                // changes only when overwriteAttributes is true.
                int index = Attributes.IndexOf(attrib);

                if(index >= 0)
                {
                    if (overwriteAttributes)
                    {
                        Attributes[index].Overwrite(attrib);
                    }
                }
                else
                {
                    // The same attribute object is added, so both nodes then share it.
                    Attributes.Add(attrib);
                }

			}

			for (int i = 0; i < node.Count; i++)
			{
				// Children are appended by reference, not copied, so each merged child then sits
				// in both trees.
				Add(node.GetChild(i));
			}
		}

		public XmlNode GetChild(int pos)
		{
            return Children[pos];
		}

		public XmlNode FindChild(string name)
		{
			// Returns the first child whose name matches exactly; later children with the same
			// name are never reached.
			for (int i = 0; i < Count; i++)
			{
				if (GetChild(i).Name == name)
				{
					return GetChild(i);
				}
			}

			throw new Exception("Could not find child \"" + name + "\"!");
		}

		// Returns null if did not find child
		public XmlNode TryFindChild(string name)
		{
			for (int i = 0; i < Count; i++)
			{
				if (GetChild(i).Name == name)
				{
					return GetChild(i);
				}
			}

			return null;
		}

        // Returns false if did not find child
        public bool TryFindChild(string name, out XmlNode node)
        {
            node = null;

            for (int i = 0; i < Count; i++)
            {
                if (GetChild(i).Name == name)
                {
                    node = GetChild(i);
                    return true;
                }
            }

            return false;
        }

        public XmlAttribute GetAttribute(string name)
        {
            try
            {
                // List.Find returns null when nothing matches. The exception below then quotes
                // this node's opening tag as written by NodeString, which also sorts Attributes if
                // SortAttributes is set.
                XmlAttribute a = Attributes.Find((t) => { return t.Name == name; });

                if (a != null)
                {
                    return a;
                }
            }
            catch { }

            throw new Exception("Could not find attribute \"" + name +"\" in " + NodeString());
        }

        // Returns null if did not find attribute
        public XmlAttribute TryGetAttribute(string name)
        {
            try
            {
                return Attributes.Find((t) => { return t.Name == name; });
            }
            catch { }

            return null;
        }

        public bool TryGetAttribute(string name, out XmlAttribute attribute)
        {
            attribute = null;

            try
            {
                attribute = Attributes.Find((t) => { return t.Name == name; });

                if (attribute != null)
                {
                    return true;
                }
            }
            catch { }

            return false;
        }

        public T TryGetAttributeValue<T>(string name, T defaultValue)
        {
            try
            {
                XmlAttribute a = Attributes.Find((t) => { return t.Name == name; });

                if (a != null)
                {
                    // Only the first value is converted. A missing attribute and an exception from
                    // GetValue both yield defaultValue.
                    return a.GetValue<T>(0);
                }
            }
            catch
            {
            }

            return defaultValue;
        }

        public void TryRemoveAttribute(string name)
        {
            for (int i = 0; i < Attributes.Count; i++)
            {
                if (Attributes[i].Name == name)
                {
                    Attributes.RemoveAt(i);
                    // Stops after the first match, so only one attribute with that name is
                    // removed.
                    break;
                }
            }
        }

        public bool HasAttribute(string name)
        {
            return (Attributes.FindIndex((t) => { return t.Name == name; }) >= 0);
        }

        public XmlAttribute CreateAttribute(string name)
        {
            XmlAttribute a;

            // An existing attribute is emptied and reused, keeping its position and object
            // identity; otherwise a new one is appended at the end.
            if (TryGetAttribute(name, out a))
            {
                a.Clear();
            }
            else
            {
                a = new XmlAttribute(name);

                Attributes.Add(a);
            }

            return a;
        }

        public XmlAttribute CreateAttribute(string name, object value)
        {
            XmlAttribute a = CreateAttribute(name);

            a.Add(value);

            return a;
        }

        public XmlAttribute CreateAttribute(string name, object value1, object value2, object value3)
        {
            XmlAttribute a = CreateAttribute(name);

            a.Add(value1);
            a.Add(value2);
            a.Add(value3);

            return a;
        }

        public XmlAttribute CreateAttribute(string attribute_name, Array values)
        {
            XmlAttribute attrib = CreateAttribute(attribute_name);

            // The whole array goes to a single Add call on the attribute.
            attrib.Add(values);

            return attrib;
        }

        // An attribute cannot be set with an empty name!
        public void SetAttribute(XmlAttribute a)
        {
            // A nameless attribute is rejected before anything is removed.
            if (string.IsNullOrEmpty(a.Name))
            {
                throw new Exception("Can't set attribute with empty name!");
            }

            if (HasAttribute(a.Name))
            {
                // The old entry is removed first so at most one attribute of this name remains;
                // the new one is then appended at the end.
                TryRemoveAttribute(a.Name);
            }

            Attributes.Add(a);
        }
        
        /*turning nodes into strings*/

        public string NodeString()
        {
            var s = new StringBuilder();
            NodeString(0, s);
            return s.ToString();
        }

        public void NodeString(int tabs, StringBuilder builder)
        {
            // Cascade mode, one attribute per line, needs at least 5 attributes and the
            // CascadeAttributes flag. Sorting needs at least 2 attributes and SortAttributes.
            // Grouping by first letter needs sorting and at least 20 attributes, and acts only in
            // cascade mode.
            bool cascade = (Attributes.Count >= 5) ? GetLayoutFlag(XmlLayoutOptions.CascadeAttributes) : false;
            bool cascadesort = (Attributes.Count >= 2) ? GetLayoutFlag(XmlLayoutOptions.SortAttributes) : false;
            bool cascaderule = cascadesort && (Attributes.Count >= 20);
            
            if (cascadesort)
            {
                // Sorts the node's own list, so the new order remains after writing.
                Attributes.Sort(DefaultCompareAttributes);
            }

            builder.Append(XmlCollection.TagStartFlag);
            //own declaration
            if (IsDeclarator)
            {
                builder.Append(XmlCollection.DeclerationFlag);
            }
            builder.Append(this.Name);

            // Marks where the current line's attribute text starts; the 50-character wrap below
            // measures from here.
            int accPos = builder.Length;
            bool multiline = cascade;

            char lastChar = (char)0;
            char newChar = (char)0;

            for (int i = 0; i < Attributes.Count; i++)
            {
                XmlAttribute attr = Attributes[i];

                //write them cascade style
                if (cascade)
                {
                    if(cascaderule)
                    {
                        if(string.IsNullOrEmpty(attr.Name))
                        {
                            newChar = (char)0;
                        }
                        else
                        {
                            newChar = attr.Name[0];
                        }

                        // In grouped mode a blank line is added whenever the first letter changes,
                        // e.g. between the last "b..." and the first "c..." attribute.
                        if(lastChar != (char)0 && lastChar != newChar)
                        {
                            builder.AppendLine();    
                        }
                        lastChar = newChar;
                    }

                    builder.AppendLine(); //newline
                    builder.Append('\t', tabs + 1); //extra line for each attribute

                    attr.ToString(ref builder);
                }
                else //keep attributes on the same line
                {
                    builder.Append(' '); //attributes are written in the tab (CSV)

                    //flush to new line if content on current line exceed 50 chars
                    if (builder.Length - accPos > 50)
                    {
                        // The check runs before the attribute is written, so a line can run past
                        // 50 characters by up to one attribute's length. Wrapping resets accPos
                        // and marks the tag as multiline.
                        builder.AppendLine(); //newline
                        builder.Append('\t', tabs + 1); //extra line for each attribute
                        accPos = builder.Length;
                        multiline = true;
                    }

                    attr.ToString(ref builder);
                }
            }

            // After any wrap or cascade, the closing '>' goes on its own line at the node's
            // indent.
            if (multiline)
            {
                builder.AppendLine(); //want to have node entries alligned along the Name
                builder.Append('\t', tabs);
            }

            if (IsDeclarator)
            {
                builder.Append(XmlCollection.DeclerationFlag);
            }

            // A node with neither children nor a value is written self-closing, and ToString then
            // adds no end tag.
            if (HasChildren || HasValue)
            {
                builder.Append(XmlCollection.TagEndFlag); //normal tag declaration
            }
            else
            {
                builder.Append(XmlCollection.TagBreakFlag); //shorthand tag declaration
                builder.Append(XmlCollection.TagEndFlag);
            }
        }

        public override string ToString()
        {
            var s = new StringBuilder(128);
            ToString(0, s);
            return s.ToString();
        }

        public void ToString(int tabs, StringBuilder builder)
        {
            // One tab per depth level.
            builder.Append('\t', tabs);
            NodeString(tabs, builder);

            // The declaration node is written as its opening tag only.
            if(IsDeclarator)
            {
                return; //skip children parsing on xml declearation
            }

            if (HasChildren)
            {
                //write them keeping node name consistency
                bool sorted = (Count >= 2) ? GetLayoutFlag(XmlLayoutOptions.SortChildren) : false;
                // Sorting needs at least 2 children and the SortChildren flag, reorders Children
                // in place, and takes precedence over SeparateChildren.
                bool separated = GetLayoutFlag(XmlLayoutOptions.SeparateChildren);

                char lastChar = (char)0;
                char newChar = (char)0;

                if(sorted)
                {
                    Children.Sort(DefaultCompareNodes);
                }

                //for all children ...
                for (int i = 0; i < Children.Count; i++)
                {
                    builder.AppendLine();
                    XmlNode child = GetChild(i);
                    //each child occupies a new line

                    child.ToString(tabs + 1, builder);
                    
                    if (sorted) //allign node structures
                    {
                        if(string.IsNullOrEmpty(child.Name))
                        {
                            newChar = (char)0;
                        }
                        else
                        {
                            newChar = child.Name[0];
                        }
                        
                        // The check runs after the child is written, so the blank line falls
                        // between the last child of one first letter and the first child of the
                        // next.
                        if(lastChar != (char)0 && lastChar != newChar)
                        {
                            builder.AppendLine();    
                        }
                        lastChar = newChar;
                    }
                    else if (separated) //separate just to make it more readable
                    {
                        // Adds a blank line after every child, including the last.
                        builder.AppendLine();
                    }
                }

                //need to align the end tag
                builder.AppendLine();
                builder.Append('\t', tabs);
            }
            else if (HasValue)
            {
                // The value is written as stored, on the same line as both tags.
                builder.Append(ValueString);
            }
            else //avoid adding closing tags in these conditions!
            {
                return;
            }

            // The end tag uses this node's Name. With children, it follows a newline at this
            // node's own indent.
            builder.Append(XmlCollection.TagStartFlag);
            builder.Append(XmlCollection.TagBreakFlag);
            builder.Append(this.Name);
            builder.Append(XmlCollection.TagEndFlag);
        }
    }
}
