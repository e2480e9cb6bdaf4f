/*
 * Helpers called while widgets are built: Initialize only sets a static flag the first time it
 * runs, and GetActionGroup returns null for any type or name.
 */
using System;
namespace Stetic
{
	internal class Gui
	{
		private static bool initialized;
		
		public Gui ()
		{
		}
		
		internal static void Initialize (Gtk.Widget iconRenderer)
		{
			if (!initialized) {
				initialized = true;
			}
		}
	}
	
	class ActionGroups
	{
		public ActionGroups ()
		{
		}
		
		public static Gtk.ActionGroup GetActionGroup (Type type)
		{
			return GetActionGroup (type.FullName);
		}
		
		public static Gtk.ActionGroup GetActionGroup (string name)
		{
			return null;
		}
	}
}
