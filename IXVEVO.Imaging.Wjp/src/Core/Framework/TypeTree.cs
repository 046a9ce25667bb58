using System;
using System.Collections;

namespace IXVEVO.Imaging.Wjp.Core.Framework
{
	/// <summary>
	/// Represents a mapping from components to a type hierarchy.  There are a group of components mapped
	/// to each type organized with ancestors and descendants able to recieve the components for affected
	/// types.
	/// </summary>
	internal class TypeTree
	{
		/// <summary>
		/// The root node is never replaced, so every type added must be the root type or derive
		/// from it.
		/// </summary>
		TypeTreeNode rootNode;
		/// <summary>
		/// A private lock object, so outside code cannot take the same lock and stall the tree.
		/// </summary>
		object synchRoot;

		public TypeTree(Type rootType)
		{
			rootNode = new TypeTreeNode(rootType);
			synchRoot = new object();
		}
	
		/// <summary>
		/// Add an component to the tree associated with the specified type.
		/// </summary>
		/// <param name="type">The specific type with which the component is associated.</param>
		/// <param name="item">The component to be added.</param>
		public void Add(Type type, object item)
		{
			// Check arguments, it's dangeorus to have other code manage and manipulate
			// the trees
			if(type == null)
				throw new ArgumentNullException("type");

			if(item == null)
				throw new ArgumentNullException("item");

			// Only the root is checked here; deeper placement is settled by the recursive Add,
			// which may push existing nodes down.
			if(!type.IsSubclassOf(rootNode.Type) && !type.Equals(rootNode.Type))
				throw new ArgumentException("The supplied type is not a member of this type hierarchy.");

			lock(synchRoot)
			{
				// The whole insert runs under the lock because InsertNewNode moves children
				// between nodes, and a reader walking mid-move could miss a branch.
				Add(rootNode, type, item);
			}
			
		}

		/// <summary>
		/// Remove an item from the tree.
		/// </summary>
		/// <param name="type">The specific type with which the component is associated.</param>
		/// <param name="item">The component to be removed.</param>
		public void Remove(Type type, object item)
		{
			//Guard
			if(type == null)
				throw new ArgumentNullException("type");
			if(item == null)
				throw new ArgumentNullException("item");

			lock(synchRoot)
			{
				//Find the node associated with the type
				TypeTreeNode targetNode = FindTargetNode(rootNode, type);
				// A type never added has no node, so removing from it is quietly a no-op rather
				// than an error.
				if(targetNode != null)
					targetNode.RemoveItem(item);
			}
		}

		/// <summary>
		/// Returns all items from nodes in the tree for a node with a type and it's ancestors (superclass types).
		/// </summary>
		/// <param name="type">The lowest subclass type for which to return items.</param>
		/// <returns>The list of items in the same order as they were added to the tree.</returns>
		public IList GetItemsForAncestors(Type type)
		{
			//Guard
			if(type == null)
				throw new ArgumentNullException("type");

			// A fresh list is built under the lock, so callers may change it without touching the
			// tree.
			ArrayList items = new ArrayList();

			lock(synchRoot)
			{
				// Items come out root first, then each level down to the type, so base-type items
				// always come before derived ones.
				FillItemsForType(rootNode, type, items);
			}
			return items;
		}

		/// <summary>
		/// Gets all the items for a particular type without the items for ancestor types.
		/// </summary>
		/// <param name="type">The type for which to find the components.</param>
		/// <returns>The list of items in the same order as they were added to the tree, empty if the item was not found in the tree.</returns>
		public IList GetItems(Type type)
		{
			//Guard
			if(type == null)
				throw new ArgumentNullException("type");

			ArrayList items = new ArrayList();

			lock(synchRoot)
			{
				// This can match a node for a subclass of the type when the type itself has no
				// node, so its items may belong to a more derived type.
				TypeTreeNode typeNode = FindFirstNode(rootNode, type);
				if(typeNode != null)
					CopyItems(typeNode, items);
			}

			return items;
		}

		#region Private Members

		/// <summary>
		/// Find the node for a type.  This can be the node specifically for the type or for a subclass, which may be
		/// multiple levels beneath the current node.
		/// </summary>
		/// <param name="node">The node at which to start looking.</param>
		/// <param name="type">The type for which to look.</param>
		/// <returns>A node associated with the type or its subclasses.</returns>
		private TypeTreeNode FindFirstNode(TypeTreeNode node, Type type)
		{
			// A node whose type derives from the one asked for counts as a match, and the first
			// such node in child order wins.
			if(node.Type.Equals(type) || node.Type.IsSubclassOf(type))
				return node;

			foreach(TypeTreeNode childNode in node.Children)
			{
				TypeTreeNode testNode = FindFirstNode(childNode, type);
				if(testNode != null)
					return testNode;
			}

			return null;
		}


		/// <summary>
		/// Recurse the tree from the node with the most specific type to the base of the hierarchy
		/// and copy the items from all of the nodes encountered in the path into the supplied array list.
		/// </summary>
		/// <param name="node">The node that is at the head of the type catalog for this hierarchy.</param>
		/// <param name="type">The type for which to gather components.</param>
		/// <param name="items">The array list into which the components are added.</param>
		private void FillItemsForType(TypeTreeNode node, Type type, ArrayList items)
		{
			//The the target node is the same as this type, just copy the items here and quit
			if(node.Type.Equals(type))
			{
				// Stops here, so items of descendant types are never included.
				CopyItems(node, items);
				return;
			}

			// The argument type is not a member of this type hierarchy at any point in the tree, so quit 
			if(!type.IsSubclassOf(node.Type))
				return;

			// If it is a member of the type hierarchy, copy the current node items and move on to the children of this node
			CopyItems(node, items);
			// Only the one child on the path to the type is followed; siblings are skipped.
			foreach(TypeTreeNode childNode in node.Children)
			{
				// The tree keeps each type under a single related child, so at most one child can
				// match.
				if(type.IsSubclassOf(childNode.Type) || type.Equals(childNode.Type))
				{
					FillItemsForType(childNode, type, items);

					//We can break out of the foreach loop here because a type can only resolve
					//itself to one child in the tree, but we want to keep filling in the stack
					//if necessary
					break;
				}
			}
		}


