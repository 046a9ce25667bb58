using System;
using System.Collections;

namespace IXVEVO.Imaging.Wjp.Core.Framework
{
	/// <summary>
	/// Mapping from types to instances.
	/// </summary>
	internal class TypeTreeNode
	{
		/// <summary>
		/// Set once in the constructor; the tree relies on a node's type never changing.
		/// </summary>
		private Type type;
		/// <summary>
		/// Items keep their insertion order, and the tree's readers return them in that order.
		/// </summary>
		private ArrayList items;
		private ArrayList children;

		/// <summary>
		/// Create a new node in the TypeTree.
		/// </summary>
		/// <param name="type">The type associated with the node.</param>
		public TypeTreeNode(Type type)
		{
			this.type = type;
			children = new ArrayList();
			items = new ArrayList();
		}


		/// <summary>
		/// A read-only copy of the TypeTreeNode type.
		/// </summary>
		internal Type Type
		{
			get
			{
				return type;
			}
		}


		/// <summary>
		/// A read-only copy of the items associated with this TypeTreeNode.
		/// </summary>
		internal ICollection Items
		{
			get
			{
				// The live list is returned, so callers can still change it by casting; TypeTree
				// only reads it and copies out.
				return items;
			}
		}


		/// <summary>
		/// The collection of children below this node in the tree.
		/// </summary>
		internal ICollection Children
		{
			get
			{
				// The live list; enumerating it while AddChild or RemoveChild runs would throw, so
				// TypeTree only touches it under its lock.
				return children;
			}
		}


		/// <summary>
		/// Add a child node.
		/// </summary>
		/// <param name="child">The node to add as a child.</param>
		internal void AddChild(TypeTreeNode child)
		{
			children.Add(child);
		}


		/// <summary>
		/// Remove a child of this node in the tree.
		/// </summary>
		/// <param name="child">The child node to remove.</param>
		internal void RemoveChild(TypeTreeNode child)
		{
			children.Remove(child);
		}


		/// <summary>
		/// Add an item to a node.
		/// </summary>
		/// <param name="item">An item to addd.</param>
		internal void AddItem(object item)
		{
			items.Add(item);
		}


		/// <summary>
		/// Remove an item from a node.
		/// </summary>
		/// <param name="item">The item to remove.</param>
		internal void RemoveItem(object item)
		{
			// Removes only the first equal item, and does nothing when the item is absent.
			items.Remove(item);
		}
	}
}
