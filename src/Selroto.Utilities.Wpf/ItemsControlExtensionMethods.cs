using System;
using System.Windows.Controls;
using System.Windows;

namespace Selroto.Utilities.Wpf
{
	/// <summary>
	/// Adds handy functions to ItemsControl derived classes.
	/// </summary>
	public static class ItemsControlExtensionMethods
	{
		/// <summary>
		/// Merges a defined resource with the specified style based on its
		/// key and resource type. This method will look up the resourceKey.
		/// If found the resource will be "based on" resourceTypeKey. If not
		/// found, the style will be merged in place. Also, if the found
		/// resource cannot have its BasedOn member set, it will be placed
		/// on the control without merging. Also: If no resource is found
		/// under resourceKey, but a style is found under resourceTypeKey, 
		/// that style will be used.
		/// </summary>
		public static void MergeItemContainerStyle(this ItemsControl control, Type resourceTypeKey, object resourceKey)
		{
			Style baseStyle = control.TryFindResource(resourceTypeKey) as Style;
			if (baseStyle == null)
				baseStyle = new Style(resourceTypeKey);
			
			Style mergeStyle = control.TryFindResource(resourceKey) as Style;
			if (mergeStyle != null) {

				// A style whose existing BasedOn is sealed keeps that base and is used unmerged.
				if (CanApplyBasedOnStyle(mergeStyle))
					mergeStyle.BasedOn = baseStyle;
				
				control.ItemContainerStyle = mergeStyle;
			} else {
				control.ItemContainerStyle = baseStyle;
			}
		}

		/// <summary>
		/// You cannot set BasedOn on a Style that is Sealed.
		/// </summary>
		private static bool CanApplyBasedOnStyle(Style mergeStyle)
		{
			// A sealed style cannot take a new BasedOn. Otherwise a null BasedOn can be set, and an
			// existing one is replaced only when the existing base is not sealed.
			return !mergeStyle.IsSealed && (mergeStyle.BasedOn == null || !mergeStyle.BasedOn.IsSealed); 
		}
	}
}