		/// <summary>
		/// Copy all the items from a node to an array list.
		/// </summary>
		/// <param name="node">The node from which to copy the items.</param>
		/// <param name="items">The target IList implementing class to add the items to.</param>
		private void CopyItems(TypeTreeNode node, ArrayList items)
		{
			// Items are copied one by one so the caller's list never shares storage with the node.
			foreach(object item in node.Items)
				items.Add(item);
		}


		/// <summary>
		/// Find a target node in the type tree recursively.
		/// </summary>
		/// <param name="node">The current node from which we want to start looking.</param>
		/// <param name="type">The type that we're trying to resolve to a specific node.</param>
		/// <returns>The node associated with the type.  Null if the type could not be resolved and it's not an error condition.</returns>
		private TypeTreeNode FindTargetNode(TypeTreeNode node, Type type)
		{
			//If we have a node with the specific type, we're done!
			if(type.Equals(node.Type))
				return node;

			//If the type is not a subclass of this node, this node is not it.
			if(!type.IsSubclassOf(node.Type))
				return null;

			//If the type is a subclass somewhere below this node, start with the
			//children and do the same resolution
			foreach(TypeTreeNode childNode in node.Children)
			{
				// An exact match is taken before the subclass test, since a type is not a subclass
				// of itself.
				if(type.Equals(childNode.Type))
					return childNode;

				// Returns at the first related child; any later sibling is never searched.
				if(type.IsSubclassOf(childNode.Type))
					return FindTargetNode(childNode, type);
			}

			//If we couldn't find the target type, there is no need to throw an exception, as it can easily happen
			return null;
		}

		/// <summary>
		/// Recursive insertion of an object in the type tree.
		/// </summary>
		/// <param name="node">The current node in the tree that we're checking against.</param>
		/// <param name="type">The type with which to associate the item.</param>
		/// <param name="item">The item to add for the specified type.</param>
		private void Add(TypeTreeNode node, Type type, object item)
		{
			// If this is the node for the tpye, we're done
			if(node.Type.Equals(type))
			{
				// Duplicates are allowed: the same item added twice is stored twice and Remove
				// drops only one copy.
				node.AddItem(item);
				return;
			}

			//See if any of the children are related to the type
			TypeTreeNode target = RelatedChild(node, type);

			//If not, we have to insert the type here
			if(target == null)
			{
				// No child is an ancestor or the same type, so the new node goes here and takes
				// over any children that derive from it.
				InsertNewNode(node, type, item);
			}
				//If so, start attempting the insert there
			else
			{
				// Descends into the first related child only, keeping each type at a single place
				// in the tree.
				Add(target, type, item);
			}
		}

		/// <summary>
		/// Check if a child node in the specified node (or it's children) is related to the provided
		/// type - either it is the base type or it is a subclass of it.
		/// </summary>
		/// <param name="node">The node from which to check children.</param>
		/// <param name="type">The type to check against for relation.</param>
		/// <returns>The child node.  Null if no child is relEATED.</returns>
		private TypeTreeNode RelatedChild(TypeTreeNode node, Type type)
		{
			// Children are tested in insertion order; only the first related one is returned.
			foreach(TypeTreeNode child in node.Children)
			{
				if(type.IsSubclassOf(child.Type) || type.Equals(child.Type))
					return child;
			}

			// Null tells Add to create a new node at this level.
			return null;
		}


		/// <summary>
		/// Insert a new node into a type tree.
		/// </summary>
		/// <remarks>
		/// This procedure can replace an existing node in the tree, in which case it moves
		/// the existing node under the new node.
		/// </remarks>
		/// <param name="node">The node under which to create a new node.</param>
		/// <param name="type">The type to associate with the node being created.</param>
		/// <param name="item">The item to add for the specified type.</param>
		private void InsertNewNode(TypeTreeNode node, Type type, object item)
		{
			//Create a new node
			TypeTreeNode newNode = new TypeTreeNode(type);
			// The item is stored on the new node before it is linked in, so it is never visible
			// without its item.
			newNode.AddItem(item);

			//Create a list of the nodes we're going to reassign
			ArrayList nodesToReassign = new ArrayList();
			// The matches are gathered first because removing from children while enumerating it
			// would throw.
			foreach(TypeTreeNode existingNode in node.Children)
			{
				//If the node is already in the tree and is a subclass of this, we
				//have to reassign it to the new decendant class.
				if(existingNode.Type.IsSubclassOf(type))
					nodesToReassign.Add(existingNode);
			}

			//Move all the nodes to be reassigned to the child node of the new destendant class
			foreach(TypeTreeNode reassignedNode in nodesToReassign)
			{
				// Removing and re-adding keeps each node under one parent; skipping the remove
				// would leave it in two places.
				node.RemoveChild(reassignedNode);
				newNode.AddChild(reassignedNode);
			}

			//Insert the node into the tree
			node.AddChild(newNode);
		}
		#endregion
	}
}
