using System;
using System.ComponentModel;
using System.Windows.Media;

namespace Havok.Vdb
{
	public class VdbObjectWatch
	{
		public VdbObjectWatch(VdbObject vdbObject)
		{
			this._Object = vdbObject;
			// Every new watch starts with the colour built from 0xffffff.
			Color c = Module1.ReadColorFromHkAlt(0xffffff);
			this._Color = c;
		}

		/// <summary>
		/// Watches the property at propPath of the object.
		/// </summary>
		public VdbObjectWatch(VdbObject vdbObject, String propPath)
			: this(vdbObject)
		{
			this._PropPath = propPath;
		}

		#region Public Imports
		/// <summary>
		/// A watch with no object reports id 0.
		/// </summary>
		public UInt64 Id { get { return this._Object == null ? 0 : this._Object.Id; } }
		public String PropPath { get { return this._PropPath; } }
		/// <summary>
		/// Without a set title this composes "id:path", for example "42:Position".
		/// </summary>
		public String Title {
			get { return this._Title ?? string.Format("{0}:{1}", Id, _PropPath); }
			set
			{
				// Same rule as Color: a handler that throws puts the old title back and the exception
				// goes on. Null goes back to the composed title.
				if (_Title != value)
				{
					string original = this._Title;
					try
					{
						this._Title = value;
						raise_PropertyChanged(this, new PropertyChangedEventArgs("Title"));
					}
					catch (Exception)
					{
						this._Title = original;
						throw;
					}
				}
			}
		}
		public Color Color {
			get { return this._Color; }
			set
			{
				// Equal colours raise no change notification.
				if (_Color != value)
				{
					Color original = this._Color;
					// If a PropertyChanged handler throws, the old colour is restored and the
					// exception goes on to the caller.
					try
					{
						this._Color = value;
						raise_PropertyChanged(this, new PropertyChangedEventArgs("Color"));
					}
					catch (Exception)
					{
						this._Color = original;
						throw;
					}
				}
			}
		}
		#endregion

		#region State
		internal VdbObject		_Object;
		private string			_PropPath;
		private string			_Title;
		private Color			_Color;
		#endregion

		#region PropertyChanged
		public virtual event PropertyChangedEventHandler PropertyChanged;

		protected virtual void raise_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Copying the delegate first avoids a race with a subscriber leaving between the null
			// check and the call.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(sender, e);
			}
		}
		#endregion
	}
}
