namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// Tree of the open tabs: a tab opened from a page is a child of that page's tab, so the depth
    /// first order puts it right after its parent and its earlier children.
    /// </summary>
    public class NAryTree<T>
    {
        private readonly NAryTreeNode<T> root;

        public NAryTree(NAryTreeNode<T> root)
        {
            this.root = root;
            this.OverallNodeCount = 1;
        }

        /// <summary>
        /// Nodes ever added, the root included; it does not go down on removal, so it can number
        /// new nodes uniquely.
        /// </summary>
        public int OverallNodeCount { get; private set; }

        public NAryTreeNode<T> AddNode(T value, NAryTreeNode<T> parent)
        {
            var node = new NAryTreeNode<T>(value) { Parent = parent ?? this.root };
            node.Parent.Children.Add(node);
            this.OverallNodeCount++;
            return node;
        }

        /// <summary>
        /// The node holding the value in the subtree of start, or null.
        /// </summary>
        public NAryTreeNode<T> FindNode(NAryTreeNode<T> start, T value)
        {
            if (start == null)
            {
                return null;
            }

            if (EqualityComparer<T>.Default.Equals(start.Value, value))
            {
                return start;
            }

            foreach (var child in start.Children)
            {
                var found = this.FindNode(child, value);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// Removes the node; its children take its place under its parent.
        /// </summary>
        public void RemoveNode(NAryTreeNode<T> node)
        {
            if (node?.Parent == null)
            {
                return;
            }

            var siblings = node.Parent.Children;
            var index = siblings.IndexOf(node);
            siblings.RemoveAt(index);
            foreach (var child in node.Children)
            {
                child.Parent = node.Parent;
            }

            siblings.InsertRange(index, node.Children);
            node.Children.Clear();
        }

        /// <summary>
        /// The values in depth first order, start first.
        /// </summary>
        public ObservableCollection<T> TraverseDepthFirst(NAryTreeNode<T> start)
        {
            var values = new ObservableCollection<T>();
            var stack = new Stack<NAryTreeNode<T>>();
            if (start != null)
            {
                stack.Push(start);
            }

            while (stack.Count > 0)
            {
                var node = stack.Pop();
                values.Add(node.Value);
                for (var i = node.Children.Count - 1; i >= 0; i--)
                {
                    stack.Push(node.Children[i]);
                }
            }

            return values;
        }
    }

    /// <summary>
    /// A node of <see cref="NAryTree{T}"/>.
    /// </summary>
    public class NAryTreeNode<T>
    {
        public NAryTreeNode(T value)
        {
            this.Value = value;
        }

        public T Value { get; }

        public NAryTreeNode<T> Parent { get; set; }

        public List<NAryTreeNode<T>> Children { get; } = new List<NAryTreeNode<T>>();
    }
}
