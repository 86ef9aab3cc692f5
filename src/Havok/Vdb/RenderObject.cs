using System;

namespace Havok.Vdb
{
	/// <summary>
	/// An object drawn on the render surface, known by the id of the object it shows.
	/// </summary>
	public class RenderObject
	{
		internal RenderObject(UInt64 id)
		{
			this._Id = id;
		}

		public UInt64 Id { get { return this._Id; } }

		private readonly UInt64 _Id;
	}
}
