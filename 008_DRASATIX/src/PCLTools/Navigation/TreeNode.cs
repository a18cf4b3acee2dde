/*
 * Generic tree node that keeps a back-link to its parent and enumerates only its direct children,
 * not the whole subtree.
 */
using System.Collections;
using System.Collections.Generic;

namespace PCLTools.Navigation
{
    public class TreeNode<T> : IEnumerable<TreeNode<T>>
    {
        public T Data { get; set; }
        public TreeNode<T> Parent { get; set; }
        public ICollection<TreeNode<T>> Children { get; set; }

        public TreeNode(T data)
        {
            this.Data = data;
            this.Children = new LinkedList<TreeNode<T>>();
        }

        /// <summary>
        /// Wraps the value in a new node whose Parent is this node, and returns that node so
        /// callers can keep adding below it.
        /// </summary>
        public TreeNode<T> AddChild(T child)
        {
            TreeNode<T> childNode = new TreeNode<T>(child) { Parent = this };
            this.Children.Add(childNode);
            return childNode;
        }

        public IEnumerator<TreeNode<T>> GetEnumerator()
        {
            return this.Children.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
