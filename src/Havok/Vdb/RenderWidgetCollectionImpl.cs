/*
 * A render widget that owns child widgets. Subclasses create the children, AddWidget marks them
 * owned and installs them, and RemoveWidget uninstalls and detaches them. Backend updates and
 * disposal are passed down to every child.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Havok.Vdb.Model;

namespace Havok.Vdb
{
	internal abstract class RenderWidgetCollectionImpl : RenderWidgetImpl, RenderWidgetCollection
	{
		private IList<RenderWidget> m_widgets = new List<RenderWidget>();

		/// <summary>
		/// Subclass factory for one child; a null result adds nothing and is returned as is.
		/// </summary>
		protected abstract RenderWidgetImpl AddWidgetInternal(params object[] @params);

		public virtual new RenderWidget AddWidget(params object[] @params)
		{
			RenderWidgetImpl result = AddWidgetInternal(@params);
			if (result != null)
			{
				// Ownership is set before installing, and RemoveWidget checks it later.
				result.m_owner = this;
				result.Installed = true;
				m_widgets.Add(result);
			}
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual new bool RemoveWidget(RenderWidget widgetIn)
		{
			RenderWidgetImpl renderWidgetImpl = (RenderWidgetImpl)widgetIn;
			// Only a widget this collection owns is removed; any other widget returns false and is
			// left unchanged.
			if (renderWidgetImpl.m_owner == this)
			{
				renderWidgetImpl.Installed = false;
				renderWidgetImpl.m_owner = null;
				if (m_widgets.Remove(renderWidgetImpl))
				{
					// The subclass hook runs only after the widget has been uninstalled and taken
					// out of the list.
					RemoveWidgetInternal(renderWidgetImpl);
					return true;
				}
			}
			return false;
		}

		public virtual new IReadOnlyList<RenderWidget> Widgets
		{
			get
			{
				// A read-only view over the live list, so it shows later adds and removes.
				return (m_widgets as List<RenderWidget>).AsReadOnly();
			}
		}

		internal unsafe RenderWidgetCollectionImpl(RenderSurface surface, hkgVdbWidgetManager* manager, string name) : base(surface, manager, name, -1)
		{
			bool constructed = false;
			try
			{
				// The collection itself counts as installed but disabled from the start.
				_Installed = true;
				_Enabled = false;
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					base.Dispose(true);
				}
			}
		}

		/// <summary>
		/// Only the children are updated; no backend work is done for the collection itself.
		/// </summary>
		internal override void UpdateBackend()
		{
			foreach (RenderWidget widget in m_widgets)
			{
				((RenderWidgetImpl)widget).UpdateBackend();
			}
		}

		protected virtual void RemoveWidgetInternal(RenderWidgetImpl widget)
		{
		}

		/// <summary>
		/// The widgets of the collection go with it.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			foreach (RenderWidget widget in m_widgets)
			{
				((RenderWidgetImpl)widget).Dispose();
			}
			// Children are disposed and the list is emptied before the base disposes the
			// collection's own widget.
			m_widgets.Clear();
			base.Dispose(disposing);
		}
	}
}
