using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Selroto.Utilities.Logging;

namespace Selroto.Utilities.Wpf
{
	/// <summary>
	/// Static helpers that search the visual and logical trees without changing them. The child and
	/// ancestor searches by type also serve as extension methods on DependencyObject.
	/// </summary>
	public static class VisualHelper
	{
		/// <summary>
		/// Finds a Child of a given item in the visual tree. 
		/// </summary>
		/// <typeparam name="T">The type of the queried item.</typeparam>
		/// <param name="obj">A direct parent of the queried item.</param>
		/// <returns>The first parent item that matches the submitted type parameter. 
		/// If not matching item can be found, a null parameter is returned.</returns>
		/// <remarks>
		/// Copies the implementation of FindVisualChildDepthFirstSearch, but provides pretty "old-school" call syntax (fn(T) vs. fn<T>().fn())
		/// </remarks>
		public static T FindVisualChild<T>(this DependencyObject obj) where T : DependencyObject
		{
			// Same result as the depth-first search: the first match in pre-order, not necessarily
			// the shallowest.
			return FindVisualChildDepthFirstSearch<T>(obj);
		}

		/// <summary>
		/// Course iterator that casts all visual children to type T and include by yield.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="depObj"></param>
		/// <returns></returns>
		public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
		{
			// A null root yields nothing. The sequence is lazy, so the tree is walked while it is
			// enumerated. Each match is yielded before its descendants, and the descent continues
			// below matches.
			if (depObj != null) {
				for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++) {
					DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
					if (child is T)
						yield return (T)child;

					foreach (T childOfChild in FindVisualChildren<T>(child))
						yield return childOfChild;
				}
			}
		}

		public static T FindVisualChildDepthFirstSearch<T>(DependencyObject obj) where T : DependencyObject
		{
			// A matching child is returned without looking inside it. Otherwise its whole subtree
			// is searched before the next sibling.
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++) {
				DependencyObject child = VisualTreeHelper.GetChild(obj, i);

				if (child != null && child is T) {
					return (T)child;
				} else {
					// Recursion goes through FindVisualChild, which only forwards back here.
					var res = FindVisualChild<T>(child);

					if (res != null)
						return res;
				}
			}

			return null;
		}


		public static T FindVisualChildBreadthFirstSearch<T>(this DependencyObject obj) where T : DependencyObject
		{
			//breadth-first search-pattern
			Queue<DependencyObject> queue = new Queue<DependencyObject>();
			queue.Enqueue(obj);
			while (queue.Count > 0) {
				DependencyObject current = queue.Dequeue();
				// The start object itself counts. Searching level by level returns the shallowest
				// match.
				if (current is T) {
					return current as T;
				}

				for (int i = 0; i < VisualTreeHelper.GetChildrenCount(current); i++) {
					DependencyObject child = VisualTreeHelper.GetChild(current, i);

					if (child != null)
						queue.Enqueue(child);
				}
			}

			return null;
		}

		/// <summary>
		/// Finds the first ancestor element of the specified type, traversing
		/// the Visual tree until a match is found, or Visual tree is exhausted.
		/// </summary>
		/// <typeparam name="T">The type of ancestor element to find.</typeparam>
		/// <param name="obj">The child object that serves as the starting point for
		/// the search.</param>
		/// <returns>The found object - may be null, if T could not be found.</returns>
		/// <remarks>
		/// Checks for both visuals and Visual3Ds.
		/// </remarks>
		public static T FindVisualAncestor<T>(this DependencyObject obj) where T : class
		{
			try {
				// Only Visual and Visual3D have visual parents, so any other object gives null.
				// The start object itself is tested first.
				if (obj is System.Windows.Media.Visual || obj is System.Windows.Media.Media3D.Visual3D) {
					do {
						if (obj is T)
							return obj as T;

						obj = VisualTreeHelper.GetParent(obj);
					} while (obj != null);
				}
			}
			catch (Exception ex) {
				// An exception during the walk is logged and turns into a null result.
				AppLog.Exception(ex);
			}
			return null;
		}

		/// <summary>
		/// Walks up the visual tree of a given element until an
		/// element of the given type is found.
		/// </summary>
		/// <param name="ancestorType">The type of the parent element to search for.</param>
		/// <param name="visual">The child from which to begin the search.</param>
		/// <returns>The FrameworkElement that was found, or null.</returns>
		public static FrameworkElement FindVisualAncestor(Type ancestorType, Visual visual) {
			// The starting visual counts if it is already of ancestorType.
			while (visual != null && !ancestorType.IsInstanceOfType(visual)) {
				visual = (Visual)VisualTreeHelper.GetParent(visual);
			}

			// A match that is not a FrameworkElement gives null.
			return visual as FrameworkElement;
		}

		/// <summary>
		/// Walks up the logical tree of a given element until an
		/// element of the given type is found.
		/// </summary>
		/// <typeparam name="T">The type of the parent element to search for.</typeparam>
		/// <param name="element">The child from which to begin the search.</param>
		/// <returns>The FrameworkElement that was found, or null.</returns>
		public static T FindLogicalAncestor<T>(FrameworkElement element) where T : FrameworkElement {
			// Walks FrameworkElement.Parent. The walk ends with null at a parent that is not a
			// FrameworkElement.
			while (element != null && !(element is T)) {
				element = element.Parent as FrameworkElement;
			}

			return element as T;
		}

		/// <summary>
		/// Walks up the visual and then, if no visual ancestor found, the logical tree
		/// of a given element until an element of the given type is found.
		/// </summary>
		/// <typeparam name="T">The type of the parent element to search for.</typeparam>
		/// <param name="element">The child from which to begin the search.</param>
		/// <returns>The FrameworkElement that was found, or null.</returns>
		public static T FindVisualOrLogicalAncestor<T>(FrameworkElement element) where T : FrameworkElement {
			T ancestor = null;

			if (element != null)
				ancestor = FindVisualAncestor(typeof(T), element) as T;

			// The logical tree is tried only when the visual walk found nothing. A null element
			// gives null from both.
			if (ancestor == null) {
				ancestor = FindLogicalAncestor<T>(element);
			}

			return ancestor;
		}

		/// <summary>
		/// Returns true if `traversalCheck` holds for `startElement` or for
		/// any element in its visual ancestry.
		/// </summary>
		public static bool TraverseVisualTreeUpwards(DependencyObject startElement, Func<DependencyObject, bool> traversalCheck) {

			var iterationParent = startElement;

			// A start object that is not a visual returns false without calling the check. The
			// start element itself is checked first.
			if (iterationParent is System.Windows.Media.Visual || iterationParent is System.Windows.Media.Media3D.Visual3D) {
				do {
					if (traversalCheck(iterationParent)) {
						return true;
					}
					iterationParent = VisualTreeHelper.GetParent(iterationParent);
				} while (iterationParent != null);
			}

			return false;
		}
	}
}
