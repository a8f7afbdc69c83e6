/*
 * Tree node holding an integer id, an optional parent and its children, with a one-line ToString
 * and an HTML-style tree dump. The constructor leaves parent null, so linking parents is left to
 * the code that builds the tree.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Dratavo.Connect.ManagementServer.Cache
{
    // Class to store a tree node
    class Node
    {
        public int Id; // Value of node
        public Node? parent;   // Parent of current node
        public List<Node> children; // children of current node

        public Node(int id)
        {
            this.children = new List<Node>();
            this.Id = id;
        }

        public override string ToString() {
            var s = "";
            foreach(var item in children) {
                s += item.Id.ToString() + " ";
            }
            return $"{Id} parent={parent?.Id}, children=[{s}]";
        }
        public void Printy(StringBuilder buffer, string prefix, string childrenPrefix)
        {
            buffer.Append(prefix);
            buffer.Append(Id);
            buffer.Append("<BR>");
            for (int i = 0; i < children.Count; i++)
            {
                Node next = children[i];
                if (i < children.Count - 1)
                {
                    next.Printy(buffer, childrenPrefix + "L--&nbsp;", childrenPrefix + "I&nbsp;&nbsp;&nbsp;");
                }
                else
                {
                    next.Printy(buffer, childrenPrefix + "L---", childrenPrefix + "&nbsp;&nbsp;&nbsp;&nbsp;");
                }
            }
        }
    }}
