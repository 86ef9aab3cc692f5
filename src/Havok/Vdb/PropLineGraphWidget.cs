/*
 * Mirrors an observable "Watches" option into a native property line graph. Adding, removing,
 * replacing or resetting items in the collection adds or removes the matching native plots. A
 * watch the native side refuses is taken back out of the collection. Each accepted watch is
 * subscribed, so a change to its title or colour removes it and plots it again. Nothing reaches
 * the graph until m_widget exists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Havok.Vdb.Model;

namespace Havok.Vdb
{
	internal partial class PropLineGraphWidget : AutoHandleWidgetBase
	{
		/// <summary>
		/// Watches the native widget accepted and whose PropertyChanged this widget subscribes to.
		/// </summary>
		internal IList<VdbObjectWatch> m_watches = new List<VdbObjectWatch>();

		internal unsafe PropLineGraphWidget(RenderSurface surface, hkgVdbWidgetManager* manager, string name)
			: base(surface, manager, name)
		{
			bool constructed = false;
			try
			{
				// The collection is the option value itself, so later edits to it arrive at
				// OnCollectionChanged.
				ObservableCollection<VdbObjectWatch> watches = new ObservableCollection<VdbObjectWatch>();
				watches.CollectionChanged += OnCollectionChanged;
				_Options.AddProperty("Watches", watches, OnPropertyChanged);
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
		/// Unsubscribes every listed watch and clears all native plots in one call; the Reset path
		/// then adds the whole collection again.
		/// </summary>
		protected unsafe void RemoveAllWatches()
		{
			foreach (VdbObjectWatch watch in m_watches)
			{
				watch.PropertyChanged -= OnWatchPropertyChanged;
			}
			Module1.hkgVdbPropLineGraphWidget_clearWatches((hkgVdbPropLineGraphWidget*)m_widget);
		}

		/// <summary>
		/// Removes the watch and adds it back; throws ArgumentException if the native widget then
		/// refuses it.
		/// </summary>
		protected void RefreshWatch(VdbObjectWatch watch)
		{
			RemoveWatch(watch);
			if (!AddWatch(watch))
			{
				throw new ArgumentException();
			}
		}

		internal unsafe void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Without a native widget there is no graph to update, so the change is dropped.
			if (m_widget == null)
			{
				return;
			}
			ObservableCollection<VdbObjectWatch> observableCollection = (ObservableCollection<VdbObjectWatch>)sender;
			// Collects watches the native widget refused, so they can be removed from the
			// collection afterwards.
			List<VdbObjectWatch> list = new List<VdbObjectWatch>();
			// Move and any other action match no case and leave the graph unchanged.
			switch (e.Action)
			{
			case NotifyCollectionChangedAction.Reset:
			{
				RemoveAllWatches();
				foreach (VdbObjectWatch watch in observableCollection)
				{
					if (!AddWatch(watch))
					{
						list.Add(watch);
					}
				}
				break;
			}
			case NotifyCollectionChangedAction.Add:
			case NotifyCollectionChangedAction.Remove:
			case NotifyCollectionChangedAction.Replace:
			{
				// Replace removes the old items before adding the new ones; for example, replacing
				// watch A with B calls RemoveWatch(A) and then AddWatch(B).
				if (e.Action != NotifyCollectionChangedAction.Add)
				{
					foreach (VdbObjectWatch oldItem in e.OldItems)
					{
						RemoveWatch(oldItem);
					}
				}
				if (e.Action == NotifyCollectionChangedAction.Remove)
				{
					break;
				}
				foreach (VdbObjectWatch newItem in e.NewItems)
				{
					if (!AddWatch(newItem))
					{
						list.Add(newItem);
					}
				}
				break;
			}
			}
			if (list.Count > 0)
			{
				// The handler is detached while rejected watches are removed, so those removals do
				// not come back here as Remove events and try to remove their plots again.
				NotifyCollectionChangedEventHandler handler = OnCollectionChanged;
				ObservableCollection<VdbObjectWatch> watches = (ObservableCollection<VdbObjectWatch>)_Options.GetPropertyValue("Watches");
				watches.CollectionChanged -= handler;
				foreach (VdbObjectWatch rejected in list)
				{
					watches.Remove(rejected);
				}
				watches.CollectionChanged += handler;
			}
		}

		/// <summary>
		/// Hands the watch to the native widget, which refuses a property it already plots, and
		/// follows the watch's title and colour from then on.
		/// </summary>
		internal unsafe bool AddWatch(VdbObjectWatch watch)
		{
			if (!Module1.hkgVdbPropLineGraphWidget_addWatch(customWidget(), watch.Id, watch.PropPath, watch.Title, Module1.WriteColorToHk(watch.Color)))
			{
				return false;
			}
			// The subscription is made only after the native side accepts the watch, so refused
			// watches never trigger RefreshWatch.
			watch.PropertyChanged += OnWatchPropertyChanged;
			// RemoveAllWatches leaves the list as it is, so a watch added again is not listed twice.
			if (!m_watches.Contains(watch))
			{
				m_watches.Add(watch);
			}
			return true;
		}

		internal unsafe void RemoveWatch(VdbObjectWatch watch)
		{
			watch.PropertyChanged -= OnWatchPropertyChanged;
			m_watches.Remove(watch);
			// The native removal call is made even for a watch that was never accepted.
			Module1.hkgVdbPropLineGraphWidget_removeWatch(customWidget(), watch.Id, watch.PropPath);
		}

		/// <summary>
		/// A new title or colour reaches the native widget by plotting the watch again.
		/// </summary>
		internal void OnWatchPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			RefreshWatch((VdbObjectWatch)sender);
		}

		internal void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only the "Watches" option is handled: its whole collection is synced again as a
			// Reset.
			object propertyValue = _Options.GetPropertyValue(e.PropertyName);
			if (e.PropertyName == "Watches")
			{
				OnCollectionChanged((ObservableCollection<VdbObjectWatch>)propertyValue, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			}
		}
	}
}
