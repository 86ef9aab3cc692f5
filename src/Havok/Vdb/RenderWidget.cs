using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Havok.Vdb
{
	/// <summary>
	/// A widget drawn on the render surface, such as a graph of timers or of watched properties.
	/// </summary>
	public interface RenderWidget
	{
		string Name { get; }

		/// <summary>
		/// True while the widget is shown on the surface.
		/// </summary>
		bool Installed { get; set; }

		/// <summary>
		/// False for a widget that only holds other widgets.
		/// </summary>
		bool Enabled { get; }

		/// <summary>
		/// Setting an option's value passes it on to the widget.
		/// </summary>
		IReadOnlyCollection<WritableProperty> Options { get; }
	}

	/// <summary>
	/// Managed side of one native widget. Made with a handle, it uses the widget the manager holds
	/// under that handle; made with -1, the subclass creates its own when first installed.
	/// </summary>
	internal abstract class RenderWidgetImpl : RenderWidget, IDisposable
	{
		internal unsafe hkgVdbWidget* m_widget;
		internal RenderWidgetCollectionImpl m_owner;
		internal RenderSurface m_surface;
		internal unsafe hkgVdbWidgetManager* m_manager;
		internal string _Name;
		internal PropertyBag _Options;
		internal bool _Installed;
		internal bool _Enabled;

		internal unsafe RenderWidgetImpl(RenderSurface surface, hkgVdbWidgetManager* manager, string name, int handle)
		{
			m_surface = surface;
			m_manager = manager;
			_Name = name;
			_Options = new PropertyBag();
			_Enabled = true;
			if (handle != -1)
			{
				m_widget = Module1.hkgVdbWidgetManager_getWidget(manager, handle);
			}
		}

		public string Name { get { return _Name; } }

		public bool Enabled { get { return _Enabled; } }

		public IReadOnlyCollection<WritableProperty> Options { get { return _Options.GetInterface(); } }

		public virtual bool Installed
		{
			get { return _Installed; }
			set
			{
				_Installed = value;
				UpdateBackend();
			}
		}

		/// <summary>
		/// Shows or hides the native widget and passes on whether it is enabled. Does nothing before
		/// the native widget exists.
		/// </summary>
		internal virtual unsafe void UpdateBackend()
		{
			if (m_widget == null)
			{
				return;
			}
			Module1.hkgVdbWidget_setEnabled(m_widget, _Enabled);
			Module1.hkgVdbWidgetManager_setInstalled(m_manager, m_widget, _Installed);
		}

		/// <summary>
		/// Passes the changed option on to the native widget; with no event args, every option.
		/// </summary>
		internal unsafe void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (m_widget == null)
			{
				return;
			}
			foreach (WritableProperty property in _Options)
			{
				if (e == null || property.Name == e.PropertyName)
				{
					Module1.hkgVdbWidget_setOption(m_widget, property.Name, property.Value);
				}
			}
		}

		/// <summary>
		/// Takes the native widget off the surface and drops this widget's reference to it.
		/// </summary>
		protected virtual unsafe void Dispose(bool disposing)
		{
			if (m_widget != null)
			{
				Module1.hkgVdbWidgetManager_setInstalled(m_manager, m_widget, false);
				Module1.ReleaseReference((hkReferencedObject*)m_widget);
				m_widget = null;
			}
		}

		public void Dispose()
		{
			Dispose(true);
		}
	}
}

namespace Havok.Vdb.Model
{
	/// <summary>
	/// A widget that holds other widgets of one kind.
	/// </summary>
	public interface RenderWidgetCollection
	{
		/// <summary>
		/// Adds and installs a new widget; the parameters depend on the collection.
		/// </summary>
		RenderWidget AddWidget(params object[] @params);

		/// <summary>
		/// Uninstalls and removes a widget of this collection; false for any other widget.
		/// </summary>
		bool RemoveWidget(RenderWidget widget);

		IReadOnlyList<RenderWidget> Widgets { get; }
	}
}
